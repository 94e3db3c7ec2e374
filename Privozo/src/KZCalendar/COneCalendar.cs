/*
 * Converts between clock ticks and worked time, and between days and workday ordinals, using a
 * sorted list of nodes. Each node marks the day from which one shared single-day pattern repeats
 * daily until the next node. Creation_AddRecord queues dated start/finish pairs, Creation_Complete
 * turns them into nodes, and FinishOperation merges equal neighbours and fills each node's running
 * work and workday totals, which every conversion reads. SetDayPattern edits nodes in place and
 * needs a later FinishOperation before conversions are right. Patterns are interned in
 * m_sharedC1DayPattern, so equal patterns become one instance and can be compared by reference.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace KZCalendar
{
    public partial class COneCalendar
    {
        /// <summary>
        /// Start and finish entries queued by Creation_AddRecord; null until the first add, and set
        /// back to null once Creation_Complete has consumed them.
        /// </summary>
        List<_RECORD> m_records;
        /// <summary>
        /// Sorted by from0000. A node's pattern applies from its day up to the next node's day, and
        /// the last node's pattern applies to all later days. Before the first node, and when there
        /// are no nodes, the conversions treat one tick of time as one tick of work.
        /// </summary>
        public List<_NODE> m_nodes;
        /// <summary>
        /// Interning table: maps a pattern to the single stored instance equal to it under the
        /// dictionary's comparer, so nodes built separately end up sharing one object.
        /// </summary>
        Dictionary<C1DayPattern, C1DayPattern> m_sharedC1DayPattern;
      
        
        /// <summary>
        /// Returns the stored instance equal to ptn. If there is none, it stores and returns a new
        /// C1DayPattern built from ptn, so the argument object itself is never put into the table.
        /// </summary>
        private C1DayPattern _GetSharedC1DayPattern(C1DayPattern ptn)
        {
            if (m_sharedC1DayPattern.ContainsKey(ptn))
            {
                return m_sharedC1DayPattern[ptn];
            }
            else
            {
                C1DayPattern c1newptn = new C1DayPattern(ptn);
                m_sharedC1DayPattern.Add(c1newptn, c1newptn);
                return c1newptn;
            }
        }
        //
        public COneCalendar()
        {
            m_records = null;
            m_nodes = null;
            // Neither Initialize nor Creation_Complete touches this table, so interned patterns
            // are kept across rebuilds.
            m_sharedC1DayPattern = new Dictionary<C1DayPattern, C1DayPattern>();
        }
        // ========================================================================= Initialize =====
        public void Initialize()
        {
            // Clears records and nodes but keeps the interned patterns. With no nodes, every
            // conversion falls back to treating time as continuous.
            m_records = null;
            m_nodes = null;
        }
        // ================================== Creation_AddRecord =====
        public void Creation_AddRecord(DateTime dateFrom0000, DateTime dateUntil0000, string timeFrom, string timeTo, int dayOfWeek, bool bFalseWork_TrueRest)
        {
            // DateTime values become ticks, and the time strings become minutes of the day through
            // CalConvert.StringToTime1440, before the tick-based overload runs.
            Creation_AddRecord(dateFrom0000.Ticks, dateUntil0000.Ticks, CalConvert.StringToTime1440(timeFrom), CalConvert.StringToTime1440(timeTo), dayOfWeek, bFalseWork_TrueRest);
        }
        //
        //	시각들 : timeFrom, timeTo는 1일 24시간을 1440분으로 본 분단위 숫자. 즉 0~1439까지 의미함.
        //	기타 : dayOfWeek는 0(sunday)~6(saturday) 또는 음수(everyday).
        public void Creation_AddRecord(long dateFrom0000, long dateUntil0000, int timeFrom, int timeTo, int dayOfWeek, bool bFalseWork_TrueRest)
        {
            if (m_records == null)
            {
                m_records = new List<_RECORD>();
            }
            //
            dateFrom0000 = CalConvert.FloorDate(dateFrom0000);
            // Like the from date just above, the until date is floored to the start of its day.
            // All queued entries then fall on day boundaries, which Creation_Complete groups by
            // exact equality.
            dateUntil0000 = CalConvert.FloorDate(dateUntil0000);
            //
            if (timeFrom < 0)
            {
                // Negative times mean an open end: the period starts at minute 0, and a negative
                // timeTo below becomes minute 1440, the end of the day.
                timeFrom = 0;
            }
            if (timeTo < 0)
            {
                timeTo = 1440;
            }
            //
            if (dayOfWeek < 0)
            {
                // One pair covers the whole range: a start at dateFrom0000 and a finish on the day
                // after dateUntil0000, so the until date is included. The id is the list count
                // before the pair is added; each pair adds two entries, so ids stay unique.
                long id = m_records.Count;
                m_records.Add(new _RECORD(id, dateFrom0000, false, bFalseWork_TrueRest, timeFrom, timeTo));
                m_records.Add(new _RECORD(id, dateUntil0000 + CalConvert.TICKS_1DAY, true, bFalseWork_TrueRest, timeFrom, timeTo));
            }
            else
            {
                // With a weekday filter, the loop steps one week at a time from the date
                // CeilDayOfWeek returns up to dateUntil0000 inclusive. Each matched day gets its
                // own one-day pair, so three matched weeks yield three pairs.
                dateFrom0000 = CalConvert.CeilDayOfWeek(dateFrom0000, dayOfWeek);
                for (; dateFrom0000 <= dateUntil0000; dateFrom0000 += CalConvert.TICKS_1WEEK)
                {
                    long id = m_records.Count;
                    m_records.Add(new _RECORD(id, dateFrom0000, false, bFalseWork_TrueRest, timeFrom, timeTo));
                    m_records.Add(new _RECORD(id, dateFrom0000 + CalConvert.TICKS_1DAY, true, bFalseWork_TrueRest, timeFrom, timeTo));
                }
            }
        }
        // ================================== Creation_Complete =====
        //	match	=> date0000|
        //			date0000|	remove both B A as a pair
        //	nomatch	=> date0000|added
        //	each record could be just added(push) to the bottom
        public void Creation_Complete()
        {
            // Earlier nodes are discarded; the new nodes come only from records queued since the
            // last completion.
            m_nodes = null;
            if ((m_records != null) && (m_records.Count > 0))
            {
                //record를 정렬
                m_records.Sort();
                // After sorting, entries with equal date0000 sit next to each other, and the
                // grouping loop below relies on that.
                m_nodes = new List<_NODE>();
                //
                Dictionary<long, _RECORD> pairs = new Dictionary<long, _RECORD>();
                // pairs holds the records active on the current date. The first entry seen for an
                // id adds it and the second (its finish) removes it. Example: an everyday record
                // for days 1..3 is added at day 1 and removed at day 4. The node at day 1 gets its
                // period and the node at day 4 gets an empty pattern.
                _NODE node = null;
                //
                // 정렬된 record를 하나씩 꺼내면서, 날짜별 C1DayPattern을 생성해 m_nodes에 추가
                int j;
                // i jumps to j, the first entry of the next date, so each distinct date yields
                // exactly one node.
                for (int i = 0; i < m_records.Count; i = j)
                {
                    // 동일한 date0000을 가진 레코드들을 그룹화하고 처리
                    for (j = i; j < m_records.Count; j++)
                    {
                        if (m_records[i].date0000 != m_records[j].date0000)
                        {
                            break;
                        }
                        //
                        if (pairs.ContainsKey(m_records[j].id))
                        {
                            pairs.Remove(m_records[j].id);
                        }
                        else
                        {
                            pairs.Add(m_records[j].id, m_records[j]);
                        }
                    }
                    //
                    node = new _NODE();
                    node.from0000 = m_records[i].date0000;
                    // The node's pattern is built from every record still active after this date's
                    // entries have been applied. It is then replaced by its interned instance, so
                    // days with equal patterns share one object.
                    node.sharedptn = new C1DayPattern();
                    foreach (var item in pairs.Values)
                    {
                        node.sharedptn.Creation_AddRecord(item.timeFrom, item.timeTo, item.bFalseWork_TrueRest);
                    }
                    node.sharedptn.Creation_Complete();
                    node.sharedptn = _GetSharedC1DayPattern(node.sharedptn);
                    m_nodes.Add(node);
                }
            }
            // Records are dropped after use; a later Creation_AddRecord starts a fresh list.
            m_records = null;
            // - ConnectionBetweenNodes - //
            FinishOperation();
        }
        //
        public void FinishOperation()
        {
            // Must run after any change to the nodes. It merges neighbours, trims leading
            // continuous nodes and recomputes workticks and sequentialday, which all the
            // conversions read.
            if (m_nodes == null)
            {
                return;
            }
            //
            for (int i = 0; i < m_nodes.Count - 1;)
            {
                // Neighbours holding the same interned instance describe one run, so the later
                // node is dropped and i stays put to compare with its new neighbour. The merge
                // relies on interning: equal but separate pattern objects would not be merged.
                if (ReferenceEquals(m_nodes[i].sharedptn, m_nodes[i + 1].sharedptn))
                {
                    // remove i+1
                    m_nodes.RemoveAt(i + 1);
                }
                else
                {
                    i++;
                }
            }
            // remove 1st node if continuous => empty remove
            for (; (m_nodes.Count > 0) && (m_nodes[0].sharedptn.IsContinuous);)
            {
                // Leading nodes whose pattern reports IsContinuous are removed, so the list starts
                // at the first node that is not continuous. Times before that node take the
                // continuous fallback used when no node applies.
                m_nodes.RemoveAt(0);
            }
            //
            // work
            if (m_nodes.Count > 0)
            {
                // Before the first node one tick of time counts as one tick of work, so the first
                // node's running total equals its own start tick.
                m_nodes[0].workticks = m_nodes[0].from0000;
                // seq day
                if (m_nodes[0].from0000 == 0)
                {
                    // sequentialday is the workday ordinal of a node's first day, and the days
                    // before the first node all count as workdays numbered from tick 0. Example: a
                    // first node on day 10 gets 10 if it is a workday. Otherwise it gets 9, the
                    // ordinal of day 9, the last workday before it.
                    m_nodes[0].sequentialday = 0;
                }
                else
                {
                    if (m_nodes[0].sharedptn.IsWorkday)
                    {
                        m_nodes[0].sequentialday = m_nodes[0].from0000 / CalConvert.TICKS_1DAY;
                    }
                    else
                    {
                        m_nodes[0].sequentialday = m_nodes[0].from0000 / CalConvert.TICKS_1DAY - 1;
                    }
                }
                //
                for (int i = 1; i < m_nodes.Count; i++)
                {
                    // The running total adds the previous node's daily work once for each whole
                    // day between the two starts. Example: a previous total of 100h, 8h of work a
                    // day and starts 5 days apart give 140h.
                    m_nodes[i].workticks = m_nodes[i - 1].workticks + m_nodes[i - 1].sharedptn.TotalWorkTicks * ((m_nodes[i].from0000 - m_nodes[i - 1].from0000) / CalConvert.TICKS_1DAY);
                    // seq day
                    if (m_nodes[i - 1].sharedptn.IsWorkday)
                    {
                        // A workday run of n days ends at ordinal prev+n-1, and a non-working run
                        // keeps the ordinal of the last workday. After that, a workday node takes
                        // the next ordinal. Example: a node at day 10 (workday) gets 10, day 15
                        // (rest) gets 10+5-1=14, and day 17 (workday) gets 14+1=15.
                        m_nodes[i].sequentialday = m_nodes[i - 1].sequentialday + (m_nodes[i].from0000 - m_nodes[i - 1].from0000) / CalConvert.TICKS_1DAY - 1;
                    }
                    else
                    {
                        m_nodes[i].sequentialday = m_nodes[i - 1].sequentialday;
                    }
                    if (m_nodes[i].sharedptn.IsWorkday)
                    {
                        m_nodes[i].sequentialday = m_nodes[i].sequentialday + 1;
                    }
                }
            }
        }
        // ================================== TimeToWork =====
        public long TimeToWork(long timeticks)
        {
            // get iterator
            int nIterator = _GetFloorIndexFromTicks(timeticks);
            // When no node starts at or before timeticks, including when there are no nodes at
            // all, time counts one-for-one as work.
            if (nIterator < 0)
            {
                return timeticks;
            }
            // Work is the node's running total, plus the whole days since its start times the
            // daily work, plus the work the pattern counts within the current day. Example: a node
            // at day 0 with 0 work and 8h a day, asked for day 2 at 12:00, gives 16h plus the
            // pattern's work before 12:00.
            _NODE c1node = m_nodes[nIterator];
            // from
            long nDay = (timeticks - c1node.from0000) / CalConvert.TICKS_1DAY;
            // to
            long nTicksInDay = (timeticks - c1node.from0000) % CalConvert.TICKS_1DAY;
            //
            return c1node.workticks + c1node.sharedptn.TotalWorkTicks * nDay + c1node.sharedptn.TimeToWork(nTicksInDay);
        }
        public long WorkToTime(long workticks, bool bEarly_or_Late)
        {
            // With no nodes, work and time are the same value.
            if ((m_nodes == null) || (m_nodes.Count == 0))
            {
                return workticks;
            }
            //
            if (!bEarly_or_Late)// early
            {
                // Early mode: the search keeps node s below workticks and node e at or above it. s
                // ends as the last node whose running total is strictly less, so an amount equal
                // to a node's total is placed in the node before it.
                int s = 0;
                int e = m_nodes.Count - 1;
                if (workticks <= m_nodes[s].workticks)
                {
                    // An amount at or below the first node's total lies in the continuous span
                    // before that node, where work equals time.
                    return workticks;
                }
                if (m_nodes[e].workticks < workticks)
                {
                    // Past the last node's total, the remainder is added one-for-one to the last
                    // node's start.
                    return m_nodes[e].from0000 + (workticks - m_nodes[e].workticks);
                }
                //
                //	m_clketime[s]	< workticks		=>		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	< workticks		<=		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<=		m_clketime[s]
                while (s < e - 1)
                {
                    int m = (s + e) / 2;
                    if (workticks <= m_nodes[m].workticks)
                    {
                        e = m;
                    }
                    else
                    {
                        s = m;
                    }
                }
                if (m_nodes[e].workticks < workticks)
                {
                    s = e;
                }
                //
                _NODE node = m_nodes[s];
                // For a node that is not a workday, its start tick is returned and no division by
                // its daily work happens.
                if (!node.sharedptn.IsWorkday)
                {
                    return node.from0000;
                }
                //
                //	s번째 시각이 workticks를 포함하면서 최초의 시각이 되도록 확장한다.
                //	그 다음에 1일씩 분해해서 일종의 사칙연산 - 이것은 날짜 시각 계산이다
                workticks -= node.workticks;
                // Subtracting one before dividing keeps the remainder within 1..TotalWorkTicks, so
                // an amount that ends exactly at a day's end stays on that day. Example: with 8h a
                // day, 16h into the node gives nDay 1 with 8h left, which is the end of the second
                // day.
                long nDay = (workticks - 1) / node.sharedptn.TotalWorkTicks; // 걸린 날짜
                workticks -= nDay * node.sharedptn.TotalWorkTicks; // 걸리고 난 후에 남은 workticks
                //
                return node.from0000 + CalConvert.TICKS_1DAY * nDay + node.sharedptn.WorkToTime(workticks, false);
            }
            else
            {
                // Late mode: the search keeps node s at or below workticks and node e above it, so
                // an amount equal to a node's total starts in that node.
                int s = 0;
                int e = m_nodes.Count - 1;
                if (workticks < m_nodes[s].workticks)
                {
                    return workticks;
                }
                if (m_nodes[e].workticks <= workticks)
                {
                    return m_nodes[e].from0000 + (workticks - m_nodes[e].workticks);
                }
                //
                //	m_clketime[s]	<= workticks	=>		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<		m_clketime[s]
                while (s < e - 1)
                {
                    int m = (s + e) / 2;
                    if (workticks < m_nodes[m].workticks)
                    {
                        e = m;
                    }
                    else
                    {
                        s = m;
                    }
                }
                if (m_nodes[e].workticks <= workticks)
                {
                    s = e;
                }
                //
                _NODE node = m_nodes[s];
                //	s번째 시각이 workticks를 포함하면서 최초의 시각이 되도록 확장한다.
                //	그 다음에 1일씩 분해해서 일종의 사칙연산 - 이것은 날짜 시각 계산이다
                workticks -= node.workticks;
                // Plain division puts an amount that fills whole days at the start of the next
                // day. Example: with 8h a day, 16h gives nDay 2 with 0 left, which the pattern
                // then resolves in late mode.
                long nDay = workticks / node.sharedptn.TotalWorkTicks; // 걸린 날짜
                workticks -= nDay * node.sharedptn.TotalWorkTicks; // 걸리고 난 후에 남은 workticks
                //
                return node.from0000 + CalConvert.TICKS_1DAY * nDay + node.sharedptn.WorkToTime(workticks, true);
            }
        }
        // ========================================================================= SequentialDay =====
        public long TimeToSequentialDay(long timeticks)
        {
            // Before any node every day counts as a workday, so the ordinal is the number of days
            // since tick 0.
            int nIterator = _GetFloorIndexFromTicks(timeticks);
            if (nIterator < 0)
            {
                return timeticks / CalConvert.TICKS_1DAY;
            }
            //
            _NODE node = m_nodes[nIterator];
            // On a non-working day the ordinal of the last workday before it is returned. On a
            // workday the node's ordinal grows by one for each day since the node's start.
            if (!node.sharedptn.IsWorkday)
            {
                return node.sequentialday;
            }
            //
            long nSeqDay0000 = (timeticks - node.from0000) / CalConvert.TICKS_1DAY;
            //
            return node.sequentialday + nSeqDay0000;
        }
        public long SequentialDayToTime(long sequentialday, bool bEarly_or_Late)
        {
            if ((m_nodes == null) || (m_nodes.Count == 0))
            {
                return sequentialday * CalConvert.TICKS_1DAY;
            }
            //
            if (!bEarly_or_Late)// early
            {
                // Early mode returns the first day that carries the ordinal. The search keeps node
                // s's ordinal below the target and node e's at or above it.
                int s = 0;
                int e = m_nodes.Count - 1;
                if (sequentialday <= m_nodes[s].sequentialday)
                {
                    return sequentialday * CalConvert.TICKS_1DAY;
                }
                if (m_nodes[e].sequentialday < sequentialday)
                {
                    return m_nodes[e].from0000 + (sequentialday - m_nodes[e].sequentialday) * CalConvert.TICKS_1DAY;
                }
                //
                //	m_clketime[s]	< workticks		=>		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	< workticks		<=		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<=		m_clketime[s]
                while (s < e - 1)
                {
                    int m = (s + e) / 2;
                    if (sequentialday <= m_nodes[m].sequentialday)
                    {
                        e = m;
                    }
                    else
                    {
                        s = m;
                    }
                }
                //
                if (!m_nodes[s].sharedptn.IsWorkday)
                {
                    // A non-working node carries only its starting ordinal, so a larger target
                    // lies in node e.
                    if (m_nodes[s].sequentialday < sequentialday)
                    {
                        s = e;
                    }
                }
                else
                {
                    // A workday node spanning n days reaches ordinal sequentialday+n-1, and a
                    // larger target lies in node e. Example: a node at day 10 with ordinal 10 and
                    // the next node at day 15 covers ordinals 10..14, so a target of 15 moves on
                    // to node e.
                    if (m_nodes[s].sequentialday + (m_nodes[e].from0000 - m_nodes[s].from0000) / CalConvert.TICKS_1DAY - 1 < sequentialday)
                    {
                        s = e;
                    }
                }
                //
                _NODE node = m_nodes[s];
                // The day is the node's start plus the difference in ordinals, counted in days.
                return node.from0000 + (sequentialday - node.sequentialday) * CalConvert.TICKS_1DAY;
            }
            else
            {
                // Late mode: the search keeps node s at or below the target and node e above it.
                int s = 0;
                int e = m_nodes.Count - 1;
                if (sequentialday < m_nodes[s].sequentialday)
                {
                    return sequentialday * CalConvert.TICKS_1DAY;
                }
                if (m_nodes[e].sequentialday <= sequentialday)
                {
                    return m_nodes[e].from0000 + (sequentialday - m_nodes[e].sequentialday) * CalConvert.TICKS_1DAY;
                }
                //
                //	m_clketime[s]	<= workticks	=>		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<		m_clketime[s+1] .. m_clketime[e]
                //	m_clketime[s]	<= workticks	<		m_clketime[s]
                while (s < e - 1)
                {
                    int m = (s + e) / 2;
                    if (sequentialday < m_nodes[m].sequentialday)
                    {
                        e = m;
                    }
                    else
                    {
                        s = m;
                    }
                }
                if (m_nodes[e].sequentialday <= sequentialday)
                {
                    s = e;
                }
                //
                _NODE node = m_nodes[s];
                if (!node.sharedptn.IsWorkday)
                {
                    // A non-working node holds the ordinal of the workday before it. The latest
                    // day holding that ordinal is therefore the last day of the rest run, the day
                    // before the next node.
                    return m_nodes[s + 1].from0000 - CalConvert.TICKS_1DAY;
                }
                else
                {
                    return node.from0000 + (sequentialday - node.sequentialday) * CalConvert.TICKS_1DAY;
                }
            }
        }
        // ========================================================================= TimeMinusTime ===== // 
        public long TimeMinusTime(long timeticksA, long timeticksB)
        {
            // This is the difference in work time, not clock time: the work counted between the
            // two moments. It can be negative.
            return TimeToWork(timeticksA) - TimeToWork(timeticksB);
        }
        // ========================================================================= TimePlus duration ===== // 
        public long TimePlusDuration(long timeticks, long duration, bool bEarly_or_Late)
        {
            // Converts to work, adds the duration and converts back. bEarly_or_Late picks
            // WorkToTime's mode, which decides where an end falling exactly on a day's or node's
            // work total is placed.
            long nWorktick = TimeToWork(timeticks);
            return WorkToTime(nWorktick + duration, bEarly_or_Late);
        }

        // ========================================================================= Etc ===== // 
        public bool IsWorkday(long timeticks)
        {
            int iter = _GetFloorIndexFromTicks(timeticks);
            if (iter < 0)
            {
                // Outside the nodes every day is treated as a workday.
                return true;
            }
            return m_nodes[iter].sharedptn.IsWorkday;
        }
        public bool IsContinuous
        {
            get
            {
                // Continuous means there are no nodes, so every conversion takes its no-node
                // fallback.
                if ((m_nodes == null) || (m_nodes.Count == 0))
                {
                    return true;
                }
                return false;
            }
        }
        // 현재 시각이 rest이면 true, work이면 false
        public bool IsRest(long timeticks)
        {
            int iter = _GetFloorIndexFromTicks(timeticks);
            if (iter < 0)
            {
                // Outside the nodes no time is rest.
                return false;
            }
            // The time of day is timeticks modulo one day, which matches node starts because they
            // are floored to multiples of TICKS_1DAY.
            return m_nodes[iter].sharedptn.IsRest(timeticks % CalConvert.TICKS_1DAY);
        }
        //
        private C1DayPattern _GoTo(out long pos, long timeticks)
        {
            int iter = _GetFloorIndexFromTicks(timeticks);
            //
            if (iter < 0)
            {
                // Outside the nodes, pos is the day start and the pattern is the interned empty
                // pattern. The indexer needs an equal empty pattern to already be in
                // m_sharedC1DayPattern.
                pos = CalConvert.FloorDate(timeticks);
                C1DayPattern c1fake = new C1DayPattern();
                c1fake.Creation_Complete();
                return m_sharedC1DayPattern[c1fake];
            }
            else
            {
                pos = m_nodes[iter].from0000;
                return m_nodes[iter].sharedptn;
            }
        }
        // ptn returned is shared
        private C1DayPattern _Next(ref long pos)
        {
            // pos moves one day forward. Inside the nodes it is not floored, so it stays a day
            // start only if it was one before the call.
            pos = pos + CalConvert.TICKS_1DAY;
            int iter = _GetFloorIndexFromTicks(pos);
            //
            if (iter < 0)
            {
                pos = CalConvert.FloorDate(pos);
                C1DayPattern c1fake = new C1DayPattern();
                c1fake.Creation_Complete();
                return m_sharedC1DayPattern[c1fake];
            }
            else
            {
                return m_nodes[iter].sharedptn;
            }
        }
        // time posticks & m_times[pos1day] => *bType
        public void FirstBorder(out POSITION pos, out long ticks, out bool bType)
        {
            // pos is a cursor: posticks is the start of the day being scanned and pos1day is the
            // border index inside that day's pattern. With no nodes, tick 0 with type false is
            // reported.
            pos = new POSITION();
            if (m_nodes == null || m_nodes.Count == 0)
            {
                pos.posticks = 0;
                pos.pos1day = 0;
                //
                ticks = 0;
                bType = false;
            }
            else if (m_nodes[0].from0000 > 0)
            {
                // A posticks of -1 marks a cursor before the first node; NextBorder then starts at
                // node 0.
                pos.posticks = -1;
                pos.pos1day = 0;
                pos.bLastFoundType = false;
                //
                ticks = 0;
                bType = false;
            }
            else
            {
                pos.posticks = 0;
                // Node 0 starts at or before tick 0 here, so the scan begins with the first border
                // of its pattern.
                m_nodes[0].sharedptn.FirstBorder(out pos.pos1day, out ticks, out bType);
                pos.bLastFoundType = bType;
            }
        }
        // pos => pos.postick + ticks & bType
        public bool NextBorder(ref POSITION pos, out long ticks, out bool bType)
        {
            ticks = -1;
            bType = false;
            if (m_nodes == null || m_nodes.Count == 0)
            {
                return false;
            }
            //
            bool bwantstartsFirst = false;
            int iter;
            long ticks1day;
            bool found;
            if (pos.posticks < 0)
            {
                // A cursor before the first node moves to node 0's start and first border, and
                // wants a border of type true.
                bwantstartsFirst = true;
                iter = 0;
                pos.posticks = m_nodes[iter].from0000;
                m_nodes[iter].sharedptn.FirstBorder(out pos.pos1day, out ticks1day, out bType);
                found = true;
            }
            else
            {
                // Borders are reported only when their type alternates: after type true the next
                // wanted border is type false, and the other way round. Borders that repeat the
                // last type are skipped, such as a day that ends in one state when the next day
                // starts in the same state.
                if (pos.bLastFoundType)
                {
                    bwantstartsFirst = false;
                }
                else
                {
                    bwantstartsFirst = true;
                }
                // The cursor holds no node index, so the node for its day is found again from
                // posticks on every call.
                iter = _GetFloorIndexFromTicks(pos.posticks);
                found = m_nodes[iter].sharedptn.NextBorder(ref pos.pos1day, out ticks1day, out bType);
            }
            //
            while (true)
            {
                // A border is accepted only if it exists, has the wanted type and lies inside the
                // day. ticks is then the day start plus the border's offset.
                if (found == true && bType == bwantstartsFirst && ticks1day < CalConvert.TICKS_1DAY)
                {
                    ticks = pos.posticks + ticks1day;
                    pos.bLastFoundType = bType;
                    return true;
                }
                else
                {
                    if (found)
                    {
                        // Otherwise the next border in the same day's pattern is tried.
                        found = m_nodes[iter].sharedptn.NextBorder(ref pos.pos1day, out ticks1day, out bType);
                    }
                    else
                    {
                        // When the day's pattern has no more borders, the scan moves to the next
                        // day. It returns false once the day start passes the last node's start,
                        // so only the first day of the last node is scanned.
                        pos.posticks = pos.posticks + CalConvert.TICKS_1DAY;
                        if (m_nodes[m_nodes.Count - 1].from0000 < pos.posticks)
                        {
                            return false;
                        }
                        iter = _GetFloorIndexFromTicks(pos.posticks);
                        m_nodes[iter].sharedptn.FirstBorder(out pos.pos1day, out ticks1day, out bType);
                        found = true;
                    }
                }
            }
        }
        
        // =========================================================================
        // m_nodes[_GetFloorIndexFromTicks(ticks)]에는 from0000 <= ticks가 성립.
        //
        //	return -1 - not exist
        //			otherwise the index of that node
        private int _GetFloorIndexFromTicks(long ticks)
        {
            if (m_nodes == null || m_nodes.Count == 0 || ticks < m_nodes[0].from0000)
            {
                return -1;
            }
            // At or after the last start the last node applies, since it covers all later times.
            if (m_nodes[m_nodes.Count - 1].from0000 <= ticks)
            {
                return m_nodes.Count - 1;
            }
            int smallindex = 0;
            int bigindex = m_nodes.Count - 1;
            // The loop keeps from0000 at smallindex <= ticks < from0000 at bigindex until the two
            // indices are adjacent. Example: starts 0, 10, 20, 30 and ticks 25 narrow to indices 2
            // and 3, giving 2.
            while (smallindex < bigindex - 1)
            {
                int midindex = (smallindex + bigindex) / 2;
                if (m_nodes[midindex].from0000 <= ticks)
                {
                    smallindex = midindex;
                }
                else
                {
                    bigindex = midindex;
                }
            }
            return smallindex;
        }
        // as some plan is divided into multipart along the time for project
        // here, the part of plan means splitted
        public void GetShared1DayPatterns(long ticksDateFrom0000, int how_many_days, out C1DayPattern[] sharedPatterns)
        {
            // Fills one interned pattern per day, stepping TICKS_1DAY at a time from
            // ticksDateFrom0000.
            sharedPatterns = new C1DayPattern[how_many_days];
            //
            C1DayPattern continu = new C1DayPattern();
            continu.Creation_Complete();
            // The empty completed pattern is interned here. Days outside the nodes share that
            // instance, and the lookup in _GoTo and _Next can then find it.
            continu = _GetSharedC1DayPattern(continu);
            //
            if ((m_nodes == null) || (m_nodes.Count == 0))
            {
                for (int i = 0; i < sharedPatterns.Length; i++)
                {
                    sharedPatterns[i] = continu;
                }
            }
            else
            {
                long baseticks = ticksDateFrom0000;
                int sheetindex = 0;
                int nodeindex = _GetFloorIndexFromTicks(baseticks);
                if (nodeindex < 0)
                {
                    // Days before the first node get the empty pattern.
                    while ((sheetindex < how_many_days) && (baseticks < m_nodes[0].from0000))
                    {
                        sharedPatterns[sheetindex] = continu;
                        sheetindex = sheetindex + 1;
                        baseticks = baseticks + CalConvert.TICKS_1DAY;
                    }
                    nodeindex = 0;
                }
                while (nodeindex < m_nodes.Count - 1 && sheetindex < how_many_days)
                {
                    sharedPatterns[sheetindex] = m_nodes[nodeindex].sharedptn;
                    // After a day is filled, the node advances when the next day reaches the next
                    // node's start. Example: nodes A at day 3 and B at day 5, asked from day 1 for
                    // 6 days, give empty, empty, A, A, B, B.
                    if ((baseticks + CalConvert.TICKS_1DAY) >= m_nodes[nodeindex + 1].from0000)
                    {
                        nodeindex = nodeindex + 1;
                    }
                    sheetindex = sheetindex + 1;
                    baseticks = baseticks + CalConvert.TICKS_1DAY;
                }
                // The last node's pattern fills all remaining days.
                while (nodeindex == m_nodes.Count - 1 && sheetindex < how_many_days)
                {
                    sharedPatterns[sheetindex] = m_nodes[nodeindex].sharedptn;
                    sheetindex = sheetindex + 1;
                    baseticks = baseticks + CalConvert.TICKS_1DAY;
                }
            }
        }
        // time => hour(0~24), minute(0~59, except the case hour == 24)
        private void _ConvertTicksToHourMinute(long ticks, bool bForFinishDate, out int hour, out int minute)
        {
            // Only the time of day is kept. Midnight gives 24:00 for a finish date and 0:00
            // otherwise; any other time is split normally, so 13:45 gives 13 and 45.
            ticks = ticks % CalConvert.TICKS_1DAY;
            //
			if (ticks == 0)
            {
                if (bForFinishDate)
                {
                    hour = 24; minute = 0;
                }
                else
                {
                    hour = 0; minute = 0;
                }
            }
            else
            {
                hour = (int)(ticks / CalConvert.TICKS_1HOUR);
                minute = (int)((ticks % (CalConvert.TICKS_1HOUR)) / CalConvert.TICKS_1MINUTE);
            }
        }

        // after complete, this function lets records get filled up.
        public void CreateRecords(out List<Record> records)
        {
            records = new List<Record>();
            //
            if ((m_nodes == null) || (m_nodes.Count == 0))
            {
                return;
            }
            //
            DateTime dateFrom = new DateTime(m_nodes[0].from0000);
            DateTime dateUntil = new DateTime(m_nodes[m_nodes.Count - 1].from0000);
            C1DayPattern[] c1pts;
            GetShared1DayPatterns(dateFrom.Ticks, (int)((dateUntil - dateFrom).Ticks / CalConvert.TICKS_1DAY + 1), out c1pts);
            bool[] bAlreadyRecorded = new bool[c1pts.Length];
            //
            for (int nIndex = 0; nIndex < c1pts.Length; )
            {
                if (bAlreadyRecorded[nIndex])
                {
                    nIndex = nIndex + 1;
                }
                else
                {
                    // create weekly patterns
                    int nEnd;
                    // A weekly run exists when the day seven ahead has the same shared pattern and
                    // has not been recorded yet; the loop checks every seventh day from there on
                    // and steps back seven on the first mismatch.
                    for (nEnd = nIndex + 7; nEnd < c1pts.Length; nEnd = nEnd + 7)
                    {
                        if (!ReferenceEquals(c1pts[nIndex], c1pts[nEnd]) || (bAlreadyRecorded[nEnd]))
                        {
                            nEnd = nEnd - 7;
                            break;
                        }
                    }
                    // When the loop ran past the array without a mismatch, nEnd is one week beyond
                    // the last matching day and is pulled back. Example: the same pattern on days
                    // 0, 7 and 14 out of 20 days ends the run at 14.
                    if (nEnd >= c1pts.Length)
                    {
                        nEnd = nEnd - 7;
                    }
                    //
                    if (nEnd > nIndex)
                    {
                        // A workday pattern writes one type-0 record for each period whose flag is
                        // true, taking the minutes from the period; periods with the flag false
                        // write nothing. A day that is not a workday writes one type-1 record
                        // covering the whole day, 0 to 1440.
                        if (c1pts[nIndex].IsWorkday)
                        {
                            List<C1DayPattern.Period> periods;
                            c1pts[nIndex].GetPeriodList(out periods);
                            foreach (var item in periods)
                            {
                                if (item.bFalseForWork_TrueForRest)
                                {
                                    Record record = new Record();
                                    record.dateFrom0000 = dateFrom.AddDays(nIndex);
                                    record.dateUntil0000 = dateFrom.AddDays(nEnd);
                                    // The weekday comes from the run's first date, since every
                                    // date in the run lies a multiple of seven days from it.
                                    record.dayOfWeek_0SunTo6Sat_Minus1ForEveryday = (int)record.dateFrom0000.DayOfWeek;
                                    record.nType_0ForRest_1ForHol_2ForWork = 0;
                                    record.timeFrom_0To1439 = item.timeFrom;
                                    record.timeTo_1To1440 = item.timeTo;
                                    records.Add(record);
                                }
                            }
                        }
                        else
                        {
                            Record record = new Record();
                            record.dateFrom0000 = dateFrom.AddDays(nIndex);
                            record.dateUntil0000 = dateFrom.AddDays(nEnd);
                            record.dayOfWeek_0SunTo6Sat_Minus1ForEveryday = (int)record.dateFrom0000.DayOfWeek;
                            record.nType_0ForRest_1ForHol_2ForWork = 1;
                            record.timeFrom_0To1439 = 0;
                            record.timeTo_1To1440 = 24 * 60;
                            records.Add(record);
                        }
                        // Only the days of this weekly run are marked, and nIndex moves on by one,
                        // so the weekdays in between are still handled.
                        for (int nLoop = nIndex; nLoop <= nEnd; nLoop = nLoop + 7)
                        {
                            bAlreadyRecorded[nLoop] = true;
                        }
                        nIndex = nIndex + 1;
                    }
                    else // create everyday patterns
                    {
                        // With no weekly repeat, the run extends over consecutive days that share
                        // the same instance and are not yet recorded. A lone day gives a run of
                        // one.
                        for (nEnd = nIndex + 1; nEnd < c1pts.Length; nEnd++)
                        {
                            if (!ReferenceEquals(c1pts[nIndex], c1pts[nEnd]) || (bAlreadyRecorded[nEnd]))
                            {
                                nEnd = nEnd - 1;
                                break;
                            }
                        }
                        if (nEnd >= c1pts.Length)
                        {
                            nEnd = nEnd - 1;
                        }
                        //
                        if (c1pts[nIndex].IsWorkday)
                        {
                            List<C1DayPattern.Period> periods;
                            c1pts[nIndex].GetPeriodList(out periods);
                            foreach(var item in periods)
                            {
                                if (item.bFalseForWork_TrueForRest)
                                {
                                    Record record = new Record();
                                    record.dateFrom0000 = dateFrom.AddDays(nIndex);
                                    record.dateUntil0000 = dateFrom.AddDays(nEnd);
                                    record.dayOfWeek_0SunTo6Sat_Minus1ForEveryday = -1;
                                    record.nType_0ForRest_1ForHol_2ForWork = 0;
                                    record.timeFrom_0To1439 = item.timeFrom;
                                    record.timeTo_1To1440 = item.timeTo;
                                    records.Add(record);
                                }
                            }
                        }
                        else
                        {
                            Record record = new Record();
                            record.dateFrom0000 = dateFrom.AddDays(nIndex);
                            record.dateUntil0000 = dateFrom.AddDays(nEnd);
                            record.dayOfWeek_0SunTo6Sat_Minus1ForEveryday = -1;
                            record.nType_0ForRest_1ForHol_2ForWork = 1;
                            record.timeFrom_0To1439 = 0;
                            record.timeTo_1To1440 = 24 * 60;
                            records.Add(record);
                        }
                        // The whole run is marked, and scanning resumes right after it.
                        for (int nLoop = nIndex; nLoop <= nEnd; nLoop++)
                        {
                            bAlreadyRecorded[nLoop] = true;
                        }
                        //
                        nIndex = nEnd + 1;
                    }
                }
            }
        }

        // -- SetHoliday -- // for dateFrom0000
        private void _CreateBorder(DateTime dateFrom0000)
        {
            // Ensures node starts exist at the given day and at the next day, so that one day can
            // receive its own pattern without changing its neighbours. New nodes copy the pattern
            // that already applied there, or the interned empty pattern outside the nodes.
            long ticksDateFrom0000 = dateFrom0000.Date.Ticks;
            if (m_nodes == null)
            {
                m_nodes = new List<_NODE>();
            }
            //
            if (m_nodes.Count == 0)
            {
                // With no nodes, the day becomes a two-node span: a node at the day and one at the
                // day after, both empty.
                C1DayPattern newptn = new C1DayPattern();
                newptn.Creation_Complete();
                newptn = _GetSharedC1DayPattern(newptn);
                //
                _NODE node = new _NODE();
                node.from0000 = ticksDateFrom0000;
                node.sharedptn = newptn;
                m_nodes.Add(node);
                //
                node = new _NODE();
                node.from0000 = ticksDateFrom0000 + CalConvert.TICKS_1DAY;
                node.sharedptn = newptn;
                m_nodes.Add(node);
            }
            else
            {
                int iter = _GetFloorIndexFromTicks(ticksDateFrom0000);
                if (iter < 0)
                {
                    // Before the first node, a node with the empty pattern is inserted at the
                    // front.
                    C1DayPattern newptn = new C1DayPattern();
                    newptn.Creation_Complete();
                    newptn = _GetSharedC1DayPattern(newptn);
                    _NODE node = new _NODE();
                    node.from0000 = ticksDateFrom0000;
                    node.sharedptn = newptn;
                    m_nodes.Insert(0, node);
                    if (ticksDateFrom0000 + CalConvert.TICKS_1DAY < m_nodes[0].from0000)
                    {
                        node = new _NODE();
                        node.from0000 = ticksDateFrom0000 + CalConvert.TICKS_1DAY;
                        node.sharedptn = newptn;
                        m_nodes.Insert(1, node);
                    }
                }
                else if (iter == m_nodes.Count - 1)
                {
                    // At or after the last node, a node is added at the day only if the day lies
                    // beyond the last start. A node at the next day follows, and both keep the
                    // last node's pattern.
                    if (m_nodes[iter].from0000 < ticksDateFrom0000)
                    {
                        _NODE node = new _NODE();
                        node.from0000 = ticksDateFrom0000;
                        node.sharedptn = m_nodes[iter].sharedptn;
                        m_nodes.Add(node);
                    }
                    //
                    _NODE node2 = new _NODE();
                    node2.from0000 = ticksDateFrom0000 + CalConvert.TICKS_1DAY;
                    node2.sharedptn = m_nodes[iter].sharedptn;
                    m_nodes.Add(node2);
                }
                else
                {
                    // Inside the list, the next-day border is inserted first, and only if it falls
                    // before the following node. The day border is then inserted ahead of it, so
                    // both land at iter+1 in ascending order.
                    if (ticksDateFrom0000 + CalConvert.TICKS_1DAY < m_nodes[iter + 1].from0000)
                    {
                        _NODE node = new _NODE();
                        node.from0000 = ticksDateFrom0000 + CalConvert.TICKS_1DAY;
                        node.sharedptn = m_nodes[iter].sharedptn;
                        m_nodes.Insert(iter + 1, node);
                    }
                    if (m_nodes[iter].from0000 < ticksDateFrom0000)
                    {
                        _NODE node = new _NODE();
                        node.from0000 = ticksDateFrom0000;
                        node.sharedptn = m_nodes[iter].sharedptn;
                        m_nodes.Insert(iter + 1, node);
                    }
                }
            }
        }
        public void SetDayPattern(DateTime dateFrom0000, DateTime dateUntil0000, C1DayPattern _1DayPattern, bool bCallFinishOperation)
        {
            // Borders at both dates make the floor node of dateUntil0000 end on the day after it,
            // so the range is inclusive. Every node from the floor of dateFrom0000 up to that node
            // gets the interned pattern.
            _CreateBorder(dateFrom0000);
            _CreateBorder(dateUntil0000);
            C1DayPattern newptn = _GetSharedC1DayPattern(_1DayPattern);
            int iternodeFrom = _GetFloorIndexFromTicks(dateFrom0000.Date.Ticks);
            int iternodeUntil = _GetFloorIndexFromTicks(dateUntil0000.Date.Ticks);
            for (; iternodeFrom <= iternodeUntil; iternodeFrom++)
            {
                m_nodes[iternodeFrom].sharedptn = newptn;
            }
            // Passing false lets several edits be made before one FinishOperation. Until it runs,
            // workticks and sequentialday are stale and neighbouring nodes may repeat a pattern.
            if (bCallFinishOperation)
            {
                FinishOperation();
            }

        }
        //
        public COneCalendar DeepCopy()
        {
            COneCalendar deepcopy = new COneCalendar();
            deepcopy.m_nodes = new List<_NODE>();
            for (int i = 0; m_nodes != null && i < m_nodes.Count; i++)
            {
                _NODE node = new _NODE();
                node.from0000 = m_nodes[i].from0000;
                // Each pattern is interned into the copy's own new table, so the copy gets its own
                // instances, and nodes sharing an instance in the source share one again.
                // FinishOperation then recomputes the totals.
                node.sharedptn = deepcopy._GetSharedC1DayPattern(m_nodes[i].sharedptn);
                deepcopy.m_nodes.Add(node);
            }
            deepcopy.FinishOperation();
            return deepcopy;
        }
        public void DebugWriteLine()
        {
            for (int i = 0; i < m_nodes.Count; i++)
            {
                _NODE node = m_nodes[i];
                DateTime date = new DateTime(node.from0000);
                // Traces each node as its date, its start in minutes since tick 0 and its running
                // work in minutes. It then traces each pattern node as hour:minute with the same
                // two minute counts, printing type true as rest.
                long taskworkmin = node.workticks / CalConvert.TICKS_1MINUTE;
                Trace.WriteLine("_NODE[" + i.ToString() + "] " + date.ToString() + "(T" + (node.from0000 / CalConvert.TICKS_1MINUTE).ToString() + ", W" + taskworkmin.ToString() + ")");
                for (int j = 0; j < node.sharedptn.m_nodes.Count; j++)
                {
                    C1DayPattern._NODE c1node = node.sharedptn.m_nodes[j];
                    Trace.WriteLine("   (" + j.ToString() + ")"
                        + (c1node.timeticks / CalConvert.TICKS_1HOUR).ToString() + ":" + ((c1node.timeticks % CalConvert.TICKS_1HOUR) / CalConvert.TICKS_1MINUTE).ToString()
                        + "(T" + (c1node.timeticks / CalConvert.TICKS_1MINUTE).ToString() + ", W" + (c1node.workticks / CalConvert.TICKS_1MINUTE).ToString() + ")"
                        + " - " + (c1node.type ? "rest" : "work"));
                }
            }
        }
    }
}
