/*
 * Nested types used by COneCalendar. _RECORD is a queued start or finish entry that
 * Creation_Complete sorts and pairs by id, and _NODE is one entry of the node list with its
 * running work and workday totals. Record is the dated form CreateRecords writes out, and POSITION
 * is the cursor FirstBorder and NextBorder pass between calls.
 */
using System;

namespace KZCalendar
{
    public partial class COneCalendar
    {
        // match	=> date0000|
        //			date0000|	remove both B A as a pair
        // nomatch	=> date0000|added
        // each record could be just added(push) to the bottom
        //
        // this is for m_records and this is destructive => should be used only in Creation_Complete
        private struct _RECORD : IComparable
        {
            public long id;	// how this record was created - as there will be pairs sharing the same id.
            /// <summary>
            /// Day start at which the entry takes effect: the first covered day for a start entry,
            /// and the day after the last covered day for a finish entry.
            /// </summary>
            public long date0000;
            public bool bFalseStart_TrueFinish;
            public bool bFalseWork_TrueRest;
            /// <summary>
            /// Minutes of the day, 0 to 1440, passed unchanged into the day pattern.
            /// </summary>
            public int timeFrom;
            public int timeTo;
            public _RECORD(long _id, long _date0000, bool _bStartFinish, bool _bWorkRest, int _timeFrom, int _timeTo)
            {
                id = _id;
                date0000 = _date0000;
                bFalseStart_TrueFinish = _bStartFinish;
                bFalseWork_TrueRest = _bWorkRest;
                timeFrom = _timeFrom;
                timeTo = _timeTo;
            }
            public int CompareTo(Object obj)
            {
                // Orders by date, then timeFrom, then timeTo, then start before finish, then work
                // before rest, then id. Grouping needs only the date; the other keys give entries
                // on the same date a fixed order under List.Sort, which is not stable.
                _RECORD Another = (_RECORD)obj;
                if (date0000 != Another.date0000)
                {
                    if (date0000 > Another.date0000)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (timeFrom != Another.timeFrom)
                {
                    if (timeFrom > Another.timeFrom)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (timeTo != Another.timeTo)
                {
                    if (timeTo > Another.timeTo)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (bFalseStart_TrueFinish != Another.bFalseStart_TrueFinish)
                {
                    if (bFalseStart_TrueFinish != false)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (bFalseWork_TrueRest != Another.bFalseWork_TrueRest)
                {
                    if (bFalseWork_TrueRest != false)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                if (id != Another.id)
                {
                    if (id > Another.id)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                return 0;
            }
        }
        // this is for m_nodes and let the user use whenever they want
        public class _NODE
        {
            /// <summary>
            /// Start tick of the day on which this node's pattern begins; the pattern repeats daily
            /// until the next node.
            /// </summary>
            public long from0000;
            public C1DayPattern sharedptn; // this object is shared
            public long workticks; // sum of workticks up to from0000

            public long sequentialday; // number of workdays up to from0000
            public _NODE()
            {
                from0000 = 0;
                sharedptn = null;
                //
                workticks = 0;
                sequentialday = 0;
            }
            /// <summary>
            /// Copies field by field; the pattern reference is shared, not duplicated.
            /// </summary>
            public _NODE(_NODE ano)
            {
                from0000 = ano.from0000;
                sharedptn = ano.sharedptn;
                //
                workticks = ano.workticks;
                sequentialday = ano.sequentialday;
            }
        }
        /// <summary>
        /// Output of CreateRecords: dates are inclusive day starts and times are minutes of the
        /// day. CreateRecords writes only types 0 and 1.
        /// </summary>
        public class Record
        {
            public DateTime dateFrom0000;
            public DateTime dateUntil0000;
            public int timeFrom_0To1439;
            public int timeTo_1To1440;
            public int dayOfWeek_0SunTo6Sat_Minus1ForEveryday;
            public int nType_0ForRest_1ForHol_2ForWork;
            public Record() { }
        }
        public struct POSITION
        {
            /// <summary>
            /// Start tick of the day being scanned, or -1 before the first node.
            /// </summary>
            public long posticks;
            /// <summary>
            /// Index of the current border within that day's pattern.
            /// </summary>
            public int pos1day;
            /// <summary>
            /// Type of the last border returned; NextBorder looks for the opposite type next.
            /// </summary>
            public bool bLastFoundType;
        }
    }
}
