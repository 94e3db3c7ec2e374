using System;
using System.Collections.Generic;

namespace KZCalendar
{
    /// <summary>
    /// Work pattern of one day (00:00 to 24:00), cut at minute borders into work and rest
    /// periods. Build it with Creation_AddRecord calls followed by Creation_Complete; a pattern
    /// with no rest at all is continuous (24 hours of work). Times inside the day are ticks
    /// counted from 00:00 of the day.
    /// </summary>
    public class C1DayPattern : IEquatable<C1DayPattern>
    {
        // ================================== Period =====
        /// <summary>
        /// One period of the day as minutes of the day, timeFrom (0~1439) to timeTo (1~1440).
        /// </summary>
        public class Period
        {
            public int timeFrom;
            public int timeTo;
            public bool bFalseForWork_TrueForRest;
            public Period(int _timeFrom, int _timeTo, bool _bFalseForWork_TrueForRest)
            {
                timeFrom = _timeFrom;
                timeTo = _timeTo;
                bFalseForWork_TrueForRest = _bFalseForWork_TrueForRest;
            }
        }
        // ================================== _NODE =====
        /// <summary>
        /// A border of the day: from timeticks to the next node the day is work (type false) or
        /// rest (type true). The first node is at 0 and the last one at TICKS_1DAY; the last one
        /// only closes the day and repeats the type of the period before it.
        /// </summary>
        public class _NODE
        {
            public long timeticks; // ticks from 00:00
            public long workticks; // sum of work ticks from 00:00 up to timeticks
            public bool type;      // false = work, true = rest
            public _NODE(long _timeticks, long _workticks, bool _type)
            {
                timeticks = _timeticks;
                workticks = _workticks;
                type = _type;
            }
            public _NODE(_NODE ano)
            {
                timeticks = ano.timeticks;
                workticks = ano.workticks;
                type = ano.type;
            }
        }
        // record given through Creation_AddRecord, kept until Creation_Complete
        private struct _RECORD
        {
            public int timeFrom;
            public int timeTo;
            public bool bFalseWork_TrueRest;
            public _RECORD(int _timeFrom, int _timeTo, bool _bFalseWork_TrueRest)
            {
                timeFrom = _timeFrom;
                timeTo = _timeTo;
                bFalseWork_TrueRest = _bFalseWork_TrueRest;
            }
        }

        private const int MINUTES_1DAY = 24 * 60;

        /// <summary>
        /// Records waiting for Creation_Complete; they are not part of the pattern's value.
        /// </summary>
        List<_RECORD>? m_records;
        /// <summary>
        /// Borders of the day sorted by timeticks, from 0 to TICKS_1DAY; neighbouring nodes always
        /// differ in type, except the closing node at TICKS_1DAY.
        /// </summary>
        public List<_NODE> m_nodes;

