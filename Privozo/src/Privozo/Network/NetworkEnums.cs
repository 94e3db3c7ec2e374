/*
 * Enumerations for the schedule network: the kind of an activity bar, the bit flags of the
 * S_STATUS fields of bars and nodes, the bar kind whose number indexes default symbols, and the
 * resource bar kind. The [Flags] types give each member its own bit, so one status value joins
 * several members with bitwise OR and is tested with a mask.
 */
using System;

namespace Privozo.Network
{
    /// <summary>工程バーの種別。</summary>
    public enum ActivityType
    {
        /// <summary>
        /// Members with no value count up from zero, so TaskBar is 0, GroupBar 1 and Milestone 2.
        /// </summary>
        TaskBar,
        GroupBar,
        Milestone,
    }

    /// <summary>工程バーのステータス (S_STATUS) のフラグ。</summary>
    [Flags]
    public enum ARCS
    {
        ARCS_HIDE = 0x01,
        ARCS_MILESTONE = 0x02,
        ARCS_ROLLUP_SWITCH = 0x04,
        ARCS_READONLY = 0x08,
        ARCS_DONTDELETE = 0x10,
        /// <summary>選択状態。複写先には引き継がない (0x200)。</summary>
        ARCS_SELECTED = 0x200,
    }

    /// <summary>工程表のノードのステータス (S_STATUS) のフラグ。</summary>
    [Flags]
    public enum NODESTATUS
    {
        /// <summary>
        /// NONE has no bit, so HasFlag(NONE) is true for any value; test it with equality instead.
        /// </summary>
        NONE = 0,
        WBSINFO_GROUPNODE = 0x01,
        WBSINFO_HIDE_IN_BARCHART = 0x02,
        WBSINFO_DEAD = 0x04,
        WBSINFO_EMF_NEWPAGE = 0x08,
        WBSINFO_FORBID_SELF_PROPERTY = 0x10,
        WBSINFO_PERMIT_SELF_PROPERTY = 0x20,
        WBSINFO_FORBID_DESCENDANT_PROPERTY = 0x40,
        WBSINFO_PERMIT_DESCENDANT_PROPERTY = 0x80,
        WBSINFO_SELECTED = 0x100,
        WBSINFO_SYSTEM0001 = 0x200,
    }

    /// <summary>
    /// バーの種別。数値が A_OBBODY の既定記号の列の添字になる (第1バー、第2バー)。
    /// </summary>
    public enum BarType
    {
        LatestBar = 1,
        PlannedBar = 2,
    }

    /// <summary>工程表のノードの読み取り専用フィールド (A_TRDEF の DEFAULT_READONLY_FIELDS_NODE)。</summary>
    [Flags]
    public enum FieldTypeWBSINFO : ulong
    {
        /// <summary>
        /// The ulong base leaves room for up to 64 separate field bits.
        /// </summary>
        NONE = 0,
    }

    /// <summary>資源バーの種別 (S_PROTYPE)。</summary>
    public enum ResourceType
    {
        /// <summary>
        /// The numbers are ResourceBar's own constants, so an int read from S_PROTYPE casts
        /// straight to this enum.
        /// </summary>
        Level = ResourceBar.TYPE_LEVEL,
        Total = ResourceBar.TYPE_TOTAL,
    }

    /// <summary>拘束の種別 (S_TYPEC)。</summary>
    public enum ConstraintType
    {
    }

    /// <summary>バーに添える文字の種別 (nTextType1..9)。</summary>
    public enum TextType
    {
    }

    /// <summary>文字の区切り (nDelimiterType)。</summary>
    public enum LayoutDelimiter
    {
    }

    /// <summary>工程バーの文字の配置 (S_TEXT_ALIGN)。</summary>
    public enum TextAlignment
    {
    }

    /// <summary>ノードの名称の向き (S_DES_DIRECTION)。</summary>
    public enum NameDirection
    {
    }
}
