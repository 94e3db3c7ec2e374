/*
 * Holds a named work calendar. Its CalendarData rows are loaded into a COneCalendar by
 * BuildWorkPattern, and that pattern then answers working-time questions in minutes or ticks. Rows
 * must all be added before the pattern is built, and BuildCalendar does these steps in that order.
 */
using System;
using System.Collections.Generic;
using ZalriTra.KzdLib.Foundation;
using KZCalendar;

namespace ZalriTra.KzTools.Document;

public class Calendar
{
    public int Id { get; internal set; }
    public string Name { get; internal set; }

    public IEnumerable<CalendarData> Data => _data;
    private List<CalendarData> _data = [];

    public COneCalendar WorkPattern { get; } = new COneCalendar();

    internal Calendar()
    {
        /* nothing */
    }

    public Calendar(int id, string name)
    {
        Id = id;
        Name = name;
    }

    /// <summary>
    /// Initialize resets the pattern, each row is added with -1 for no weekday, and
    /// Creation_Complete ends creation; rows from AddData join only on a rebuild.
    /// </summary>
    internal void BuildWorkPattern()
    {
        WorkPattern.Initialize();
        foreach (var cd in Data)
        {
            WorkPattern.Creation_AddRecord(cd.DateFrom, cd.DateUntil, cd.TimeFrom, cd.TimeUntil,
                cd.DayOfWeek.HasValue ? (int)cd.DayOfWeek.Value : -1, true);
        }
        WorkPattern.Creation_Complete();
    }

    public int CalcWorkTime(DateTime from, DateTime to)
    {
        // The tick difference is divided by ticks per minute and truncated, e.g. 90.5 minutes
        // gives 90.
        return (int)(WorkPattern.TimeMinusTime(to.Ticks, from.Ticks) / TimeSpan.TicksPerMinute);
    }

    public DateTime AddDuration(DateTime t, int duration, WorkPatternAddingMode mode)
    {
        return AddDuration(t, TimeSpan.FromMinutes(duration), mode);
    }

    public DateTime AddDuration(DateTime t, TimeSpan duration, WorkPatternAddingMode mode)
    {
        // LATE passes true to TimePlusDuration; any other mode passes false.
        return new DateTime(WorkPattern.TimePlusDuration(t.Ticks, duration.Ticks, mode == WorkPatternAddingMode.LATE));
    }

    public bool IsHoliday(DateTime day)
    {
        return !WorkPattern.IsWorkday(day.Ticks);
    }


    public static Calendar BuildCalendar(int id, string name, IEnumerable<CalendarData> workPattern)
    {
        var calendar = new Calendar(id, name);
        calendar._data.AddRange(workPattern);
        calendar.BuildWorkPattern();
        return calendar;
    }

    internal void AddData(CalendarData data)
    {
        _data.Add(data);
    }

    /// <summary>
    /// Built with no rows and without BuildWorkPattern.
    /// </summary>
    public static readonly Calendar Continuous = new Calendar(-1, "Continous");

}