        // A new pattern is continuous until Creation_Complete builds it from the records.
        public C1DayPattern()
        {
            m_records = null;
            m_nodes = new List<_NODE>();
            _Build(new bool[MINUTES_1DAY]);
        }
        public C1DayPattern(C1DayPattern ano)
        {
            m_records = (ano.m_records == null) ? null : new List<_RECORD>(ano.m_records);
            m_nodes = new List<_NODE>(ano.m_nodes.Count);
            foreach (var node in ano.m_nodes)
            {
                m_nodes.Add(new _NODE(node));
            }
        }
        // ================================== Creation_AddRecord =====
        //	timeFrom, timeTo는 분단위(0~1440). 음수는 COneCalendar와 같이 from=0, to=1440으로 본다.
        //	timeFrom > timeTo이면 자정을 넘는 기간으로 보고 [timeFrom,1440)과 [0,timeTo)를 의미함.
        /// <summary>
        /// Adds a rest (true) or work (false) period in minutes of the day. Work periods win over
        /// rest periods wherever they overlap, whatever the order of the calls; a period with
        /// equal ends is empty.
        /// </summary>
        public void Creation_AddRecord(int timeFrom, int timeTo, bool bFalseWork_TrueRest)
        {
            if (m_records == null)
            {
                m_records = new List<_RECORD>();
            }
            if (timeFrom < 0)
            {
                timeFrom = 0;
            }
            if (timeTo < 0 || timeTo > MINUTES_1DAY)
            {
                timeTo = MINUTES_1DAY;
            }
            if (timeFrom > MINUTES_1DAY)
            {
                timeFrom = MINUTES_1DAY;
            }
            m_records.Add(new _RECORD(timeFrom, timeTo, bFalseWork_TrueRest));
        }
        // ================================== Creation_Complete =====
        /// <summary>
        /// Rebuilds the pattern from the records added since the last call (no records gives a
        /// continuous day) and drops them.
        /// </summary>
        public void Creation_Complete()
        {
            bool[] bRest = new bool[MINUTES_1DAY];
            if (m_records != null)
            {
                // rest first, then work on top of it
                foreach (var rec in m_records)
                {
                    if (rec.bFalseWork_TrueRest)
                    {
                        _Mark(bRest, rec.timeFrom, rec.timeTo, true);
                    }
                }
                foreach (var rec in m_records)
                {
                    if (!rec.bFalseWork_TrueRest)
                    {
                        _Mark(bRest, rec.timeFrom, rec.timeTo, false);
                    }
                }
            }
            m_records = null;
            _Build(bRest);
        }
        private static void _Mark(bool[] bRest, int timeFrom, int timeTo, bool value)
        {
            if (timeFrom < timeTo)
            {
                Array.Fill(bRest, value, timeFrom, timeTo - timeFrom);
            }
            else if (timeFrom > timeTo)
            {
                // across midnight, folded into the same day
                Array.Fill(bRest, value, timeFrom, MINUTES_1DAY - timeFrom);
                Array.Fill(bRest, value, 0, timeTo);
            }
        }
        // one node per change of type, plus the closing node at TICKS_1DAY
        private void _Build(bool[] bRest)
        {
            m_nodes.Clear();
            long work = 0;
            for (int m = 0; m < MINUTES_1DAY; m++)
            {
                if (m == 0 || bRest[m] != bRest[m - 1])
                {
                    m_nodes.Add(new _NODE(m * CalConvert.TICKS_1MINUTE, work, bRest[m]));
                }
                if (!bRest[m])
                {
                    work += CalConvert.TICKS_1MINUTE;
                }
            }
            m_nodes.Add(new _NODE(CalConvert.TICKS_1DAY, work, bRest[MINUTES_1DAY - 1]));
        }
        // ================================== properties =====
        /// <summary>
        /// Work ticks of the whole day.
        /// </summary>
        public long TotalWorkTicks => m_nodes[m_nodes.Count - 1].workticks;
        /// <summary>
        /// True when the day has some work.
        /// </summary>
        public bool IsWorkday => TotalWorkTicks > 0;
        /// <summary>
        /// True when the day has no rest at all.
        /// </summary>
        public bool IsContinuous => TotalWorkTicks == CalConvert.TICKS_1DAY;

