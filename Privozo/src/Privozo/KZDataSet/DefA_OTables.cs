/*
 * Declares the column layouts of the A_O tables. Each DefTable subclass keeps one static DEFTABLE,
 * built from a table name and an ordered list of typed DEFCOLUMN entries, and its GetDEFTABLE
 * override returns that same object on every call. The layout is built once, during the class's
 * static initialization, and the readonly field is never reassigned. Two DEFTABLE subclasses,
 * ObtlTableDef and OblyTableDef, each fix one column list so that eight table names can share it
 * while still getting their own DEFTABLE instance. DefA_OFRAME also exposes a default row whose
 * entries match its columns in count and type.
 */
using Privozo.DataType;
using System;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// Layout of A_OVIEW: a UPString VIEWID, an ISDISPLAY int, the fourteen logfont_ columns, then
    /// two text-size ints.
    /// </summary>
    internal class DefA_OVIEW : DefTable
    {
        /// <summary>
        /// The logfont_ columns follow the member order and widths of the Win32 LOGFONT structure:
        /// five int columns for its LONG members, eight byte columns for its BYTE members, and a
        /// string for lfFaceName. The same fourteen-column run appears in ObtlTableDef and
        /// OblyTableDef below.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OVIEW",
            new DEFCOLUMN(typeof(UPString),      "VIEWID"),
            new DEFCOLUMN(typeof(int),           "ISDISPLAY"),
            new DEFCOLUMN(typeof(int),           "logfont_lfHeight"),
            new DEFCOLUMN(typeof(int),           "logfont_lfWidth"),
            new DEFCOLUMN(typeof(int),           "logfont_lfEscapement"),
            new DEFCOLUMN(typeof(int),           "logfont_lfOrientation"),
            new DEFCOLUMN(typeof(int),           "logfont_lfWeight"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfItalic"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfUnderline"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfStrikeOut"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfCharSet"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfOutPrecision"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfClipPrecision"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfQuality"),
            new DEFCOLUMN(typeof(byte),          "logfont_lfPitchAndFamily"),
            new DEFCOLUMN(typeof(string),        "logfont_lfFaceName"),
            new DEFCOLUMN(typeof(int),           "UNIT_TEXTSIZE"),
            new DEFCOLUMN(typeof(int),           "UNIT_TEXTSIZE_PT10"));

        /// <summary>
        /// Returns the shared static layout rather than building one per call, so every DefA_OVIEW
        /// instance and every caller get the same DEFTABLE object.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OVIEW

    /// <summary>
    /// Layout of A_OSCRLL: three UPString identifier columns followed by two int columns.
    /// </summary>
    internal class DefA_OSCRLL : DefTable
    {
        /// <summary>
        /// FRAMEID and TREEID also appear in A_OFRAME, and VIEWID in A_OVIEW, each with the same
        /// UPString type. PAGEFROM is an int here, whereas A_OFRAME declares a column of that name
        /// as DateTime.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OSCRLL",
            new DEFCOLUMN(typeof(UPString),      "FRAMEID"),
            new DEFCOLUMN(typeof(UPString),      "TREEID"),
            new DEFCOLUMN(typeof(UPString),      "VIEWID"),
            new DEFCOLUMN(typeof(int),           "PAGEFROM"),
            new DEFCOLUMN(typeof(int),           "PAGEROW"));

        /// <summary>
        /// Same shared-instance return as the other GetDEFTABLE overrides in this file.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OSCRLL

    /// <summary>
    /// Layout of A_OFRAME. It is the only class here that also publishes a ready-made row through
    /// DefaultRecord.
    /// </summary>
    internal class DefA_OFRAME : DefTable
    {
        /// <summary>
        /// Holds 18 entries, matching the 18 columns of s_defTable below in count and type. Read
        /// against those columns in order, the values are: FRAMEID "FRAME1", TREEID "TREEID_1",
        /// PAGEFROM a fixed DateTime; GUI_VIEW_L_CX 160, MAP_CY 160, MSTONE_CY 100, NORM2_CY 100,
        /// AGG_CY 100, TTL_CX 160; LEGEND_PAGEROWS 1, PRODES_PAGEROWS 3; then 160 for
        /// TTL_CX_TREEID_R and for each of TREEID_1 to TREEID_6. The getter returns the same array
        /// on every access, so a write into an element is seen by every later reader.
        /// </summary>
        static internal object[] DefaultRecord { get; } = new object[]
        {
            new UPString("FRAME1"), new UPString("TREEID_1"),
                new DateTime(2001, 1, 1), 160, 160, 100, 100, 100, 160,
                1, 3, 160, 160, 160, 160, 160, 160, 160
        };

        /// <summary>
        /// Blank lines split the columns into groups: two UPString ids and a DateTime, six GUI_VIEW
        /// size ints, two page-row counts, one R-suffixed title width, and six numbered title
        /// widths. Adding, removing or reordering a column here changes which DefaultRecord entry
        /// lines up with which column.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OFRAME",
            new DEFCOLUMN(typeof(UPString),      "FRAMEID"),
            new DEFCOLUMN(typeof(UPString),      "TREEID"),
            new DEFCOLUMN(typeof(DateTime),      "PAGEFROM"),

            new DEFCOLUMN(typeof(int),           "GUI_VIEW_L_CX"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_MAP_CY"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_MSTONE_CY"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_NORM2_CY"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_AGG_CY"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX"),

            new DEFCOLUMN(typeof(int),           "LEGEND_PAGEROWS"),
            new DEFCOLUMN(typeof(int),           "PRODES_PAGEROWS"),

            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_R"),

            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_1"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_2"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_3"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_4"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_5"),
            new DEFCOLUMN(typeof(int),           "GUI_VIEW_TTL_CX_TREEID_6"));

        /// <summary>
        /// Returns the one static A_OFRAME layout. It is separate from DefaultRecord, which callers
        /// reach directly as a static property.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OFRAME

    /// <summary>
    /// Smallest layout in the file: A_OMAP holds one int column, MAP_COLOR.
    /// </summary>
    internal class DefA_OMAP : DefTable
    {
        static private readonly DEFTABLE s_defTable = new(
            "A_OMAP",
            new DEFCOLUMN(typeof(int),           "MAP_COLOR"));

        /// <summary>
        /// Returns the shared single-column layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OMAP

    /// <summary>
    /// Layout of A_OCAL, made of calendar-named int columns plus two DateTime columns.
    /// </summary>
    internal class DefA_OCAL : DefTable
    {
        /// <summary>
        /// Eight columns pass a third argument of 0 to DEFCOLUMN: CAL_SPAN_U0, CAL_SPAN_N0,
        /// CAL_DRAW_WPN and the YEAR, MONTH, DATE, DAY and HOUR line columns. The others use the
        /// two-argument form. CAL_TOKU_START and CAL_FISCAL_START are the only DateTime columns;
        /// all the rest are int.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OCAL",
            new DEFCOLUMN(typeof(int),           "CAL_UNITE_SPAN"),
            new DEFCOLUMN(typeof(int),           "CAL_SPAN_U0",        0),
            new DEFCOLUMN(typeof(int),           "CAL_SPAN_N0",        0),
            new DEFCOLUMN(typeof(int),           "CAL_SPAN_U1"),
            new DEFCOLUMN(typeof(int),           "CAL_SPAN_N1"),
            new DEFCOLUMN(typeof(int),           "CAL_TDATE_CYCLE"),
            new DEFCOLUMN(typeof(int),           "CAL_TDATE_WPN"),
            new DEFCOLUMN(typeof(int),           "CAL_ENGLISH"),
            new DEFCOLUMN(typeof(int),           "CAL_DRAW_WPN",       0),
            new DEFCOLUMN(typeof(DateTime),      "CAL_TOKU_START"),
            new DEFCOLUMN(typeof(int),           "CAL_TOKU_STEP"),
            new DEFCOLUMN(typeof(int),           "CAL_SKIP_WPN"),
            new DEFCOLUMN(typeof(int),           "CAL_JAPANESE_YEAR"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_YEAR",      0),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_MONTH",     0),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_TMONTH"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_WEEK"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_TWEEK"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_TOKU"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_DATE",      0),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_TDATE"),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_DAY",       0),
            new DEFCOLUMN(typeof(int),           "CAL_LINE_HOUR",      0),
            new DEFCOLUMN(typeof(DateTime),      "CAL_FISCAL_START"),
            new DEFCOLUMN(typeof(int),           "CAL_FISCAL_OFFSET"));

        /// <summary>
        /// Returns the shared A_OCAL layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OCAL

    /// <summary>
    /// Reusable DEFTABLE whose constructor takes only a table name and fixes the column list. Every
    /// table built from it therefore has the same 26 columns in the same order.
    /// </summary>
    internal class ObtlTableDef : DEFTABLE
    {
        /// <summary>
        /// Columns: RN; four ints (bDISPLAY, nLayoutType, cxPixel, nDepth); the fourteen
        /// LOGFONT-shaped logfont_ columns; then ftwField1 to ftwField7. Changing this list changes
        /// all eight DefA_OBTL* layouts at once, because each passes only its name.
        /// </summary>
        internal ObtlTableDef(string tableName) : base(tableName,
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(int), "bDISPLAY"),
            new DEFCOLUMN(typeof(int), "nLayoutType"),
            new DEFCOLUMN(typeof(int), "cxPixel"),
            new DEFCOLUMN(typeof(int), "nDepth"),
            new DEFCOLUMN(typeof(int), "logfont_lfHeight"),
            new DEFCOLUMN(typeof(int), "logfont_lfWidth"),
            new DEFCOLUMN(typeof(int), "logfont_lfEscapement"),
            new DEFCOLUMN(typeof(int), "logfont_lfOrientation"),
            new DEFCOLUMN(typeof(int), "logfont_lfWeight"),
            new DEFCOLUMN(typeof(byte), "logfont_lfItalic"),
            new DEFCOLUMN(typeof(byte), "logfont_lfUnderline"),
            new DEFCOLUMN(typeof(byte), "logfont_lfStrikeOut"),
            new DEFCOLUMN(typeof(byte), "logfont_lfCharSet"),
            new DEFCOLUMN(typeof(byte), "logfont_lfOutPrecision"),
            new DEFCOLUMN(typeof(byte), "logfont_lfClipPrecision"),
            new DEFCOLUMN(typeof(byte), "logfont_lfQuality"),
            new DEFCOLUMN(typeof(byte), "logfont_lfPitchAndFamily"),
            new DEFCOLUMN(typeof(string), "logfont_lfFaceName"),
            new DEFCOLUMN(typeof(int), "ftwField1"),
            new DEFCOLUMN(typeof(int), "ftwField2"),
            new DEFCOLUMN(typeof(int), "ftwField3"),
            new DEFCOLUMN(typeof(int), "ftwField4"),
            new DEFCOLUMN(typeof(int), "ftwField5"),
            new DEFCOLUMN(typeof(int), "ftwField6"),
            new DEFCOLUMN(typeof(int), "ftwField7"))
        { }
    } // ObtlTableDef class

    /// <summary>
    /// A_OBTLR uses the ObtlTableDef columns; only the table name differs from the other DefA_OBTL*
    /// classes.
    /// </summary>
    internal class DefA_OBTLR : DefTable
    {
        /// <summary>
        /// new ObtlTableDef creates a separate DEFTABLE for this class. The eight OBTL layouts are
        /// distinct objects that hold identical column lists, so the name is the only thing telling
        /// them apart.
        /// </summary>
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTLR");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTLR

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTLMS.
    /// </summary>
    internal class DefA_OBTLMS : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTLMS");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTLMS

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL1. DefA_OBTL1 to DefA_OBTL6 differ only in the
    /// digit of the table name.
    /// </summary>
    internal class DefA_OBTL1 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL1");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL1

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL2.
    /// </summary>
    internal class DefA_OBTL2 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL2");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL2

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL3.
    /// </summary>
    internal class DefA_OBTL3 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL3");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL3

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL4.
    /// </summary>
    internal class DefA_OBTL4 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL4");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL4

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL5.
    /// </summary>
    internal class DefA_OBTL5 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL5");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL5

    /// <summary>
    /// ObtlTableDef column set under the name A_OBTL6.
    /// </summary>
    internal class DefA_OBTL6 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new ObtlTableDef("A_OBTL6");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBTL6


    /// <summary>
    /// Second reusable DEFTABLE, shared by the eight DefA_OBLY* classes in the same way that
    /// ObtlTableDef is shared by the DefA_OBTL* classes. It fixes 28 columns per table.
    /// </summary>
    internal class OblyTableDef : DEFTABLE
    {
        /// <summary>
        /// Columns: RN, PERCENT_HEIGHT, the string szDATE_FORMAT, nBarType, nTextType1 to
        /// nTextType9 and nDelimiterType, then the fourteen logfont_ columns. Unlike ObtlTableDef,
        /// the font columns come last here, so the two column lists are not interchangeable by
        /// position.
        /// </summary>
        internal OblyTableDef(string tableName) : base(tableName,
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(int), "PERCENT_HEIGHT"),
            new DEFCOLUMN(typeof(string), "szDATE_FORMAT"),
            new DEFCOLUMN(typeof(int), "nBarType"),
            new DEFCOLUMN(typeof(int), "nTextType1"),
            new DEFCOLUMN(typeof(int), "nTextType2"),
            new DEFCOLUMN(typeof(int), "nTextType3"),
            new DEFCOLUMN(typeof(int), "nTextType4"),
            new DEFCOLUMN(typeof(int), "nTextType5"),
            new DEFCOLUMN(typeof(int), "nTextType6"),
            new DEFCOLUMN(typeof(int), "nTextType7"),
            new DEFCOLUMN(typeof(int), "nTextType8"),
            new DEFCOLUMN(typeof(int), "nTextType9"),
            new DEFCOLUMN(typeof(int), "nDelimiterType"),
            new DEFCOLUMN(typeof(int), "logfont_lfHeight"),
            new DEFCOLUMN(typeof(int), "logfont_lfWidth"),
            new DEFCOLUMN(typeof(int), "logfont_lfEscapement"),
            new DEFCOLUMN(typeof(int), "logfont_lfOrientation"),
            new DEFCOLUMN(typeof(int), "logfont_lfWeight"),
            new DEFCOLUMN(typeof(byte), "logfont_lfItalic"),
            new DEFCOLUMN(typeof(byte), "logfont_lfUnderline"),
            new DEFCOLUMN(typeof(byte), "logfont_lfStrikeOut"),
            new DEFCOLUMN(typeof(byte), "logfont_lfCharSet"),
            new DEFCOLUMN(typeof(byte), "logfont_lfOutPrecision"),
            new DEFCOLUMN(typeof(byte), "logfont_lfClipPrecision"),
            new DEFCOLUMN(typeof(byte), "logfont_lfQuality"),
            new DEFCOLUMN(typeof(byte), "logfont_lfPitchAndFamily"),
            new DEFCOLUMN(typeof(string), "logfont_lfFaceName"))
        { }
    } // OblyTableDef class

    /// <summary>
    /// A_OBLYR uses the OblyTableDef columns; only the table name differs from the other DefA_OBLY*
    /// classes.
    /// </summary>
    internal class DefA_OBLYR : DefTable
    {
        /// <summary>
        /// Builds this class's own OblyTableDef instance, separate from the other seven OBLY
        /// layouts.
        /// </summary>
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLYR");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLYR

    /// <summary>
    /// OblyTableDef column set under the name A_OBLYMS.
    /// </summary>
    internal class DefA_OBLYMS : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLYMS");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLYMS

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY1. DefA_OBLY1 to DefA_OBLY6 differ only in the
    /// digit of the table name.
    /// </summary>
    internal class DefA_OBLY1 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY1");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY1

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY2.
    /// </summary>
    internal class DefA_OBLY2 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY2");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY2

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY3.
    /// </summary>
    internal class DefA_OBLY3 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY3");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY3

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY4.
    /// </summary>
    internal class DefA_OBLY4 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY4");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY4

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY5.
    /// </summary>
    internal class DefA_OBLY5 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY5");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY5

    /// <summary>
    /// OblyTableDef column set under the name A_OBLY6.
    /// </summary>
    internal class DefA_OBLY6 : DefTable
    {
        static private readonly DEFTABLE s_defTable =
            new OblyTableDef("A_OBLY6");

        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBLY6

    /// <summary>
    /// Largest layout in the file. Blank lines group it into CRITICAL_ settings, BBODY_ switches
    /// and values, DEFAULT_ id prefixes and digit counts, three numbered blocks of default
    /// symbol-named ints, and two runs of ulong read-only-field columns.
    /// </summary>
    internal class DefA_OBBODY : DefTable
    {
        /// <summary>
        /// Each numbered DEFAULT_ block has eighteen columns: the A, G and MS prefixes each take
        /// LSYM, LCOL, CSYM, CCOL, RSYM and RCOL. Blocks _1 and _2 pass a third argument of 0 on
        /// every column; block _3 passes it on none. The same six-name pattern appears in CRITICAL_
        /// and BBODY_DELAY_, where only the CRITICAL_ ones pass 0. BBODY_TEXT_POSITION,
        /// BBODY_TEXT_PLURAL and DEFAULT_MSBARID_DIGIT also pass 0. The ulong columns, one each for
        /// A, MS, R and C and one per tree 1 to 6, are the only unsigned 64-bit columns in the
        /// file.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OBBODY",
            new DEFCOLUMN(typeof(int),       "CRITICAL_SHOW"),
            new DEFCOLUMN(typeof(int),       "CRITICAL_LSYM",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_LCOL",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_CSYM",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_CCOL",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_RSYM",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_RCOL",     0),
            new DEFCOLUMN(typeof(int),       "CRITICAL_MIN"),
            new DEFCOLUMN(typeof(int),       "CRITICAL_MAX"),

            new DEFCOLUMN(typeof(int),       "BBODY_OVERLAP_LR"),
            new DEFCOLUMN(typeof(int),       "BBODY_OVERLAP_PC"),
            new DEFCOLUMN(typeof(int),       "BBODY_PUSHPIN_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_SHOW_SHRUNKEN"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_KAKU"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_ARROW"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_SHOW_HIDE"),
            new DEFCOLUMN(typeof(int),       "BBODY_CNST_SHOW_LEADCDUC"),
            new DEFCOLUMN(typeof(int),       "BBODY_HOLSYM_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_HOLSYM_CSYM"),
            new DEFCOLUMN(typeof(int),       "BBODY_HOLSYM_CCOL"),
            new DEFCOLUMN(typeof(int),       "BBODY_HOLSYM_SHOW_GROUP"),
            new DEFCOLUMN(typeof(int),       "BBODY_HOLSYM_SHOW_23"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_LSYM"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_LCOL"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_CSYM"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_CCOL"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_RSYM"),
            new DEFCOLUMN(typeof(int),       "BBODY_DELAY_RCOL"),
            new DEFCOLUMN(typeof(int),       "BBODY_VERTLINE_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_VERTLINE_U"),
            new DEFCOLUMN(typeof(int),       "BBODY_VERTLINE_N"),
            new DEFCOLUMN(typeof(int),       "BBODY_VERTLINE_TYPE"),
            new DEFCOLUMN(typeof(int),       "BBODY_TIMENOW_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_COND_SHOW"),
            new DEFCOLUMN(typeof(int),       "BBODY_COND_SHOW_UNCOND"),
            new DEFCOLUMN(typeof(int),       "BBODY_TEXT_POSITION",     0),
            new DEFCOLUMN(typeof(int),       "BBODY_TEXT_PLURAL",     0),
            new DEFCOLUMN(typeof(int),       "BBODY_TEXT_MSTONE_VERT"),
            new DEFCOLUMN(typeof(int),       "BBODY_SELECTBYRECT_234"),
            new DEFCOLUMN(typeof(int),       "BBODY_NEWBAR_WBS1"),
            new DEFCOLUMN(typeof(int),       "BBODY_RELATIVE_MOVE"),

            new DEFCOLUMN(typeof(int),       "DEFAULT_CNST_HFIRST"),
            new DEFCOLUMN(typeof(UPString),  "DEFAULT_BARID_PREFIX"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_BARID_DIGIT"),
            new DEFCOLUMN(typeof(UPString),  "DEFAULT_MSBARID_PREFIX"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MSBARID_DIGIT", 0),

            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CCOL_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RSYM_1",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RCOL_1",     0),

            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CCOL_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RSYM_2",     0),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RCOL_2",     0),

            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_LCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_CCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_A_RCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_LCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_CCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_G_RCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_LCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_CCOL_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RSYM_3"),
            new DEFCOLUMN(typeof(int),       "DEFAULT_MS_RCOL_3"),

            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_A"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_MS"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_R"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_C"),

            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE1"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE2"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE3"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE4"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE5"),
            new DEFCOLUMN(typeof(ulong),     "DEFAULT_READONLY_FIELDS_G_TREE6"));

        /// <summary>
        /// Returns the shared A_OBBODY layout; like every layout here, it is built once and never
        /// rebuilt.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OBBODY

    /// <summary>
    /// Layout of A_OABODY: four int columns.
    /// </summary>
    internal class DefA_OABODY : DefTable
    {
        /// <summary>
        /// Only ABODY_PAGEROWS passes the extra 0 argument; the other three use the two-argument
        /// form.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new(
            "A_OABODY",
            new DEFCOLUMN(typeof(int),       "ABODY_TYPE"),
            new DEFCOLUMN(typeof(int),       "ABODY_CUMULATIVE"),
            new DEFCOLUMN(typeof(int),       "ABODY_RESULT"),
            new DEFCOLUMN(typeof(int),       "ABODY_PAGEROWS", 0));

        /// <summary>
        /// Returns the shared A_OABODY layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OABODY

    /// <summary>
    /// Layout of A_OPRDES: an int RN followed by two string columns, NAME and DES.
    /// </summary>
    internal class DefA_OPRDES : DefTable
    {
        /// <summary>
        /// The columns are handed over as an explicit DEFCOLUMN array rather than as separate
        /// arguments; the same form is used by the remaining definitions below.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OPRDES", new DEFCOLUMN[] {
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(string), "NAME"),
            new DEFCOLUMN(typeof(string), "DES") });

        /// <summary>
        /// Returns the shared A_OPRDES layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OPRDES

    /// <summary>
    /// A_OHIDE has exactly the A_OPRDES column list but is declared separately, so either can
    /// change without touching the other.
    /// </summary>
    internal class DefA_OHIDE : DefTable
    {
        /// <summary>
        /// Builds its own DEFTABLE instead of reusing the A_OPRDES object, so GetDEFTABLE on the
        /// two classes returns different objects that carry different names.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OHIDE", new DEFCOLUMN[] {
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(string), "NAME"),
            new DEFCOLUMN(typeof(string), "DES") });

        /// <summary>
        /// Returns the shared A_OHIDE layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OHIDE

    /// <summary>
    /// Layout of A_OLEGND: RN, the six LSYM to RCOL int columns that also recur in A_OBBODY, and a
    /// DES string.
    /// </summary>
    internal class DefA_OLEGND : DefTable
    {
        /// <summary>
        /// None of these columns passes the extra 0 argument that the matching names in A_OBBODY's
        /// CRITICAL_ and DEFAULT_ blocks use.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OLEGND", new DEFCOLUMN[] {
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(int), "LSYM"),
            new DEFCOLUMN(typeof(int), "LCOL"),
            new DEFCOLUMN(typeof(int), "CSYM"),
            new DEFCOLUMN(typeof(int), "CCOL"),
            new DEFCOLUMN(typeof(int), "RSYM"),
            new DEFCOLUMN(typeof(int), "RCOL"),
            new DEFCOLUMN(typeof(string), "DES") });

        /// <summary>
        /// Returns the shared A_OLEGND layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OLEGND

    /// <summary>
    /// Layout of A_OFLOWA: RN and two ints, ColumnType1 and ColumnType2.
    /// </summary>
    internal class DefA_OFLOWA : DefTable
    {
        /// <summary>
        /// The column list is identical to the A_OFLOWC list below; the two are kept as separate
        /// DEFTABLE objects under different names.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OFLOWA", new DEFCOLUMN[] {
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(int), "ColumnType1"),
            new DEFCOLUMN(typeof(int), "ColumnType2") });

        /// <summary>
        /// Returns the shared A_OFLOWA layout.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OFLOWA

    /// <summary>
    /// A_OFLOWC repeats the A_OFLOWA columns under its own table name.
    /// </summary>
    internal class DefA_OFLOWC : DefTable
    {
        /// <summary>
        /// Built independently of A_OFLOWA, so a column added here does not appear there.
        /// </summary>
        static private readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OFLOWC", new DEFCOLUMN[] {
            new DEFCOLUMN(typeof(int), "RN"),
            new DEFCOLUMN(typeof(int), "ColumnType1"),
            new DEFCOLUMN(typeof(int), "ColumnType2") });

        /// <summary>
        /// Returns the shared A_OFLOWC layout, the last definition in the file.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE() { return s_defTable; }
    } // DefA_OFLOWC
}
