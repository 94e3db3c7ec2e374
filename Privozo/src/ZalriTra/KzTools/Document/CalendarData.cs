/*
 * Holds one calendar rule, made of a date range, time-of-day strings, an optional weekday and a
 * type. Static helpers convert the weekday and type to and from text codes.
 */
using System;

namespace ZalriTra.KzTools.Document;

public class CalendarData
{
    public DateTime DateFrom { get; set; }
    public DateTime DateUntil { get; set; }
    public string TimeFrom { get; set; }
    public string TimeUntil { get; set; }
    public DayOfWeek? DayOfWeek { get; set; }
    public WorkPatternType Type { get; set; }

    /// <summary>
    /// Matches three-letter or full English names in any letter case, e.g. "mon" or "Monday" gives
    /// Monday; null or empty means no weekday, and any other text throws ArgumentException.
    /// </summary>
    internal static DayOfWeek? ToDayOfWeek(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        switch (s.ToUpper())
        {
            case "SUN":
            case "SUNDAY":
                return System.DayOfWeek.Sunday;

            case "MON":
            case "MONDAY":
                return System.DayOfWeek.Monday;

            case "TUE":
            case "TUESDAY":
                return System.DayOfWeek.Tuesday;

            case "WED":
            case "WEDNESDAY":
                return System.DayOfWeek.Wednesday;

            case "THU":
            case "THURSDAY":
                return System.DayOfWeek.Thursday;

            case "FRI":
            case "FRIDAY":
                return System.DayOfWeek.Friday;

            case "SAT":
            case "SATURDAY":
                return System.DayOfWeek.Saturday;

            default:
                throw new ArgumentException("unknown day of week " + s);
        }
    }

    /// <summary>
    /// Writes only the three-letter codes, so "MONDAY" read in comes back as "MON"; no value gives
    /// an empty string.
    /// </summary>
    internal static string ToString(DayOfWeek? dayOfWeek)
    {
        if (!dayOfWeek.HasValue)
            return "";

        switch (dayOfWeek.Value)
        {
            case System.DayOfWeek.Sunday: return "SUN";
            case System.DayOfWeek.Monday: return "MON";
            case System.DayOfWeek.Tuesday: return "TUE";
            case System.DayOfWeek.Wednesday: return "WED";
            case System.DayOfWeek.Thursday: return "THU";
            case System.DayOfWeek.Friday: return "FRI";
            case System.DayOfWeek.Saturday: return "SAT";
            default: return "";
        }
    }

    internal static WorkPatternType ToType(string s)
    {
        // Only the exact, case-sensitive "HOL" maps to HOL; any other string, null included, gives
        // REST.
        return (s == "HOL") ? WorkPatternType.HOL : WorkPatternType.REST;
    }
}