        // m_nodes[_GetFloorIndex(t)].timeticks <= t, t is clamped to 0~TICKS_1DAY
        private int _GetFloorIndex(long timeticks)
        {
            int s = 0;
            int e = m_nodes.Count - 1;
            if (m_nodes[e].timeticks <= timeticks)
            {
                return e;
            }
            while (s < e - 1)
            {
                int m = (s + e) / 2;
                if (m_nodes[m].timeticks <= timeticks)
                {
                    s = m;
                }
                else
                {
                    e = m;
                }
            }
            return s;
        }
        // ================================== TimeToWork =====
        /// <summary>
        /// Work ticks done from 00:00 up to timeticks (ticks from 00:00, 0 to TICKS_1DAY).
        /// </summary>
        public long TimeToWork(long timeticks)
        {
            if (timeticks <= 0)
            {
                return 0;
            }
            if (timeticks >= CalConvert.TICKS_1DAY)
            {
                return TotalWorkTicks;
            }
            _NODE node = m_nodes[_GetFloorIndex(timeticks)];
            return node.type ? node.workticks : node.workticks + (timeticks - node.timeticks);
        }
        // ================================== WorkToTime =====
        /// <summary>
        /// Time of the day (ticks from 00:00) at which workticks of work have been done since
        /// 00:00. Early (false) gives the earliest such time, i.e. the end of the work; late
        /// (true) gives the latest, i.e. it skips the rest that follows. Work beyond the day's
        /// total gives the end of the last work (early) or TICKS_1DAY (late).
        /// </summary>
        public long WorkToTime(long workticks, bool bEarly_or_Late)
        {
            long total = TotalWorkTicks;
            if (!bEarly_or_Late) // early : node.workticks < workticks <= next.workticks
            {
                if (workticks <= 0)
                {
                    return 0;
                }
                if (workticks > total)
                {
                    workticks = total;
                }
                // a rest node never matches, as its work does not grow up to the next node
                for (int i = 0; i < m_nodes.Count - 1; i++)
                {
                    if (m_nodes[i].workticks < workticks && workticks <= m_nodes[i + 1].workticks)
                    {
                        return m_nodes[i].timeticks + (workticks - m_nodes[i].workticks);
                    }
                }
                return 0; // total == 0
            }
            else // late : node.workticks <= workticks < next.workticks
            {
                if (workticks < 0)
                {
                    workticks = 0;
                }
                if (workticks >= total)
                {
                    return CalConvert.TICKS_1DAY;
                }
                for (int i = 0; i < m_nodes.Count - 1; i++)
                {
                    if (m_nodes[i].workticks <= workticks && workticks < m_nodes[i + 1].workticks)
                    {
                        return m_nodes[i].timeticks + (workticks - m_nodes[i].workticks);
                    }
                }
                return CalConvert.TICKS_1DAY; // not reached
            }
        }
        // ================================== IsRest =====
        // 현재 시각이 rest이면 true, work이면 false
        /// <summary>
        /// True when timeticks (ticks from 00:00) falls in a rest period; a border belongs to the
        /// period that starts there.
        /// </summary>
        public bool IsRest(long timeticks)
        {
            if (timeticks < 0)
            {
                timeticks = 0;
            }
            return m_nodes[_GetFloorIndex(timeticks)].type;
        }
        // ================================== Border =====
        /// <summary>
        /// First border of the day: position 0, time 0 and the type of the period from 00:00.
        /// </summary>
        public void FirstBorder(out int pos, out long ticks, out bool bType)
        {
            pos = 0;
            ticks = m_nodes[0].timeticks;
            bType = m_nodes[0].type;
        }
        /// <summary>
        /// Moves pos to the next border and gives its time and the type of the period starting
        /// there; the closing border at TICKS_1DAY is the last one. Returns false, leaving pos,
        /// when there is none.
        /// </summary>
        public bool NextBorder(ref int pos, out long ticks, out bool bType)
        {
            if (pos < 0 || pos + 1 >= m_nodes.Count)
            {
                ticks = -1;
                bType = false;
                return false;
            }
            pos = pos + 1;
            ticks = m_nodes[pos].timeticks;
            bType = m_nodes[pos].type;
            return true;
        }
        // ================================== GetPeriodList =====
        /// <summary>
        /// All periods of the day in order, work and rest alternating, in minutes of the day.
        /// </summary>
        public void GetPeriodList(out List<Period> periods)
        {
            periods = new List<Period>();
            for (int i = 0; i < m_nodes.Count - 1; i++)
            {
                periods.Add(new Period((int)(m_nodes[i].timeticks / CalConvert.TICKS_1MINUTE),
                    (int)(m_nodes[i + 1].timeticks / CalConvert.TICKS_1MINUTE), m_nodes[i].type));
            }
        }
        // ================================== equality =====
        // Value equality over the borders (time and type); pending records are ignored. Used as
        // the key of COneCalendar's shared-pattern map.
        public bool Equals(C1DayPattern? other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (m_nodes.Count != other.m_nodes.Count)
            {
                return false;
            }
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if (m_nodes[i].timeticks != other.m_nodes[i].timeticks || m_nodes[i].type != other.m_nodes[i].type)
                {
                    return false;
                }
            }
            return true;
        }
        public override bool Equals(object? obj)
        {
            return Equals(obj as C1DayPattern);
        }
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            foreach (var node in m_nodes)
            {
                hash.Add(node.timeticks);
                hash.Add(node.type);
            }
            return hash.ToHashCode();
        }
    }
}
