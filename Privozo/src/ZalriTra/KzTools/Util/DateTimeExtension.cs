using System;

namespace ZalriTra.KzTools.Util;

public static class DateTimeExtension
{
    /// <summary>
    /// Truncates the specified datetime value by aligning with the specified time interval.
    /// Note that the Kind property of the datetime is preserved, and respected for the
    /// alignment (i.e., UTC timezone is determined by wether its Kind is UTC or Local.
    /// </summary>
    /// <param name="dt">datetime value</param>
    /// <param name="unit">time interval</param>
    /// <returns>aligned datetime</returns>
    public static DateTime Truncate(this DateTime dt, TimeSpan unit)
    {
        // Keeps Kind so a UTC or local value stays so; e.g. 10:37 truncated to 15 minutes gives
        // 10:30. A zero unit throws DivideByZeroException.
        return new DateTime(dt.Ticks - (dt.Ticks % unit.Ticks), dt.Kind);
    }
}
