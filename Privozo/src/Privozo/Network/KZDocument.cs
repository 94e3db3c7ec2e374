/*
 * Wraps one project's in-memory DataSet of named tables and offers typed reads and writes over it.
 * It also holds the in-memory activity bars, constraints, tree root nodes and default symbol sets
 * used to build network diagrams and schedules. Most settings live in the first row of single-row
 * tables such as A_ODOC, A_OBBODY, A_OCAL, X_OPT and A_ANA, so getters that index Rows[0] need
 * that row to exist; a few setters add it on demand. List-shaped data such as bar layouts and URLs
 * is read in RN order and written back by clearing the table and numbering RN again from 1.
 * Calendars are built from A_WPNDEF and A_WPN on first use and cached until the cache field is
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Privozo.DataType;
using ZalriTra.KzTools;
using ZalriTra.KzTools.Document;
using ZalriTra.KzTools.Util;

namespace Privozo.Network
{
    //===============================================================================
    /// <summary>
    /// 工程文書をデータセット (Privozo.KZDataSet.KZDataSet) 相当で持つクラス。
    /// </summary>
    //-------------------------------------------------------------------------------
    public class KZDocument {

        /// <summary>
        /// 工程表の最大数 (MAXVIEWS)。
        /// </summary>
        public const int ViewCount = 8;

        /// <summary>ネットワーク図や工程表が含む工程データセット。</summary>
        public DataSet KZDataSet { get; internal set; }

        /// <summary>アクティブな工程表。</summary>
        public TreeId ActiveTreeId { get; internal set; }

        /// <summary>
        /// 表示開始日。工程表の一覧表示領域の左端の日付。
        /// A_OFRAME の FRAME1.PAGEFROM に対応。
        /// </summary>
        public DateTime VisibleDateFrom { get { return GetVisibleDateFrom(); } }

        /// <summary>工程登録時の基準稼働パターン数</summary>
        public int DefaultWorkPattern { get; internal set; }

        /// <summary>稼働パターンごとのカレンダーを取得する</summary>
        public Dictionary<int, Calendar> Calendars {
            // Calendars are built on first access and cached. Later changes to A_WPNDEF or A_WPN
            // are not seen until calendars_ is cleared (KZCommand.ClearDocument and
            // DOCSMergeCalendar do so).
            get { return calendars_ ?? (calendars_ = LoadCalendars()); }
        }
        /// <summary>
        /// Null means the calendars have not been built yet. The Calendars getter fills this field
        /// on first read, and setting it back to null makes the next read rebuild from the current
        /// tables.
        /// </summary>
        internal Dictionary<int, Calendar> calendars_;

        /// <summary>
        /// 工程バーや拘束を生成するための工場
        /// </summary>
        public ArcFactory ArcFactory { get; set; }


        /// <summary>
        /// 工程表のノードを生成するための工場
        /// </summary>
        public TreeNodeFactory TreeNodeFactory { get; set; }

        /// <summary>ネットワーク図や工程表が含む工程バー。</summary>
        public ICollection<ActivityBar> ActivityBars { get; } = new System.Collections.Generic.HashSet<ActivityBar>();

        /// <summary>ネットワーク図や工程表が含む資源バー。</summary>
        public List<ResourceBar> ResourceBars { get; } = new List<ResourceBar>();

        /// <summary>ネットワーク図や工程表が含む拘束。</summary>
        public List<Constraint> Constraints { get; } = new List<Constraint>();

        /// <summary>工程表のノードの根。ネットワーク図にはいらない。</summary>
        public KzTreeNode[] RootNodes { get; } = new KzTreeNode[ViewCount];

        /// <summary>
        /// 工程表で既定値として使われるマイルストーン記号。
        /// </summary>
        public SymbolSet MilestoneSymbols { get; set; }

        /// <summary>
        /// 工程表で既定値として使われる工区記号。
        /// </summary>
        public SymbolSet GroupBarSymbols { get; set; }

        /// <summary>
        /// 工程表で既定値として使われる作業記号。
        /// </summary>
        public SymbolSet ActivityBarSymbols { get; set; }

        /// <summary>
        /// 資源、工程表1から工程表6まで、マイルストーンの工程表 ID。
        /// </summary>
		public static readonly TreeId[] TreeIds = new TreeId[]{
            TreeId.Resource, TreeId.Tree1, TreeId.Tree2, TreeId.Tree3, TreeId.Tree4, TreeId.Tree5, TreeId.Tree6, TreeId.Milestone
        };

        /// <summary>
        /// Builds an empty document with a new data set, fresh factories, built-in default symbol
        /// sets and one root node for each entry of TreeIds. The built-in symbol sets stay in place
        /// until LoadDefaultSymbols replaces them with values read from A_OBBODY.
        /// </summary>
        public KZDocument() {
            this.KZDataSet = Privozo.KZDataSet.KZDataSet.Create("KZDocument");

            // The tree node factory must be assigned before the root node loop below, which calls
            // it; assigning it after the loop would cause a NullReferenceException.
            this.TreeNodeFactory = new TreeNodeFactory();
            this.ArcFactory = new ArcFactory();

            MilestoneSymbols = new SymbolSet(2, 2, 0, 2, 0, 2);

            GroupBarSymbols = new SymbolSet(0, 0, 1, 0, 0, 0);

            ActivityBarSymbols = new SymbolSet(0, 0, 1, 0, 0, 0);

            // Each root is stored at the array index equal to its id's numeric value, which is the
            // index GetRootNode reads back. RootNodes has ViewCount slots, matching the eight ids
            // in TreeIds.
            foreach (var treeId in KZDocument.TreeIds) {
                this.RootNodes[(int)treeId] = this.TreeNodeFactory.CreateRootNode(treeId);
            }

            // Starts on Tree1, the same fallback ReadActiveTreeIdFromDataSet returns when no
            // FRAME1 row exists.
            this.ActiveTreeId = TreeId.Tree1;
            this.DefaultWorkPattern = 0;
        }

        /// <summary>
        /// Overload for the older TREEID enum. It rejects the ID_NONE and COUNT markers and indexes
        /// RootNodes with the raw numeric value, so any other value outside the array bounds
        /// surfaces as IndexOutOfRangeException rather than an argument error.
        /// </summary>
        [Obsolete]
        public KzTreeNode GetRootNode(TREEID treeId) {
            if (treeId == TREEID.ID_NONE || treeId == TREEID.COUNT) {
                throw new ArgumentOutOfRangeException("treeId");
            }

            return this.RootNodes[(int)treeId];
        }

        /// <summary>
        /// Only Unknown is rejected explicitly. Any other id indexes RootNodes by its numeric value
        /// and returns whatever that slot holds, which is the root created in the constructor
        /// unless the slot was replaced later.
        /// </summary>
        public KzTreeNode GetRootNode(TreeId treeId) {
            if (treeId == TreeId.Unknown) {
                throw new ArgumentOutOfRangeException("treeId");
            }

            return RootNodes[(int)treeId];
        }


        //----[データレストア]-------------------------------------------------

        /// <summary>工程文書のタイトル</summary>
        public string ProjectTitle {
            // All document option accessors go through DocumentOption, so A_ODOC must contain at
            // least one row; with an empty table the Rows[0] lookup throws
            // IndexOutOfRangeException.
            get { return Convert.ToString(DocumentOption["PROTTL_TITLE"]); }
            set { DocumentOption["PROTTL_TITLE"] = value; }
        }

        /// <summary>工程表編集可能範囲の開始日付</summary>
        public DateTime ProjectEditFrom {
            // Convert.ToDateTime throws InvalidCastException when the cell holds DBNull, so an
            // unset edit range makes these getters fail. ProjectStart goes through a nullable
            // conversion instead.
            get { return Convert.ToDateTime(DocumentOption["EDIT_FROM"]); }
            set { DocumentOption["EDIT_FROM"] = value; }
        }

        /// <summary>工程表編集可能範囲の終了日付</summary>
        public DateTime ProjectEditUntil {
            get { return Convert.ToDateTime(DocumentOption["EDIT_UNTIL"]); }
            set { DocumentOption["EDIT_UNTIL"] = value; }
        }

        /// <summary>工程の開始日付</summary>
        public DateTime? ProjectStart {
            get { return KZConvert.ToNullable<DateTime>(DocumentOption["PRJ_START"]); }
        }

        /// <summary>資源単位 (分)。</summary>
        public int ResourceUnit {
            get { return KZConvert.To<int>(DocumentOption["UNIT_RSRC"]); }
        }

        /// <summary>カレンダー単位 (分)。</summary>
        public int CalendarUnit {
            // This value sets the truncation span, in minutes, used by GetDefaultTimeNow and
            // SetTimeNow.
            get { return KZConvert.To<int>(DocumentOption["UNIT_CAL"]); }
        }

        /// <summary>工期単位 (分)。</summary>
        public int DurationUnit {
            get { return KZConvert.To<int>(DocumentOption["UNIT_DU"]); }
        }

        /// <summary>
        /// 既定の格納オブジェクト ID プレフィクス。
        /// </summary>
        public UPString DefaultStoredObjIdPrefix {
            get { return KZConvert.ToUPString(DocumentOption["DEFAULT_STORED_OBJID_PREFIX"]); }
            set { DocumentOption["DEFAULT_STORED_OBJID_PREFIX"] = value; }
        }

        /// <summary>
        /// 既定の格納ノード ID プレフィクス。
        /// </summary>
        public UPString DefaultStoredNodeIdPrefix {
            get { return KZConvert.ToUPString(DocumentOption["DEFAULT_STORED_NODEID_PREFIX"]); }
            set { DocumentOption["DEFAULT_STORED_NODEID_PREFIX"] = value; }
        }

        /// <summary>工程文書オプションが含まれる DataRow</summary>
        protected DataRow DocumentOption {
            // Only the first row of A_ODOC is ever used; every option accessor ignores any further
            // rows.
            get { return KZDataSet.Tables["A_ODOC"].Rows[0]; }
        }

        /// <summary>
        /// 背景カレンダーの稼働パターン番号を取得する。
        /// </summary>
        public int BackgroundCalendarNumber {
            // The cell is unboxed with a direct (int) cast, so a DBNull cell, or a number boxed as
            // another type, throws InvalidCastException instead of being converted.
            get { return (int) KZDataSet.Tables["A_OCAL"].Rows[0]["CAL_DRAW_WPN"]; }
        }


        /// <summary>
        /// 指定工程表の工区自動ロールアップを設定する。
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="enabled"></param>
        public void EnableGroupBarAutoRollUp(TreeId treeId, bool enabled) {
            // AUTOROLLUP の各ビット (1 << 1 から 1 << 6) は工程表1-6に対応する。
            // 値 0x01 は全工程表でロールアップが有効であることを表す。
            if (treeId < TreeId.Tree1 || treeId > TreeId.Tree6) {
                // Only ids whose numeric value lies between Tree1 and Tree6 inclusive have a
                // rollup bit; any other id is refused.
                throw new ArgumentOutOfRangeException("treeId");
            }

            System.Data.DataTable table = KZDataSet.Tables["X_OPT"];

            // X_OPT may be empty in a new document, so a row is created before the flags are read
            // and written back.
            if (table.Rows.Count == 0) {
                table.Rows.Add();
            }

            int current = KZConvert.To<int>(table.Rows[0]["AUTOROLLUP"]);
            if (enabled) {
                // 0x01 already means every tree is on, so enabling one more changes nothing, and
                // the early return keeps the compact form.
                if (current == 1) {
                    return;
                }
                // Sets only this tree's bit and keeps the bits of the other trees.
                current |= 1 << (int)treeId;
                // 工程表1-6すべてが有効なら全工程表有効とする
                if ((current & 0x7e) == 0x7e) {
                    current = 0x01;
                }
            } else {
                // 0 already means no tree is enabled, so there is nothing to clear.
                if (current == 0) {
                    return;
                }
                // The all-on shorthand must be expanded into the explicit mask before one bit can
                // be cleared. Example: 0x01 becomes 0x7e, and clearing bit 0x04 then stores 0x7a.
                if (current == 1) {
                    current = 0x7e;
                }
                current &= ~(1 << (int)treeId);
            }
            // Clearing the last remaining bit stores 0, which IsEnabledGroupBarAutoRollUp reads as
            // disabled for all trees.
            table.Rows[0]["AUTOROLLUP"] = current;
        }

        /// <summary>
        /// 工程表ごとに、工区が属性をロールアップするかどうか
        /// </summary>
        /// <param name="treeId"></param>
        /// <returns></returns>
        public bool IsEnabledGroupBarAutoRollUp(TreeId treeId) {
            // Reads the same encoding. A missing X_OPT row or a value of 0 means disabled, and
            // 0x01 means enabled. The 0x01 test runs before the range check, so it returns true
            // even for ids outside Tree1 to Tree6. Any other value is decided by the tree's own
            // bit.
            System.Data.DataTable table = KZDataSet.Tables["X_OPT"];
            if (table.Rows.Count == 0) {
                return false;
            }

            int current = KZConvert.To<int>(table.Rows[0]["AUTOROLLUP"]);
            if (current == 0) {
                return false;
            }
            if (current == 0x01) {
                return true;
            }
            if (TreeId.Tree1 <= treeId && treeId <= TreeId.Tree6) {
                return (0 != (current & (1 << (int)treeId)));
            }
            return false;
        }

        public bool IsTotalResourceEnabled {
            get {
                System.Data.DataTable table = KZDataSet.Tables["X_OPT"];
                if (table.Rows.Count == 0) {
                    return false;
                }

                // Only the exact value 1 counts as enabled; any other number reads as disabled.
                return KZConvert.To<int>(table.Rows[0]["TOTAL_RESOURCE_ENABLED"]) == 1;
            }
        }

        public bool IsResourceDurationEnabled {
            get {
                System.Data.DataTable table = KZDataSet.Tables["X_OPT"];
                if (table.Rows.Count == 0) {
                    return false;
                }

                // The explicit null test returns false for a DBNull cell before any conversion,
                // unlike IsTotalResourceEnabled, which passes the cell straight to KZConvert.
                if (table.Rows[0].IsNull("RESOURCE_DURATION_ENABLED")) {
                    return false;
                }

                return KZConvert.To<int>(table.Rows[0]["RESOURCE_DURATION_ENABLED"]) == 1;
            }
        }


        //=================[ネットワーク図操作]=================


        /// <summary>
        /// 工程表ノードを生成する
        /// </summary>
        public virtual KzTreeNode CreateTreeNode() {
            // Virtual so a derived document can supply its own node creation; the base version
            // hands the call to TreeNodeFactory unchanged.
            return this.TreeNodeFactory.CreateTreeNode();
        }

        /// <summary>
        /// 工程バーを生成する。asMilestone が真なら生成時に工程バーの種別がマイルストーンになる。
        /// </summary>
        /// <param name="asMilestone"></param>
        public virtual ActivityBar CreateActivityBar(bool asMilestone = false) {
            // The factory only creates the bar. Default symbols are applied here afterwards,
            // chosen by the kind the new bar reports.
            var bar = ArcFactory.CreateActivityBar(asMilestone);
            SetDefaultSymbols(bar);
            return bar;
        }

        public void SetDefaultSymbols(ActivityBar bar) {
            // Milestone is tested first, so a bar that reports both IsMilestone and IsGroupBar
            // gets milestone symbols.
            if (bar.IsMilestone) {
                MilestoneSymbols.SetSymbolTo(bar);
            } else if (bar.IsGroupBar) {
                GroupBarSymbols.SetSymbolTo(bar);
            } else {
                ActivityBarSymbols.SetSymbolTo(bar);
            }
        }

        /// <summary>
        /// 工程バーに既定の読み取り専用フィールドを加える。
        /// </summary>
        public void SetBbodyReadOnlyFields(ActivityBar bar) {
            // Defaults are OR-ed into the existing mask, so bits already set on the bar stay set:
            // this method can add read-only fields but never removes them. The kinds are tested in
            // the same order as in SetDefaultSymbols.
            if (bar.IsMilestone) {
                bar.READONLY_FIELDS |= (ulong)GetDefaultReadOnlyFields(ActivityType.Milestone);
            } else if (bar.IsGroupBar) {
                // Group bars take per-tree defaults keyed by their home tree; TreeIdToKey throws
                // ArgumentException when that tree is not one of Tree1 to Tree6.
                bar.READONLY_FIELDS |= (ulong)GetDefaultReadOnlyFields(bar.HomeTreeId);
            } else {
                bar.READONLY_FIELDS |= (ulong)GetDefaultReadOnlyFields(ActivityType.TaskBar);
            }
        }


        public void SetTrdefReadOnlyFields(KzTreeNode node) {
            // The tree's defaults are likewise OR-ed in. A tree with no A_TRDEF row contributes
            // FieldTypeWBSINFO.NONE.
            node.READONLY_FIELDS |= (ulong)GetDefaultTrdefReadOnlyFields(node.TreeId);
        }

        /// <summary>
        /// 拘束を生成する
        /// </summary>
        public virtual Constraint CreateConstraint(int hfirst = 0) {
            // Passes hfirst to the factory unchanged.
            return this.ArcFactory.CreateConstraint(hfirst);
        }



        /// <summary>
        /// DataTableCollection returns null for an unknown table name, so a misspelled name
        /// surfaces as a NullReferenceException in GetTableRows.
        /// </summary>
        internal DataTable GetTable(string name) {
            return KZDataSet.Tables[name];
        }

        internal IEnumerable<DataRow> GetTableRows(string name) {
            // Cast gives a lazy sequence over the live Rows collection, so a caller that changes
            // the table while iterating must materialise the rows first.
            return GetTable(name).Rows.Cast<DataRow>();
        }

        #region API (to be moved)

        /// <summary>
        /// A_OFRAME の FRAME1 の TREEID を読み取り TreeId に変換する。無ければ Tree1 を返す。
        /// </summary>
        internal TreeId ReadActiveTreeIdFromDataSet() {
            // Rows are matched on FRAMEID equal to FRAME1. If several rows match, the first in
            // table order wins; if none match, the result falls back to Tree1.
            return
                GetTableRows("A_OFRAME")
                .Where(row => KZConvert.ToUPString(row["FRAMEID"]) == new UPString("FRAME1"))
                .Select(row => TreeIdExtension.FromUPString(row["TREEID"] as UPString))
                .DefaultIfEmpty(TreeId.Tree1)
                .First();
        }

        /// <summary>
        /// A_OFRAME の FRAME1 の PAGEFROM を返す。無ければ ProjectEditFrom を返す。
        /// </summary>
        private DateTime GetVisibleDateFrom() {
            // The argument to DefaultIfEmpty is evaluated before the query runs, so
            // ProjectEditFrom is read even when a FRAME1 row exists. This getter therefore needs
            // an A_ODOC row with a convertible EDIT_FROM.
            return
                GetTableRows("A_OFRAME")
                .Where(row => KZConvert.ToUPString(row["FRAMEID"]) == new UPString("FRAME1"))
                .Select(row => KZConvert.To<DateTime>(row["PAGEFROM"]))
                .DefaultIfEmpty(this.ProjectEditFrom)
                .First();
        }

        /// <summary>
        /// A_DA から工程バーダイアログのフィールド題目を取得する。
        /// </summary>
        public string GetActivityBarDialogFieldTitle(string fieldName, string defaultValue = null) {
            // Only the first row of A_DA is examined, because First stops after one element. A
            // null or non-string cell yields defaultValue, as does an empty table. A fieldName
            // that is not a column throws ArgumentException from the row indexer.
            return
                GetTableRows("A_DA")
                .Select(row => row[fieldName] as string ?? defaultValue)
                .DefaultIfEmpty(defaultValue)
                .First();
        }

        /// <summary>
        /// Same lookup as GetActivityBarDialogFieldTitle, but it reads the first row of A_DC.
        /// </summary>
        public string GetConstraintDialogFieldTitle(string fieldName, string defaultValue = null) {
            return
                GetTableRows("A_DC")
                .Select(row => row[fieldName] as string ?? defaultValue)
                .DefaultIfEmpty(defaultValue)
                .First();
        }

        /// <summary>
        /// 本日線 / 現在日 TIMENOW
        /// </summary>
        public DateTime? TimeNow {
            get {
                // A missing A_ANA row reads as no value rather than an error.
                DataTable table = KZDataSet.Tables["A_ANA"];
                if (table.Rows.Count == 0) {
                    return null;
                }

                return KZConvert.ToNullable<DateTime>(table.Rows[0]["TIMENOW"]);
            }
            set {
                DataTable table = KZDataSet.Tables["A_ANA"];
                // The setter adds the row on demand, so assigning TimeNow on a fresh document
                // works even though reading it first returned null.
                if (table.Rows.Count == 0) {
                    table.Rows.Add();
                }

                // Null is written as DBNull.Value, the DataTable representation of an empty cell,
                // which the getter reads back as no value.
                table.Rows[0]["TIMENOW"] = value.HasValue ? (object)value.Value : DBNull.Value;
            }
        }

        /// <summary>
        /// 現在日時を取得する。
        /// </summary>
        /// <returns>現在日時、登録されていない場合は GetDefaultTimeNow() を返す。</returns>
        public DateTime GetTimeNow() {
            // A stored date is returned as it is; only the fallback is truncated here.
            return TimeNow ?? GetDefaultTimeNow();
        }

        /// <summary>
        /// 現在日時をカレンダー単位で切り捨てて返す。
        /// </summary>
        public DateTime GetDefaultTimeNow() {
            // Reads the system clock on every call, so repeated calls can return different values.
            // The truncation span is CalendarUnit minutes.
            return DateTime.Now.Truncate(TimeSpan.FromMinutes(CalendarUnit));
        }

        public void SetTimeNow(DateTime setDate) {
            // Unlike assigning TimeNow directly, this path truncates to the calendar unit before
            // storing.
            this.TimeNow =
                setDate.Truncate(TimeSpan.FromMinutes(this.CalendarUnit));
        }

        ///<summary>
        ///	A_OBBODY から既定の記号を読み込む
        ///</summary>
        internal void LoadDefaultSymbols() {
            // Requires a first row in A_OBBODY. Each set is built from suffixes 1, 2 and 3 of its
            // column prefix. For example, the group bar set's second symbol comes from
            // DEFAULT_G_LSYM_2, DEFAULT_G_LCOL_2, DEFAULT_G_CSYM_2 and the matching CCOL, RSYM and
            // RCOL columns.
            DataRow row = KZDataSet.Tables["A_OBBODY"].Rows[0];
            MilestoneSymbols = new SymbolSet(
                MakeBarSymbol(row, "DEFAULT_MS", "1"),
                MakeBarSymbol(row, "DEFAULT_MS", "2"),
                MakeBarSymbol(row, "DEFAULT_MS", "3")
            );
            GroupBarSymbols = new SymbolSet(
                MakeBarSymbol(row, "DEFAULT_G", "1"),
                MakeBarSymbol(row, "DEFAULT_G", "2"),
                MakeBarSymbol(row, "DEFAULT_G", "3")
            );
            ActivityBarSymbols = new SymbolSet(
                MakeBarSymbol(row, "DEFAULT_A", "1"),
                MakeBarSymbol(row, "DEFAULT_A", "2"),
                MakeBarSymbol(row, "DEFAULT_A", "3")
            );
        }

        /// <summary>
        /// Each column name is the prefix, one of six field tags and the suffix. For example,
        /// "DEFAULT_MS" with "3" reads DEFAULT_MS_LSYM_3 through DEFAULT_MS_RCOL_3. A missing
        /// column throws ArgumentException from the row indexer.
        /// </summary>
        static BarSymbol MakeBarSymbol(DataRow row, string prefix, string suffix) {
            return new BarSymbol(
                KZConvert.To<int>(row[prefix + "_LSYM_" + suffix]),
                KZConvert.To<int>(row[prefix + "_LCOL_" + suffix]),
                KZConvert.To<int>(row[prefix + "_CSYM_" + suffix]),
                KZConvert.To<int>(row[prefix + "_CCOL_" + suffix]),
                KZConvert.To<int>(row[prefix + "_RSYM_" + suffix]),
                KZConvert.To<int>(row[prefix + "_RCOL_" + suffix])
            );
        }

        /// <summary>
        /// 工程バーの種別とバーに対応する既定の記号を取得する。
        /// </summary>
        public BarSymbol GetDefaultBarSymbol(ActivityType activityType, BarType bar) {
            string key;
            // Maps the kind to the same column prefixes that LoadDefaultSymbols uses; any other
            // kind is refused.
            switch (activityType) {
            case ActivityType.TaskBar:
                key = "DEFAULT_A";
                break;
            case ActivityType.GroupBar:
                key = "DEFAULT_G";
                break;
            case ActivityType.Milestone:
                key = "DEFAULT_MS";
                break;
            default:
                throw new ArgumentOutOfRangeException("activityType");
            }

            if (bar != BarType.LatestBar && bar != BarType.PlannedBar) {
                throw new ArgumentOutOfRangeException("bar", @"LatestBar (第1バー) または PlannedBar (第2バー) のみ対応します。");
            }

            // The numeric value of the bar enum becomes the column suffix, so LatestBar and
            // PlannedBar must keep values that match the numbered columns in A_OBBODY. The symbol
            // is read fresh from the row on every call, not from the cached symbol sets.
            return MakeBarSymbol(KZDataSet.Tables["A_OBBODY"].Rows[0], key, ((int)bar).ToString());
        }

        public List<BarLayout> GetBarLayout() {
            // Reads the layout of whichever tree is active at the time of the call.
            return GetBarLayout(this.ActiveTreeId);
        }

        public List<BarLayout> GetBarLayout(TreeId treeId) {
            // The table name is A_OBLY plus the tree suffix; for example, Tree3 gives A_OBLY3 and
            // Milestone gives A_OBLYMS. Rows are sorted by RN, so the order SetBarLayout wrote
            // comes back unchanged.
            var ret = from row in GetTableRows("A_OBLY" + TableNameSuffix(treeId)).OrderBy(row => row["RN"])
                select new BarLayout{
                    PercentHeight = KZConvert.To<int>(row["PERCENT_HEIGHT"]),
                    DateFormat = Convert.ToString(row["szDATE_FORMAT"]),
                    BarType = (BarType)KZConvert.To<int>(row["nBarType"]),
                    TextType = new TextType[]{
                        (TextType)KZConvert.To<int>(row["nTextType1"]),
                        (TextType)KZConvert.To<int>(row["nTextType2"]),
                        (TextType)KZConvert.To<int>(row["nTextType3"]),
                        (TextType)KZConvert.To<int>(row["nTextType4"]),
                        (TextType)KZConvert.To<int>(row["nTextType5"]),
                        (TextType)KZConvert.To<int>(row["nTextType6"]),
                        (TextType)KZConvert.To<int>(row["nTextType7"]),
                        (TextType)KZConvert.To<int>(row["nTextType8"]),
                        (TextType)KZConvert.To<int>(row["nTextType9"]),
                    },
                    DelimiterType = KZConvert.To<int>(row["nDelimiterType"]),
                    LogFont = GetLogFont(row, "logfont_"),
                };

            // ToList materialises the rows, so the returned list stays valid after the table is
            // cleared, for instance when it is passed straight back to SetBarLayout.
            return ret.ToList();
        }

        /// <summary>
        /// Each column name is the prefix followed by the field name; for example, "logfont_" with
        /// lfHeight reads logfont_lfHeight.
        /// </summary>
        LogFont GetLogFont(DataRow row, string prefix) {
            return new LogFont {
                Height = KZConvert.To<int>(row[prefix + "lfHeight"]),
                Width = KZConvert.To<int>(row[prefix + "lfWidth"]),
                Escapement = KZConvert.To<int>(row[prefix + "lfEscapement"]),
                Orientation = KZConvert.To<int>(row[prefix + "lfOrientation"]),
                Weight = KZConvert.To<int>(row[prefix + "lfWeight"]),
                Italic = KZConvert.To<uint>(row[prefix + "lfItalic"]),
                Underline = KZConvert.To<uint>(row[prefix + "lfUnderline"]),
                StrikeOut = KZConvert.To<uint>(row[prefix + "lfStrikeOut"]),
                CharSet = KZConvert.To<uint>(row[prefix + "lfCharSet"]),
                OutPrecision = KZConvert.To<uint>(row[prefix + "lfOutPrecision"]),
                ClipPrecision = KZConvert.To<uint>(row[prefix + "lfClipPrecision"]),
                Quality = KZConvert.To<uint>(row[prefix + "lfQuality"]),
                PitchAndFamily = KZConvert.To<uint>(row[prefix + "lfPitchAndFamily"]),
                FaceName = Convert.ToString(row[prefix + "lfFaceName"]),
            };
        }

        public void SetBarLayout(TreeId treeId, IEnumerable<BarLayout> list) {
            DataTable table = GetTable("A_OBLY" + TableNameSuffix(treeId));
            // All rows are removed before list is enumerated, so list must not be a lazy query
            // over this same table. The list returned by GetBarLayout is already materialised and
            // can be passed back safely.
            table.Rows.Clear();
            int index = 0;
            foreach (var item in list) {
                var row = table.NewRow();
                // Pre-increment makes RN start at 1 and rise by one per item, in enumeration
                // order.
                SetBarLayout(row, item, ++index);
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// TextType must hold at least nine entries; otherwise indexing throws
        /// IndexOutOfRangeException before the row is added.
        /// </summary>
        void SetBarLayout(DataRow row, BarLayout barLayout, int rn) {
            row["RN"] = rn;
            row["PERCENT_HEIGHT"] = barLayout.PercentHeight;
            row["szDATE_FORMAT"] = barLayout.DateFormat;
            row["nBarType"] = (int)barLayout.BarType;
            row["nTextType1"] = (int)barLayout.TextType[0];
            row["nTextType2"] = (int)barLayout.TextType[1];
            row["nTextType3"] = (int)barLayout.TextType[2];
            row["nTextType4"] = (int)barLayout.TextType[3];
            row["nTextType5"] = (int)barLayout.TextType[4];
            row["nTextType6"] = (int)barLayout.TextType[5];
            row["nTextType7"] = (int)barLayout.TextType[6];
            row["nTextType8"] = (int)barLayout.TextType[7];
            row["nTextType9"] = (int)barLayout.TextType[8];
            row["nDelimiterType"] = barLayout.DelimiterType;
            SetLogFont(row, "logfont_", barLayout.LogFont);
        }

        /// <summary>
        /// Mirrors GetLogFont: each field goes to the column whose name is the prefix followed by
        /// that field name.
        /// </summary>
        void SetLogFont(DataRow row, string prefix, LogFont logFont) {
            row[prefix + "lfHeight"] = logFont.Height;
            row[prefix + "lfWidth"] = logFont.Width;
            row[prefix + "lfEscapement"] = logFont.Escapement;
            row[prefix + "lfOrientation"] = logFont.Orientation;
            row[prefix + "lfWeight"] = logFont.Weight;
            row[prefix + "lfItalic"] = logFont.Italic;
            row[prefix + "lfUnderline"] = logFont.Underline;
            row[prefix + "lfStrikeOut"] = logFont.StrikeOut;
            row[prefix + "lfCharSet"] = logFont.CharSet;
            row[prefix + "lfOutPrecision"] = logFont.OutPrecision;
            row[prefix + "lfClipPrecision"] = logFont.ClipPrecision;
            row[prefix + "lfQuality"] = logFont.Quality;
            row[prefix + "lfPitchAndFamily"] = logFont.PitchAndFamily;
            row[prefix + "lfFaceName"] = logFont.FaceName;
        }

        /// <summary>
        /// Maps a tree id to the suffix of its per-tree table names, as used by the A_OBLY tables.
        /// Unknown, or any value not listed, throws.
        /// </summary>
        string TableNameSuffix(TreeId treeId) {
            switch (treeId) {
            case TreeId.Resource: return "R";
            case TreeId.Tree1: return "1";
            case TreeId.Tree2: return "2";
            case TreeId.Tree3: return "3";
            case TreeId.Tree4: return "4";
            case TreeId.Tree5: return "5";
            case TreeId.Tree6: return "6";
            case TreeId.Milestone: return "MS";
            default:
                throw new ArgumentOutOfRangeException("Unknown TreeId " + treeId);
            }
        }

        /// <summary>
        /// Reads A_OHIDE in RN order, with NAME as the key and DES as the value.
        /// </summary>
        public List<Ohide> GetOhides() {
            return
                (from row in GetTableRows("A_OHIDE").OrderBy(row => row["RN"])
                select new Ohide {
                    Key = Convert.ToString(row["NAME"]),
                    Value = Convert.ToString(row["DES"]),
                })
                .ToList();

        }

        public List<ZalriTra.KzTools.Document.Ourl> GetOurls() {
            return
                (from row in GetTableRows("A_OURL").OrderBy(row=> row["RN"])
                select new ZalriTra.KzTools.Document.Ourl {
                    // Convert.ToUInt32 on S_STATUS throws InvalidCastException for a DBNull cell,
                    // so every stored row needs a status.
                    UrlType = KZConvert.ToUPString(row["URL_TYPE"]),
                    DisplayName = Convert.ToString(row["DISPLAY_NAME"]),
                    Url = Convert.ToString(row["URL"]),
                    Status = Convert.ToUInt32(row["S_STATUS"])
            }).ToList(); 

        }

        public void SetOurls(IEnumerable<ZalriTra.KzTools.Document.Ourl> list) {
            DataTable table = KZDataSet.Tables["A_OURL"];
            table.Rows.Clear();
            // RN is rebuilt from 1 in enumeration order, replacing the old numbering. As in
            // SetBarLayout, the table is cleared first, so list must not lazily read A_OURL.
            int counter = 1;
            foreach (var item in list) {
                var row = table.NewRow();
                row["RN"] = counter++;
                row["URL_TYPE"] = item.UrlType;
                row["DISPLAY_NAME"] = item.DisplayName;
                row["URL"] = item.Url;
                row["S_STATUS"] = item.Status;
                table.Rows.Add(row);
            }
        }

        public List<Resource> GetResources() {
            return
                (from row in GetTableRows("A_RDEF")
                select new Resource {
                    Code = KZConvert.ToUPString(row["CODE"]),
                    Name = Convert.ToString(row["DES"]),
                    AggForce = KZConvert.To<int>(row["AGG_FORCE"]),
                    Note1 = Convert.ToString(row["NOTE1"]),
                    ServerData = Convert.ToString(row["PRIVATE"]),
                })
                .ToList();
        }

        internal Dictionary<int, Calendar> LoadCalendars() {
            // ToDictionary throws ArgumentException if two A_WPNDEF rows share a WNUM.
            Dictionary<int, Calendar> dict =
                (
                from row in GetTableRows("A_WPNDEF")
                select new Calendar {
                    Id = Convert.ToInt32(row["WNUM"]),
                    Name = Convert.ToString(row["WDES"]),
                }
                )
                .ToDictionary(c => c.Id, c => c)
                ;

            // Ensures calendar 0 exists even when A_WPNDEF omits it; 0 is also the constructor's
            // DefaultWorkPattern.
            if (!dict.ContainsKey(0)) {
                dict[0] = new Calendar {
                    Id = 0,
                    Name = "Default",
                };
            }

            foreach (DataRow row in KZDataSet.Tables["A_WPN"].Rows) {
                int id = Convert.ToInt32(row["WNUM"]);
                var data = new CalendarData {
                    DateFrom = Convert.ToDateTime(row["dateFrom"]),
                    DateUntil = Convert.ToDateTime(row["dateUntil"]),
                    TimeFrom = Convert.ToString(row["timeFrom"]),
                    TimeUntil = Convert.ToString(row["timeUntil"]),
                    DayOfWeek = CalendarData.ToDayOfWeek(Convert.ToString(row["szDayOfWeek"])),
                    Type = CalendarData.ToType(Convert.ToString(row["szType"])),
                };

                // Every A_WPN row must reference a WNUM defined in A_WPNDEF, or 0. Any other
                // number throws KeyNotFoundException and aborts the whole load, so calendars_
                // stays unset.
                dict[id].AddData(data);
            }

            // Work patterns are built only after all data rows are attached, so each calendar sees
            // its full set of entries. Calendars with no A_WPN rows are still built.
            foreach (var c in dict.Values) {
                c.BuildWorkPattern();
            }

            return dict;
        }

        /// <summary>
        /// A_OBBODY の先頭行を返します。
        /// </summary>
        internal DataRow BBodyOption {
            // Throws IndexOutOfRangeException when A_OBBODY is empty. The bar read-only defaults
            // are read and written through this first row.
            get { return this.KZDataSet.Tables["A_OBBODY"].Rows[0]; }
        }

        /// <summary>
        /// 与えられたキーと値を A_OBBODY に設定します。
        /// </summary>
        public void SetBbodyOption(string key, object val) {
            // The value goes straight into the cell, and DataRow converts or rejects it according
            // to the column's type.
            BBodyOption[key] = val;
        }

        public FieldTypeA GetDefaultReadOnlyFields(ActivityType type) {
            string key = ActivityTypeToKey(type);
            return GetDefaultReadOnlyFieldsInternal(key);
        }

        public FieldTypeA GetDefaultReadOnlyFields(TreeId treeId) {
            string key = TreeIdToKey(treeId);
            return GetDefaultReadOnlyFieldsInternal(key);
        }

        FieldTypeA GetDefaultReadOnlyFieldsInternal(string key) {
            var val = BBodyOption[key];
            // A null or DBNull cell yields NONE; any other value is cast directly to FieldTypeA.
            if (val != null && val != DBNull.Value) {
                return (FieldTypeA)val;
            }
            return FieldTypeA.NONE;
        }

        /// <summary>
        /// 工程バー種別ごとの既定の読み取り専用フィールドを設定します。
        /// </summary>
        public void SetDefaultReadOnlyFields(ActivityType type, FieldTypeA fields) {
            string key = ActivityTypeToKey(type);
            this.SetBbodyOption(key, fields);
        }

        /// <summary>
        /// 工程表ごとの工区の既定の読み取り専用フィールドを設定します。
        /// </summary>
        public void SetDefaultReadOnlyFields(TreeId treeId, FieldTypeA fields) {
            string key = TreeIdToKey(treeId);
            this.SetBbodyOption(key, fields);
        }

        /// <summary>
        /// Group bars have no single key because their defaults are stored per tree; use the TreeId
        /// overloads for them.
        /// </summary>
        internal string ActivityTypeToKey(ActivityType type) {
            switch (type) {
            case ActivityType.TaskBar:
                return "DEFAULT_READONLY_FIELDS_A";
            case ActivityType.Milestone:
                return "DEFAULT_READONLY_FIELDS_MS";
            case ActivityType.GroupBar:
                throw new ArgumentException("key must be TaskBar or Milestone only");
            default:
                throw new ArgumentException("unknown activity type");
            }
        }

        /// <summary>
        /// Only Tree1 to Tree6 have group bar keys; any other id, such as Resource or Milestone,
        /// throws ArgumentException.
        /// </summary>
        internal string TreeIdToKey(TreeId treeId) {
            switch (treeId) {
            case TreeId.Tree1:
                return "DEFAULT_READONLY_FIELDS_G_TREE1";
            case TreeId.Tree2:
                return "DEFAULT_READONLY_FIELDS_G_TREE2";
            case TreeId.Tree3:
                return "DEFAULT_READONLY_FIELDS_G_TREE3";
            case TreeId.Tree4:
                return "DEFAULT_READONLY_FIELDS_G_TREE4";
            case TreeId.Tree5:
                return "DEFAULT_READONLY_FIELDS_G_TREE5";
            case TreeId.Tree6:
                return "DEFAULT_READONLY_FIELDS_G_TREE6";
            default:
                throw new ArgumentException("unknown tree id");
            }
        }

        DataRow GetTrdefRow(TreeId treeId) {
            // Returns the first A_TRDEF row whose S_TREEID matches the id's UPString form, or null
            // when none matches.
            return GetTableRows("A_TRDEF").FirstOrDefault(
                x => KZConvert.ToUPString(x["S_TREEID"]) == treeId.ToUPString()
            );
        }

        public virtual string GetViewName(TreeId treeId) {
            DataRow row = GetTrdefRow(treeId);
            if (row != null) {
                return Convert.ToString(row["S_DES"]);
            }
            return null;
        }

        public IDictionary<TreeId, string> GetViewNameMap() {
            // Covers all eight ids in TreeIds; an id with no A_TRDEF row maps to null.
            return TreeIds.ToDictionary(treeId => treeId, treeId => GetViewName(treeId));
        }

        public FieldTypeWBSINFO GetDefaultTrdefReadOnlyFields(TreeId treeId) {
            // The null-conditional access turns a missing A_TRDEF row into null, which falls
            // through to NONE just as a DBNull cell does.
            var val = GetTrdefRow(treeId)?["DEFAULT_READONLY_FIELDS_NODE"];
            if (val != null && val != DBNull.Value) {
                return (FieldTypeWBSINFO)val;
            }
            return FieldTypeWBSINFO.NONE;
        }

        public void SetDefaultTrdefReadOnlyFields(TreeId treeId, FieldTypeWBSINFO fields) {
            var row = GetTrdefRow(treeId);
            if (row == null) {
                // Creates the tree's A_TRDEF row on first use, so defaults can be set before the
                // tree has a definition. Later GetTrdefRow calls find the row by S_TREEID.
                row = GetTable("A_TRDEF").Rows.Add();
                row["S_TREEID"] = treeId.ToUPString();
                row["DEFAULT_READONLY_FIELDS_NODE"] = 0;
            }
            row["DEFAULT_READONLY_FIELDS_NODE"] = fields;
        }

        #endregion

    }
}
