/*
 * Holds the scheduling settings that are written out as XML, plus the enums whose members fill
 * them. Serialize(TextWriter) writes a SchedulingOptions object with XmlSerializer under a root
 * element named ScheduleOptions. Serialize() runs the same path through an in-memory UTF-8 stream
 * and returns the text. Properties with initializers carry those defaults, and the rest start at
 * their type's default.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZalriTra.KzdLib.Kamui
{
    /// <summary>
    /// Each entry is written as one sortKey element holding a single key element.
    /// </summary>
    public class PriorityItem
    {
        [XmlElement("key")]
        public PrioirtyItemKey Key { get; set; }
    }

    [XmlRoot("ScheduleOptions")]
    public class SchedulingOptions
    {
        /// <summary>
        /// Left unset, Direction is Forward, the member at 0, and EarlyTarget and LateTarget are
        /// None.
        /// </summary>
        [XmlElement("direction")]
        public ScheduleDirection Direction { get; set; }


        [XmlElement("earlyTarget")]
        public EarlyTarget EarlyTarget { get; set; }

        [XmlElement("lateTarget")]
        public LateTarget LateTarget { get; set; }

        [XmlElement("limitType")]
        public LimitPattern LimitType { get; set; } = LimitPattern.ResourceLimitLogicLoose;    



        /// <summary>
        /// The list is wrapped in a priorities element, and its order is kept in the output.
        /// </summary>
        [XmlArray("priorities"),XmlArrayItem("sortKey")]
        public List<PriorityItem> Priorities { get; set; } = new List<PriorityItem>();

        [XmlElement("requirement")]
        public bool Requirement { get; set; } = true;


        [XmlArray("saveOptions"), XmlArrayItem("saveOption")]
        public List<SaveOption> SaveOptions { get; set; } = new List<SaveOption>();

        [XmlElement("startCalendar")]
        public bool StartCalendar { get; set; }

        [XmlElement("crashing")]
        public bool Crashing { get; set; }

        [XmlElement("slowDown")]
        public bool SlowDown { get; set; }

        [XmlElement("alternativePattern")]
        public AlternativeMethod AlternativePattern { get; set; } = AlternativeMethod.DelaySchedule;

        public string Serialize()
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms, System.Text.Encoding.UTF8))
                {
                    Serialize(writer);
                    // StreamWriter buffers its text, so without this flush ToArray could return a
                    // short or empty array.
                    writer.Flush();

                    return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        public void Serialize(TextWriter writer)
        {
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd declarations to the root.
            ns.Add("", "");

            // GetType() rather than typeof lets a subclass be serialized with its own extra
            // properties.
            var serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(writer, this, ns);
        }
    }

    public enum EarlyTarget
    {
        None, 
        EarlyStart,
        PlanStart,
        Note1,
        Note2,
        Note3,
        Note4,
        Note5,
        Group1Start,
        Group2Start,
        Group3Start,
        Group4Start,
        Group5Start
    }

    public enum LateTarget
    {
        None,
        EarlyFinish,
        PlanFinish,
        Note1,
        Note2,
        Note3,
        Note4,
        Note5,
        Group1Finish,
        Group2Finish,
        Group3Finish,
        Group4Finish,
        Group5Finish
    }

    /// <summary>
    /// XmlSerializer writes enum members by name, so these numbers, which are not in declaration
    /// order, matter only where values are cast to or from int.
    /// </summary>
    public enum ScheduleDirection {
        Forward = 0,
        Backward = 1,
        ActivityDirectionForward = 2,
        ActivityDirectionCut = 5,
        BottleneckForward = 3,
        BottleneckBackward = 4,
    }

    public enum LimitPattern { 
        ResourceLimitLogicStrict = 1, 
        ResourceLimitLogicLoose = 2,
        TimeLimitOverloadInitial = 3,
        TimeLimitOverloadMinimum = 4,
        ResourceLimitBackwardLogicStrict = 5,
        ResourceLimitForwardLogicStrict = 6
    }

    public enum PrioirtyItemKey
    {
        Group = 1,
        Forward = 2,
        Backward = 3,
        EarlyStart = 4,
        LateFinish = 5,
        EarlyLate = 6,
        TotalFloat = 7,
        Duration = 8,
        LateStart = 9,
        EarlyFinish = 10,
    }

    /// <summary>
    /// The list may repeat or mix members, since each item becomes its own saveOption element.
    /// </summary>
    public enum SaveOption
    {
        None = 0,
        ScheduleStatus = 1, 
        ScheduledOrder = 2,
        TotalFloat = 3,
        FreeFloat = 4,
        EarlyStart = 5,
        EarlyFinish = 6,
        LateStart = 7,
        LateFinish = 8,
        AnalyzedDirection = 9,
    }

    public enum AlternativeMethod
    {
        NonAlternativeSchedule = 0,
        DelaySchedule = 1,
        AlternativeSchedule = 2,
        AlternativeDelaySchedule = 3,
        DelayAlternativeSchedule = 4,
    }
}
