using System;
using System.Globalization;

namespace KZCalendar
{
    /// <summary>
    /// Tick constants and date/time conversions shared by COneCalendar and C1DayPattern. All
    /// times are DateTime ticks (100 ns units counted from 0001-01-01 00:00).
    /// </summary>
    public static class CalConvert
    {
        public const long TICKS_1MINUTE = TimeSpan.TicksPerMinute;
        public const long TICKS_1HOUR = TimeSpan.TicksPerHour;
        public const long TICKS_1DAY = TimeSpan.TicksPerDay;
        public const long TICKS_1WEEK = 7 * TICKS_1DAY;

        // ================================== FloorDate =====
        /// <summary>
        /// Drops the time of day: returns the ticks of 00:00 of the day that contains ticks.
        /// </summary>
        public static long FloorDate(long ticks)
        {
            // Floor rather than truncate, so a negative value also goes down to its midnight.
            long rem = ticks % TICKS_1DAY;
            if (rem < 0)
            {
                rem += TICKS_1DAY;
            }
            return ticks - rem;
        }

        // ================================== CeilDayOfWeek =====
        /// <summary>
        /// Returns 00:00 of the first day on or after the date of date0000 that falls on dayOfWeek
        /// (0 = Sunday .. 6 = Saturday, the System.DayOfWeek numbering).
        /// </summary>
        public static long CeilDayOfWeek(long date0000, int dayOfWeek)
        {
            if (dayOfWeek < 0 || dayOfWeek > 6)
            {
                throw new ArgumentOutOfRangeException(nameof(dayOfWeek), dayOfWeek, "0(sunday)~6(saturday)");
            }
            date0000 = FloorDate(date0000);
            int current = (int)new DateTime(date0000).DayOfWeek;
            // 0..6 days forward; the same weekday gives the date itself.
            int days = (dayOfWeek - current + 7) % 7;
            return date0000 + days * TICKS_1DAY;
        }

        // ================================== StringToTime1440 =====
        //	"HH:mm"(or "H:mm") => 하루를 1440분으로 본 분단위 숫자 0~1440 ("24:00" = 1440).
        /// <summary>
        /// Converts "HH:mm" to minutes of the day, 0 to 1440 ("24:00" is the end of the day).
        /// Returns -1 for null, empty or blank text, which Creation_AddRecord reads as midnight
        /// for a start and end of day for a finish. Throws FormatException for any other text.
        /// </summary>
        public static int StringToTime1440(string? s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return -1;
            }
            string text = s.Trim();
            int colon = text.IndexOf(':');
            if (colon < 1 || colon > 2 || text.Length - colon - 1 != 2)
            {
                throw new FormatException("time must be HH:mm : " + s);
            }
            if (!int.TryParse(text.AsSpan(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out int hour)
                || !int.TryParse(text.AsSpan(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int minute))
            {
                throw new FormatException("time must be HH:mm : " + s);
            }
            // 24 is only allowed as "24:00", the end of the day.
            if (hour > 24 || minute > 59 || (hour == 24 && minute != 0))
            {
                throw new FormatException("time out of range 00:00~24:00 : " + s);
            }
            return hour * 60 + minute;
        }
    }
}
