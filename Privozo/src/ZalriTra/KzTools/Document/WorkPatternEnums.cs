namespace ZalriTra.KzTools.Document;

/// <summary>
/// How a resource takes part in aggregation; stored as the int Resource.AggForce
/// (A_RDEF.AGG_FORCE).
/// </summary>
public enum AggregationMode
{
}

/// <summary>
/// Type of a CalendarData row; the name is what is saved in A_WPN.szType ("REST" / "HOL") and
/// CalendarData.ToType reads it back. Both types make their period non-working; the numbers
/// follow COneCalendar.Record.nType_0ForRest_1ForHol_2ForWork.
/// </summary>
public enum WorkPatternType
{
    REST = 0,
    HOL = 1,
}

/// <summary>
/// Which time Calendar.AddDuration returns when the result falls on a border between work and
/// rest: EARLY gives the end of the work (the earliest time), LATE the start of the next work
/// (the latest time).
/// </summary>
public enum WorkPatternAddingMode
{
    EARLY = 0,
    LATE = 1,
}
