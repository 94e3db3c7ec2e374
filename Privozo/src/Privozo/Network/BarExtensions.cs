/*
 * Adds schedule queries to bars and constraints. Earliest start and finish dates come from an
 * ActivityBar's S_ES and S_EF arrays, reached directly or through a ResourceBar's GetActivityBar.
 * Span checks compare slot 0 of those arrays with a strict overlap, so a bar that ends exactly at
 * the start of the range is outside it.
 */
using System;

namespace Privozo.Network
{
    // AbstractBar / Constraint の拡張メソッドの置き場所 (namespace Privozo.Network)
    public static class AbstractBarExtensions
    {
        /// <summary>最早開始日 ES (S_ES を返す)</summary>
        public static DateTime[] GetES(this AbstractBar bar)
        {
            // Precondition: bar must be an ActivityBar or a ResourceBar; for any other type the
            // cast yields null and the GetActivityBar call throws.
            var ab = bar as ActivityBar ?? (bar as ResourceBar).GetActivityBar();
            return ab.S_ES;
        }

        /// <summary>最早終了日 EF (S_EF を返す)</summary>
        public static DateTime[] GetEF(this AbstractBar bar)
        {
            var ab = bar as ActivityBar ?? (bar as ResourceBar).GetActivityBar();
            return ab.S_EF;
        }

        /// <summary>最早開始日 ES</summary>
        public static DateTime GetES(this AbstractBar bar, int index) => bar.GetES()[index];

        /// <summary>最早終了日 EF</summary>
        public static DateTime GetEF(this AbstractBar bar, int index) => bar.GetEF()[index];

        /// <summary>バーが編集中の期間の範囲内にあるか</summary>
        public static bool IsInEditSpan(this AbstractBar bar, KZDocument doc)
            => bar.IsInSpan(doc.ProjectEditFrom, doc.ProjectEditUntil);

        /// <summary>バーが指定された期間の範囲内にあるか</summary>
        public static bool IsInSpan(this AbstractBar bar, DateTime start, DateTime end)
            => start < bar.GetEF(0) && bar.GetES(0) < end;
    }

    /// <summary>
    /// Precedence is tested first, so a constraint that links a bar to itself returns that same
    /// bar.
    /// </summary>
    public static class ConstraintExtensions
    {
        /// <summary>
        /// 指定したバーでない方のバーを返す。指定したバーに属さないリンクの場合は例外。
        /// </summary>
        public static ActivityBar GetOtherHandOf(this Constraint constraint, ActivityBar bar)
            => constraint.Precedence == bar ? constraint.Subsequent
             : constraint.Subsequent == bar ? constraint.Precedence
             : throw new ArgumentException("non-related bar");
    }
}
