/*
 * Options for network commands: how a paste treats a target that already holds a group bar, and
 * bit flags that tune the removal of empty rows.
 */
using System;

namespace Privozo.NetworkCommand
{
    /// <summary>貼り付け先に工区バーがあるときの扱い。</summary>
    public enum GroupbarOverwriteMode
    {
        UNKNOWN,
        OVERWRITE,
    }

    /// <summary>KzCommandExtensions.EliminateEmptyRows のオプション。</summary>
    [Flags]
    public enum EliminateEmptyRowsOptions
    {
        /// <summary>
        /// None selects no option; the others are single bits that combine.
        /// </summary>
        None = 0,
        /// <summary>バーのあるノードがなければ、空の行を1行残す。</summary>
        AtLeastAnyOneRow = 0x01,
        /// <summary>要素のあるノードがなければ、空の行を1行残す。</summary>
        AtLeastAnyOneNode = 0x02,
        /// <summary>下位のグループノードにも繰り返す。</summary>
        Recursively = 0x04,
    }
}
