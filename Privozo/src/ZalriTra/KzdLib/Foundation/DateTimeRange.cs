/*
 * Immutable pair of a start and an end time, with a union that widens one range to cover another.
 */
using System;

namespace ZalriTra.KzdLib.Foundation
{
    /// <summary>
    /// 開始と終了の日時の組。
    /// </summary>
    public readonly struct DateTimeRange
    {
        public DateTime Start { get; }
        public DateTime End { get; }

        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        /// <summary>両方を覆う範囲 (早い方の開始から遅い方の終了まで)。</summary>
        public DateTimeRange Union(DateTimeRange other)
        {
            // Ranges that don't meet give one range over the gap as well; for example, days 1 to 3
            // and 5 to 6 give 1 to 6.
            return new DateTimeRange(
                Start <= other.Start ? Start : other.Start,
                End >= other.End ? End : other.End);
        }
    }
}
