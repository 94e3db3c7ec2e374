/*
 * Wraps a KZDocument with editing commands that keep its two forms in step: the KZDataSet tables
 * that are loaded and saved, and the in-memory network of activity bars, resource bars,
 * constraints and tree nodes built from them. Loading clears both forms, fills the DataSet, then
 * rebuilds the network with DataSetToNetwork. Saving first syncs group names, then writes the
 * network back with NetworkToDataSet before storing it. Bar edits follow a detach, change,
 * reattach pattern through _DetachFromTrees and _AttachToTrees, so each node's AbstractBars list
 * matches the nodes the bars themselves point to. Static FirstNode, NextNode, LastNode and
 * PrevNode walk a subtree in pre-order using a NODEPOSITION cursor that the caller keeps between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Privozo.DataType;
using Privozo.IO;
using Privozo.Network;
using Privozo.NetworkCommand.Helper;
using ZalriTra.KzTools.Document;
using ZalriTra.KzTools.Util;

#nullable enable
// ReSharper disable All
namespace Privozo.NetworkCommand;

/// <summary>
/// Holds one document plus defaults read from preferences at construction. Most instance methods
/// change m_doc in place, and many of them throw KZCommandException when a tree rule is broken.
/// </summary>
public class KZCommand
{
    /// <summary>
    /// Describes where copied bars should land: the target tree, the parent node and the index
    /// under it. The integer paste mode's values are spelled out in the field name.
    /// </summary>
    public struct COPY_DSTINFO
    {
        public Network.TREEID idTreeID;
        public int iPasteMode_0Merge_1Insert_2Unsorted_3Flat;
        public Network.KzTreeNode nodeParent;
        public int iIndex;

        public bool bIncludeRoot;
    }

    /// <summary>
    /// One source subtree for a hierarchy copy. DOCSCopyView fills it with iDepth -1 and both flags
    /// false, copying whole subtrees without their bars.
    /// </summary>
    public struct COPY_SRCINFO
    {
        public Network.KzTreeNode nodeSource;
        public int iDepth;

        public bool bCopyOnlyNodesOfBars;

        public bool bCopyActivityBars;
    }

    /// <summary>
    /// Cursor state for the traversal helpers. FirstNode and LastNode fill every field. iDepth
    /// counts levels below nodeVirtualRoot, a negative iMaxDepth means no depth limit, and
    /// bReturnRoot lets a walk also yield the virtual root. A null nodeCurrent marks the end of the
    /// walk.
    /// </summary>
    public struct NODEPOSITION
    {
        internal Network.KzTreeNode? nodeVirtualRoot;
        internal Network.KzTreeNode? nodeCurrent;
        internal int iDepth;
        internal int iMaxDepth;
        internal bool bReturnRoot;
    }

    /// <summary>
    /// Chooses which leaf row under a resource's group node receives a resource bar in
    /// UpdateResourceBar. The Fit options look for a row whose bars don't overlap the bar's time
    /// range and create a new row when none is free.
    /// </summary>
    public enum PlacementOption
    {
        NewRow = 0,
        FirstRow = 1,
        LastRow = 2,
        FirstFit = 3,
        LastFit = 4,
    }

    /// <summary>
    /// Default prefixes that InitializeDocument passes to DataSetCreator.CreateAsMinimum.
    /// </summary>
    public const string defaultNodeIdPrefix = "NODEID_";
    public const string defaultObjIdPrefix = "OBJID_";

    private Network.KZDocument m_doc;
    public Network.KZDocument Document => m_doc;

    /// <summary>
    /// CreateConstraint picks one of these three defaults through DefaultHFirstFor, depending on
    /// whether each end of the new constraint is a milestone.
    /// </summary>
    public int DefaultConstraintHFirst { get; set; }

    public int DefaultConstraintHFirstBarToMilestone { get; set; }

    public int DefaultConstraintHFirstMilestoneToBar { get; set; }

    /// <summary>
    /// Loaded from preferences in the constructor and applied by InsertNode to each group node it
    /// creates.
    /// </summary>
    internal readonly GroupOption GroupOption = new();

    /// <summary>
    /// When true, new bars and new group nodes get the document's read-only field settings as they
    /// are created.
    /// </summary>
    private bool setreadonlyfields = false;

    public KZCommand(Network.KZDocument document, bool setReadOnlyFields = false)
    {
        m_doc = document;
        // These preferences are read once; later preference changes don't reach an instance that
        // already exists.
        DefaultConstraintHFirst = UranUtil.GetPreference("DEFAULT_CNST_HFIRST", 0);
        DefaultConstraintHFirstBarToMilestone =
            UranUtil.GetPreference("DEFAULT_CNST_HFIRST_BAR_TO_MILESTONE", 0);
        DefaultConstraintHFirstMilestoneToBar =
            UranUtil.GetPreference("DEFAULT_CNST_HFIRST_MILESTONE_TO_BAR", 0);
        GroupOption.LoadPreferences();
        setreadonlyfields = setReadOnlyFields;
    }

    /// <summary>
    /// Picks the work pattern used for new bars and constraints. Loading and cloning store the
    /// result in the document's DefaultWorkPattern.
    /// </summary>
    internal int GetDefaultWorkPattern()
    {
        var nDefaultWorkPattern = UranUtil.GetPreference("DEFAULT_WORK_PATTERN", 0);
        // A preference value of 1 forces work pattern 0. Any other value falls back to the
        // document's background calendar number.
        if (nDefaultWorkPattern == 1)
            return 0;
        return m_doc.BackgroundCalendarNumber;
    }

    // Function    : DataRow NewCopyOfDataRow( DataTable table, DataRow rowSrc )
    // Description : a newline is created in table and copy data from rowSrc
    public static DataRow NewCopyOfDataRow(DataTable table, DataRow rowSrc)
    {
        // The new row is created but not added to the table. Columns are copied by position, so
        // rowSrc must have at least as many columns as the table, in the same order.
        // ChangeResourceOrderOfResourceMasterCore uses it within one table, so the order matches.
        DataRow rowNew = table.NewRow();
        for (var i = 0; i < table.Columns.Count; i++)
            rowNew[i] = rowSrc[i];
        return rowNew;
    }

    public static Network.KzTreeNode GetRoot(Network.KzTreeNode node)
    {
        while (node.Parent != null)
            node = node.Parent;
        return node;
    }

    public Network.TREEID GetTreeID(Network.KzTreeNode node)
    {
        return GetTreeID(m_doc, node);
    }

    /// <summary>
    /// Finds the root, then compares it with the document's roots from ID_MIN to ID_MS. A node that
    /// is detached or belongs to another document's trees throws, so RemoveNode, MoveNode and index
    /// correction reject such nodes.
    /// </summary>
    public static Network.TREEID GetTreeID(Network.KZDocument doc, Network.KzTreeNode node)
    {
        node = GetRoot(node);

        for (var i = (int)Network.TREEID.ID_MIN; i <= (int)Network.TREEID.ID_MS; i++)
            if (doc.RootNodes[i] == node)
                return (Network.TREEID)i;
        throw new KZCommandException("GetTreeID : The specfied node does not belong to any tree. " + node);
    }

    /// <summary>
    /// The unsorted group is the root's last child, but only when that child carries the group-node
    /// flag. With bInvolveDescendants, the node or any ancestor of it may be that child. Example:
    /// root children A and U, where U is a group with leaf L. L gives true with descendants
    /// involved and false without.
    /// </summary>
    public static bool IsUnsortedGroupNode(Network.KzTreeNode node, bool bInvolveDescendants)
    {
        if (node == null)
            return false;

        if (bInvolveDescendants)
        {
            var nodeUnsortedGroup = GetRoot(node).LastNode;
            if (nodeUnsortedGroup == null)
                return false;

            // In the resource tree or the milestone tree, a last child without the group flag
            // makes every node count as sorted.
            if ((nodeUnsortedGroup.S_STATUS & Network.NODESTATUS.WBSINFO_GROUPNODE) == 0)
                return false;

            while (node != null)
            {
                if (nodeUnsortedGroup == node)
                    return true;

                node = node.Parent;
            }
            return false;
        }

        // Without descendants, only the exact last child of the root qualifies, and it still needs
        // the group flag.
        if (GetRoot(node).LastNode == node && (node.S_STATUS & Network.NODESTATUS.WBSINFO_GROUPNODE) != 0)
            return true;

        return false;
    }

    /// <summary>
    /// Same test as IsUnsortedGroupNode, but the group flag isn't checked, so any root's last child
    /// matches by position alone. CorrectGroupNameAndDescription uses it to blank those nodes.
    /// </summary>
    public static bool IsUnsortedGroupNodePosition(Network.KzTreeNode node, bool bInvolveDescendants)
    {
        if (node == null)
            return false;

        if (bInvolveDescendants)
        {
            var nodeUnsortedGroup = GetRoot(node).LastNode;
            if (nodeUnsortedGroup == null)
                return false;

            while (node != null)
            {
                if (nodeUnsortedGroup == node)
                    return true;

                node = node.Parent;
            }

            return false;
        }

        // A root node passed here compares with its own last child, so the root itself never
        // matches.
        if (GetRoot(node).LastNode == node)
            return true;

        return false;
    }

    public static bool IsGroupNode(Network.KzTreeNode node)
    {
        return node.IsGroupNode;
    }

    /// <summary>
    /// Syncs each group node with its group bar in the single trees, in the direction the flag
    /// selects, then blanks the code and description of the node in the unsorted position. Both
    /// save methods run it before NetworkToDataSet, so the stored names agree.
    /// </summary>
    public void CorrectGroupNameAndDescription(bool bGroupNodeNamePriority)
    {
        //
        //	Copy the string of the group-node to the group-bar attatched to it.
        //

        NODEPOSITION pos = default;
        Network.KzTreeNode node;
        for (var iRootid = (int)Network.TREEID.ID_SINGLE_MIN; iRootid <= (int)Network.TREEID.ID_SINGLE_MAX; iRootid++)
        {
            // A depth of -1 walks the whole tree. FirstNode resets pos, so the same cursor can be
            // reused for each root and for the resource walk below.
            node = FirstNode(m_doc.RootNodes[iRootid], -1, ref pos);
            while (node != null)
            {
                if (IsGroupNode(node))
                    if (node.AbstractBars.Count > 0)
                    {
                        var barGroup = node.GroupBar;
                        if (bGroupNodeNamePriority)
                        {
                            barGroup.S_CODE = node.S_CODE;
                            barGroup.S_DES = node.S_DES;
                        }
                        else
                        {
                            node.S_CODE = barGroup.S_CODE;
                            node.S_DES = barGroup.S_DES;
                        }

                    }

                // This runs after the copy, so the unsorted node ends with an empty code and
                // description whichever direction was chosen. The copy above needs a group bar, so
                // a bar attached to the unsorted node itself is left unchanged.
                if (IsUnsortedGroupNodePosition(node, false))
                {
                    node.S_CODE = UPString.Empty;
                    node.S_DES = "";
                }

                node = NextNode(ref pos);
            }
        }

        // clear the unsorted group node of the resource tree
        node = FirstNode(m_doc.RootNodes[(int)Network.TreeId.Resource], -1, ref pos);
        // The resource tree only gets the blanking step; no group-bar copy is done there.
        while (node != null)
        {
            if (IsUnsortedGroupNodePosition(node, false))
            {
                node.S_CODE = UPString.Empty;
                node.S_DES = "";
            }

            node = NextNode(ref pos);
        }
    }

    /// <summary>
    /// Inclusive test: a node counts as its own ancestor. MoveNode relies on this, so a node can't
    /// be moved under itself or under any of its descendants. Either argument null gives false.
    /// </summary>
    public static bool IsNodeAncestorOf(Network.KzTreeNode nodeTarget, Network.KzTreeNode nodeDescendant)
    {
        if (nodeTarget == null || nodeDescendant == null)
            return false;

        while (nodeDescendant != null)
        {
            if (nodeDescendant == nodeTarget)
                return true;
            nodeDescendant = nodeDescendant.Parent;
        }

        return false;
    }

    /// <summary>
    /// Starting from the parent when bExcludeTargetItself is set turns this into a strict test, so
    /// a node alone is not its own ancestor.
    /// </summary>
    public static bool IsNodeAncestorOf(Network.KzTreeNode nodeTarget, Network.KzTreeNode nodeDescendant,
        bool bExcludeTargetItself)
    {
        if (nodeTarget == null || nodeDescendant == null)
            return false;

        if (bExcludeTargetItself)
            nodeDescendant = nodeDescendant.Parent;

        while (nodeDescendant != null)
        {
            if (nodeDescendant == nodeTarget)
                return true;
            nodeDescendant = nodeDescendant.Parent;
        }

        return false;
    }

    // Function    : void SetTextOfTreeNodeFromS_DESOfNodeTag()
    // Description : set the text of TreeNode based on S_DES of the nodes
    public void SetTextOfTreeNodeFromS_DESOfNodeTag()
    {
        var projectName = m_doc.ProjectTitle;
        // An empty or missing project title falls back to the default root name from resources.
        var projectDisplayName = string.IsNullOrEmpty(projectName) ? ZalriTra.KzTools.Properties.Resources.DEFAULT_ROOT_NODE_NAME : projectName;

        foreach (var root in m_doc.RootNodes)
        {
            // Every root gets the project name as both S_DES and Text, so the stored root
            // descriptions are overwritten too.
            root.S_DES = root.Text = projectDisplayName;

            NODEPOSITION pos = default;
            for (var node = FirstNode(root, -1, ref pos); node != null; node = NextNode(ref pos))
                if (IsUnsortedGroupNode(node, false))
                {
                    // Unsorted group nodes get fixed resource names, with a separate name for the
                    // resource tree. Other group nodes show their S_DES, and leaf nodes get empty
                    // text.
                    if (root.TreeId == Network.TreeId.Resource)
                        node.S_DES = node.Text = ZalriTra.KzTools.Properties.Resources.UNSORTED_RESOURCE_NODE_NAME;
                    else
                        node.S_DES = node.Text = ZalriTra.KzTools.Properties.Resources.UNSORTED_NODE_NAME;
                }
                else if (IsGroupNode(node))
                {
                    node.Text = node.S_DES;
                }
                else
                {
                    node.Text = string.Empty;
                }
        }

    }

    /// <summary>
    /// Kept in the first row of A_ODOC, so that row must exist for both the getter and the setter.
    /// The getter returns the stored value without checking it.
    /// </summary>
    public int CalendarUnit
    {
        get
        {
            int iUnit_CAL;
            KZConvert.To(out iUnit_CAL, m_doc.KZDataSet.Tables["A_ODOC"].Rows[0]["UNIT_CAL"]);
            return iUnit_CAL;
        }
        set
        {
            int newValue;
            // Snaps upward to the next allowed step. Examples: 20 becomes 30, 100 becomes 720,
            // zero or a negative value becomes 5, and anything above 720 becomes 1440.
            if (value <= 5)
                newValue = 5;
            else if (value <= 10)
                newValue = 10;
            else if (value <= 15)
                newValue = 15;
            else if (value <= 30)
                newValue = 30;
            else if (value <= 60)
                newValue = 60;
            else if (value <= 720)
                newValue = 720;
            else
                newValue = 1440;
            KZConvert.ToDB(m_doc.KZDataSet.Tables["A_ODOC"].Rows[0], "UNIT_CAL", newValue);
        }
    }

    /// <summary>
    /// Reading can write: a stored value outside 1, 60 and 1440 is snapped and saved back to A_ODOC
    /// before it is returned.
    /// </summary>
    public int DurationDisplayUnit
    {
        get
        {
            int iUnit_DU;
            KZConvert.To(out iUnit_DU, m_doc.KZDataSet.Tables["A_ODOC"].Rows[0]["UNIT_DU"]);

            switch (iUnit_DU)
            {
                case 1:
                case 60:
                case 1440:
                    break;
                default:
                    // Snapping goes upward. Examples: 0 becomes 1, 30 becomes 60, and 100 becomes
                    // 1440.
                    if (iUnit_DU <= 1)
                        iUnit_DU = 1;
                    else if (iUnit_DU <= 60)
                        iUnit_DU = 60;
                    else
                        iUnit_DU = 1440;
                    KZConvert.ToDB(
                        m_doc.KZDataSet.Tables["A_ODOC"].Rows[0], "UNIT_DU", iUnit_DU);
                    break;
            }

            return iUnit_DU;
        }
        set
        {
            int newValue;

            // Uses the same upward snapping as the getter, so the stored value always ends up as
            // 1, 60 or 1440.
            if (value <= 1)
                newValue = 1;
            else if (value <= 60)
                newValue = 60;
            else
                newValue = 1440;
            KZConvert.ToDB(
                m_doc.KZDataSet.Tables["A_ODOC"].Rows[0], "UNIT_DU", newValue);
        }
    }

    /// <summary>
    /// Writes only the DataSet column and needs an existing row in A_OCAL. The in-memory
    /// DefaultWorkPattern isn't updated here.
    /// </summary>
    public void SetBackgroundCalendarNumber(int wpn)
    {
        var rows = Document.KZDataSet.Tables["A_OCAL"].Rows;
        rows[0]["CAL_DRAW_WPN"] = wpn;
    }

    public void SetResourceUnit(int resourceUnit)
    {
        var rows = Document.KZDataSet.Tables["A_ODOC"].Rows;
        rows[0]["UNIT_RSRC"] = resourceUnit;
    }

    /// <summary>
    /// If A_OFRAME has no rows, a default record is added first. Then PAGEFROM is set on every row
    /// whose FRAMEID is FRAME1; when no row has that id, nothing changes.
    /// </summary>
    public void SetVisibleDateFrom(DateTime dt)
    {
        var rows = Document.KZDataSet.Tables["A_OFRAME"].Rows;
        if (rows.Count == 0)
            rows.Add(KZDataSet.DefA_OFRAME.DefaultRecord);
        var rowsFrame1 = rows.Cast<DataRow>().Where(row => Convert.ToString(row["FRAMEID"]) == "FRAME1");
        foreach (var row in rowsFrame1) row["PAGEFROM"] = dt;
    }

    /// <summary>
    /// Upserts the scroll row keyed by this tree and the BBODY1 view. A new row gets FRAME1 and
    /// PAGEFROM 0, while an existing row keeps its other columns and only PAGEROW changes.
    /// </summary>
    public void SetVerticalScroll(Network.TreeId treeId, int pageRow)
    {
        var treeKey = treeId.ToUPString();
        var bodyKey = new UPString("BBODY1");

        var table = Document.KZDataSet.Tables["A_OSCRLL"];
        var row = Enumerable.FirstOrDefault<DataRow>(table.Rows.Cast<DataRow>(), r => KZConvert.ToUPString(r["TREEID"]) == treeKey && KZConvert.ToUPString(r["VIEWID"]) == bodyKey);
        if (row == null)
        {
            row = table.Rows.Add();
            row["FRAMEID"] = new UPString("FRAME1");
            row["TREEID"] = treeKey;
            row["VIEWID"] = bodyKey;
            row["PAGEFROM"] = 0;
        }

        row["PAGEROW"] = pageRow;
    }

    #region "ProjectAttribute"

    public ProjectAttribute? GetProjectAttribute(int recordNumber)
    {
        // The pattern binds the first row with a matching RN and tests it for null in one
        // expression. A missing record gives null rather than an exception.
        return Document.GetTableRows("A_OPRDES")
            .FirstOrDefault(r => KZConvert.To<int>(r["RN"]) == recordNumber) is var row and not null
            ? new ProjectAttribute
            {
                RecordNumber = KZConvert.To<int>(row["RN"]),
                Name = Convert.ToString(row["NAME"]),
                Value = Convert.ToString(row["DES"]),
            }
            : null;
    }

    /// <summary>
    /// Upsert keyed by RN: the first matching row is updated, otherwise a new row is added with
    /// that RN. NAME and DES are written in both cases.
    /// </summary>
    public void SetProjectAttribute(int recordNumber, string name, string value)
    {
        var row = Document.GetTableRows("A_OPRDES").FirstOrDefault(r => KZConvert.To<int>(r["RN"]) == recordNumber);
        if (row == null)
        {
            row = Document.KZDataSet.Tables["A_OPRDES"].Rows.Add();
            row["RN"] = recordNumber;
        }
        row["NAME"] = name;
        row["DES"] = value;
    }

    public void SetProjectAttribute(ProjectAttribute projectAttribute)
    {
        SetProjectAttribute(projectAttribute.RecordNumber, projectAttribute.Name, projectAttribute.Value);
    }
    #endregion

    /// <summary>
    /// Upsert keyed by S_TREEID. Only a newly created row gets DEFAULT_READONLY_FIELDS_NODE 0; an
    /// existing row keeps its value and only its name changes.
    /// </summary>
    public void SetViewName(Network.TreeId treeId, string name)
    {
        var row = Document.GetTableRows("A_TRDEF")
                      .FirstOrDefault(x => KZConvert.ToUPString(x["S_TREEID"]) == treeId.ToUPString());
        if (row == null)
        {
            row = Document.KZDataSet.Tables["A_TRDEF"].Rows.Add();
            row["S_TREEID"] = treeId.ToUPString();
            row["DEFAULT_READONLY_FIELDS_NODE"] = 0;
        }
        row["S_DES"] = name;
    }

    /// <summary>
    /// Updates both the stored frame row and the in-memory ActiveTreeId, so a later save and the
    /// live document agree. A missing FRAME1 row is created from the default record, with PAGEFROM
    /// set to the project's edit start.
    /// </summary>
    public void SetActiveTreeId(Network.TreeId treeId)
    {
        var frame = Document.GetTableRows("A_OFRAME")
            .FirstOrDefault(x => KZConvert.ToUPString(x["FRAMEID"]) == new UPString("FRAME1"));
        if (frame == null)
        {
            frame = Document.KZDataSet.Tables["A_OFRAME"].Rows.Add(KZDataSet.DefA_OFRAME.DefaultRecord);
            frame["PAGEFROM"] = Document.ProjectEditFrom;
        }

        frame["TREEID"] = treeId.ToUPString();

        Document.ActiveTreeId = treeId;
    }

    /// <summary>
    /// Rebuilds A_WPNDEF and A_WPN completely from Document.Calendars. Calendars removed from the
    /// dictionary therefore disappear from the tables. Rows are added as positional arrays, so the
    /// values must follow the tables' column order.
    /// </summary>
    public void SaveCalendars()
    {
        var wpndef = m_doc.KZDataSet.Tables["A_WPNDEF"];
        var wpn = m_doc.KZDataSet.Tables["A_WPN"];
        wpndef.Clear();
        wpn.Clear();
        foreach (var entry in Document.Calendars)
        {
            var calNumber = entry.Key;
            var cal = entry.Value;
            // The dictionary key is the calendar number, and each calendar's data rows are written
            // under it in A_WPN.
            wpndef.Rows.Add(new object[] { calNumber, cal.Name });
            foreach (var row in cal.Data)
                wpn.Rows.Add(new object[]
                {
                    calNumber, row.DateFrom, row.DateUntil,
                    row.TimeFrom, row.TimeUntil,
                    CalendarData.ToString(row.DayOfWeek),
                    row.Type.ToString()
                });
        }
    }

    /// <summary>
    /// Upsert by exact S_KEY in A_GLOBAL, with the integer kept in S_STATUS. A new row is added
    /// positionally as key then value.
    /// </summary>
    public void SetGlobalOption(string key, int value)
    {
        var globals = Document.KZDataSet.Tables["A_GLOBAL"];
        var row = globals.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["S_KEY"]) == key)
            .FirstOrDefault();
        if (row != null)
            row["S_STATUS"] = value;
        else
            globals.Rows.Add(new object[] { key, value });
    }

    public int? GetGlobalIntegerOption(string key)
    {
        var row = Document.KZDataSet.Tables["A_GLOBAL"].Rows
            .Cast<DataRow>().Where(r => Convert.ToString(r["S_KEY"]) == key).FirstOrDefault();
        if (row != null) return Convert.ToInt32(row["S_STATUS"]);
        return null;
    }

    /// <summary>
    /// Stores the value inside the key itself as "key:value", with S_STATUS 0. Example: key MODE
    /// with value A becomes S_KEY "MODE:A" and replaces the first row whose key starts with
    /// "MODE:".
    /// </summary>
    public void SetGlobalOption(string key, string value)
    {
        var globals = Document.KZDataSet.Tables["A_GLOBAL"];
        var rowkey = key + ":" + value;
        var row = globals.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["S_KEY"]).StartsWith(key + ":"))
            .FirstOrDefault();
        if (row != null)
        {
            row["S_KEY"] = rowkey;
            row["S_STATUS"] = 0;
        }
        else
        {
            globals.Rows.Add(new object[] { rowkey, 0 });
        }
    }

    /// <summary>
    /// Removes the "key:" prefix by length. Example: "MODE:A" gives "A", and a value that contains
    /// colons comes back whole. A missing key gives null.
    /// </summary>
    public string? GetGlobalStringOption(string key)
    {
        var row = Document.KZDataSet.Tables["A_GLOBAL"].Rows
            .Cast<DataRow>().Where(r => Convert.ToString(r["S_KEY"]).StartsWith(key + ":")).FirstOrDefault();
        if (row != null) return Convert.ToString(row["S_KEY"]).Substring(key.Length + 1);
        return null;
    }

    public void SetResourceDurationEnabled(bool enabled)
    {
        SetExtraOption("RESOURCE_DURATION_ENABLED", enabled ? 1 : 0);
    }

    /// <summary>
    /// X_OPT works as a single-row table: a blank row is added on first use, and the option is a
    /// column of that row, which must already exist under the given key name.
    /// </summary>
    public void SetExtraOption(string key, int value)
    {
        var xOpt = Document.KZDataSet.Tables["X_OPT"];
        if (xOpt.Rows.Count == 0)
            xOpt.Rows.Add();
        xOpt.Rows[0][key] = value;
    }

    /// <summary>
    /// A milestone gets the milestone status flag and keeps its own work pattern; other bars take
    /// the document default. The bar is added to the document list before _AttachToTrees, which
    /// puts it into the unsorted-group leaf, or into the milestone tree's node, for each tree where
    /// it has no node yet.
    /// </summary>
    public Privozo.Network.ActivityBar CreateActivityBar(bool asMilestone = false)
    {
        var actbar = m_doc.CreateActivityBar(asMilestone);

        if (asMilestone)
            actbar.S_STATUS |= Network.ARCS.ARCS_MILESTONE;

        if (!asMilestone)
            actbar.WorkPattern = m_doc.DefaultWorkPattern;
        m_doc.SetDefaultSymbols(actbar);
        if (setreadonlyfields)
            m_doc.SetBbodyReadOnlyFields(actbar);
        m_doc.ActivityBars.Add(actbar);
        _AttachToTrees(actbar);
        return actbar;
    }

    public Privozo.Network.ActivityBar CreateMilestone()
    {
        var actbar = CreateActivityBar(true);

        if (setreadonlyfields) m_doc.SetBbodyReadOnlyFields(actbar);

        return actbar;
    }

    /// <summary>
    /// A group bar takes the node's code and description and the node's tree as its home tree. The
    /// node is set before attaching, because _AttachToTrees throws for a group bar that has no
    /// node. The checks allow one group bar per group node and none in the milestone or resource
    /// trees.
    /// </summary>
    public Privozo.Network.ActivityBar CreateGroupBar(Privozo.Network.KzTreeNode groupnode)
    {
        if (!IsGroupNode(groupnode))
            throw new KZCommandException("CreateGroupBar : The specified node is not group node.");

        if (groupnode.AbstractBars.Count > 0)
            throw new MultipleGroupBarsException("CreateGroupBar : The specified node already has another bar.",
                groupnode, null);

        var treeid = groupnode.TreeId;
        if (treeid == Network.TreeId.Milestone || treeid == Network.TreeId.Resource)
            throw new KZCommandException("CreateGroupBar : Group bar cannot be created as milestone or resource.");

        var actbar = m_doc.CreateActivityBar(false);
        actbar.S_CODE = groupnode.S_CODE;
        actbar.S_DES = groupnode.S_DES;
        actbar.S_HOMETREEID = (int)treeid;
        actbar.SetTreeNode(treeid, groupnode);
        m_doc.SetDefaultSymbols(actbar);
        actbar.WorkPattern = m_doc.DefaultWorkPattern;
        if (setreadonlyfields)
            m_doc.SetBbodyReadOnlyFields(actbar);
        m_doc.ActivityBars.Add(actbar);
        _AttachToTrees(actbar);
        return actbar;
    }

    /// <summary>
    /// Removing the bar from the node lists comes first, so no node keeps a reference to it. Its
    /// constraints and resource bars are then removed from the document.
    /// </summary>
    public void DeleteActivityBar(Network.ActivityBar activity)
    {
        // Finds out the nodes that attach to the activity, detaches from them.

        _DetachFromTrees(activity);

        // Each pass reads index 0 again, so the loop only ends when DeleteConstraint's Detach
        // takes the constraint out of this list.
        while (activity.Constraints.Count > 0)
            DeleteConstraint(activity.Constraints[0]);

        // Delete resource also.
        foreach (var res in activity.ResourceBars) m_doc.ResourceBars.Remove(res);

        activity.ResourceBars.Clear();
        m_doc.ActivityBars.Remove(activity);
    }

    /// <summary>
    /// Unlike DeleteActivityBar, the bar stays in the nodes' AbstractBars lists and keeps its
    /// constraints, so ReattachActivityBar can undo this. Each constraint is half-detached and
    /// removed from the document.
    /// </summary>
    public void DetachActivityBar(Network.ActivityBar activity)
    {
        //
        // detach the Activity bar and constraints attached on it from the Docuemnt.
        // If you restore one of deatched bars, you might need to call ReattachActivityBar()
        // of this class so that the bar can be re-attached normally.
        var constraints = new List<Network.Constraint>(activity.Constraints);

        // Looping over a copy leaves HalfDetach free to change activity.Constraints. The copied
        // constraints are then put back on the bar so reattaching can find them.
        foreach (Privozo.Network.Constraint c in constraints)
        {
            c.HalfDetach();
            m_doc.Constraints.Remove(c);
        }
        activity.Constraints.AddRange(constraints);

        foreach (var resbar in activity.ResourceBars)
            m_doc.ResourceBars.Remove(resbar);

        m_doc.ActivityBars.Remove(activity);
    }

    /// <summary>
    /// Reverses DetachActivityBar: the constraints are cleared from the bar and reattached one by
    /// one, which restores their links, and the constraints, resource bars and bar go back into the
    /// document lists. Tree nodes aren't touched.
    /// </summary>
    public void ReattachActivityBar(Network.ActivityBar activity)
    {
        var constraints = new List<Network.Constraint>(activity.Constraints);
        activity.Constraints.Clear();
        foreach (var c in constraints)
        {
            c.Reattach();
            m_doc.Constraints.Add(c);
        }

        foreach (var resbar in activity.ResourceBars)
            m_doc.ResourceBars.Add(resbar);

        m_doc.ActivityBars.Add(activity);
    }

    /// <summary>
    /// Moves a bar to another node in the destination's tree, with rules that depend on the bar's
    /// kind. Every actual move detaches the owning activity from all trees, sets the node, then
    /// reattaches it, so all node lists stay in step. Invalid moves throw.
    /// </summary>
    public void MoveBar(Network.AbstractBar bar, Network.KzTreeNode nodeDestination)
    {
        var treeid = nodeDestination.TreeId;
        var curNode = bar.GetTreeNode(treeid);
        if (curNode == null)
            throw new KZCommandException("MoveBar : The bar is not attached to the tree");

        // A resource bar leads back to its activity. Attachment works on the whole activity,
        // because _AttachToTrees handles the activity and all of its resource bars together.
        var actbar = bar.GetActivityBar();

        // resource bar
        if (!bar.IsActivityBar)
        {
            // A resource bar can only be moved while it sits in the resource tree, outside the
            // unsorted group.
            if (IsUnsortedGroupNode(curNode, true) || treeid != Network.TreeId.Resource)
                throw new KZCommandException(
                    "MoveBar : Invalid parameter. The resource bar is not attached to a correct position.");

            if (IsGroupNode(nodeDestination))
                throw new KZCommandException("MoveBar : Resource bar can not move to a group node.");

            // Moving onto the unsorted group removes every resource bar of the activity, not just
            // this one, and nothing is reattached there.
            if (IsUnsortedGroupNode(nodeDestination, true))
            {
                while (actbar.ResourceBars.Count > 0) RemoveResourceBar(actbar.ResourceBars[0]);

                return;
            }

            // A leaf's parent is its resource master. Within the same master only the row changes;
            // otherwise the bar's S_RES_CODE is switched to the destination master before it is
            // placed.
            var nodeCurrentMaster = curNode.Parent;
            var nodeDestinationMaster = nodeDestination.Parent;
            if (nodeCurrentMaster.S_CODE == nodeDestinationMaster.S_CODE)
            {
                _DetachFromTrees(actbar);
                bar.SetTreeNode(treeid, nodeDestination);
                _AttachToTrees(actbar);
                return;
            }

            ((Network.ResourceBar)bar).S_RES_CODE = nodeDestinationMaster.S_CODE;
            _DetachFromTrees(actbar);
            bar.SetTreeNode(treeid, nodeDestination);
            _AttachToTrees(actbar);
            return;
        }

        // activity bar
        if (actbar.IsGroupBar)
        {
            // Group bars can't really move: the checks only pass when the destination is the node
            // the bar is already on, and then nothing changes.
            if (treeid == Network.TreeId.Resource)
                throw new KZCommandException("MoveBar : Group bar does not attach to the resource tree.");
            if (treeid == Network.TreeId.Milestone)
                throw new KZCommandException("MoveBar : Group bar cannot be a milestone.");
            if (actbar.S_HOMETREEID <= 0)
                throw new KZCommandException("MoveBar : Invalid Group bar is specified.");
            if (treeid != (Network.TreeId)actbar.S_HOMETREEID)
                throw new KZCommandException("MoveBar : cannot move group bar.");
            if (curNode != nodeDestination)
                throw new KZCommandException("MoveBar : cannot move group bar.");
        }
        else
        {
            // A milestone can only go to the milestone tree, and only a different node there
            // triggers the detach and reattach.
            if (actbar.IsMilestone)
            {
                if (treeid != Network.TreeId.Milestone)
                    throw new KZCommandException("MoveBar : can move only to a milestone tree.");
                if (curNode != nodeDestination)
                {
                    _DetachFromTrees(actbar);
                    bar.SetTreeNode(treeid, nodeDestination);
                    _AttachToTrees(actbar);
                }
            }
            else
            {
                // A task bar dropped on the resource tree gains a new resource bar for the
                // destination master instead of moving. Only the unsorted-group destination places
                // the activity bar itself.
                if (treeid == Network.TreeId.Resource)
                {
                    if (IsGroupNode(nodeDestination))
                        throw new KZCommandException("MoveBar : Task bar can not move to a group node.");

                    if (!IsUnsortedGroupNode(nodeDestination, true))
                    {
                        // The nodeDestinatioin's Parent muse be another resource master.
                        // InsertResourceBar() adds a resource to the specified activitybar
                        var resNew = InsertResourceBarCore(actbar, -1, nodeDestination.Parent.S_CODE);
                        _DetachFromTrees(actbar);
                        resNew.SetTreeNode(treeid, nodeDestination);
                        _AttachToTrees(actbar);
                    }
                    else
                    {
                        _DetachFromTrees(actbar);
                        bar.SetTreeNode(treeid, nodeDestination);
                        _AttachToTrees(actbar);
                    }
                }
                else if (treeid == Network.TreeId.Milestone)
                {
                    throw new KZCommandException("MoveBar : cannot move to the milestone tree.");
                }
                else
                {
                    if (IsGroupNode(nodeDestination))
                        throw new KZCommandException("MoveBar : Task bar can not move to a group node.");

                    if (curNode != nodeDestination)
                    {
                        _DetachFromTrees(actbar);
                        bar.SetTreeNode(treeid, nodeDestination);
                        _AttachToTrees(actbar);
                    }
                }
            }
        }
    }

    // Function    : ResourceBar* InsertResourceBar( ActivityBar* activity, int nIndex, UPString szRES_CODE )
    // Description : add a ResourceBar to the specified ActivityBar
    //
    // Parameters  : activity - the ActivityBar to which the ResourceBar is added
    // 				 nIndex   - Insertion position of ResourceBar (0-based index)
    // 						    If nIndex == -1, the ResourceBar is appended to the last
    [Obsolete("string を引数に取るオーバーロードを使用してください。")]
    public Privozo.Network.ResourceBar InsertResourceBar(Privozo.Network.ActivityBar activity, int nIndex,
        UPString szRES_CODE)
    {
        return InsertResourceBarCore(activity, nIndex, szRES_CODE);
    }

    /// <summary>
    /// A null code becomes an empty string, which then fails the A_RDEF lookup in
    /// InsertResourceBarCore with an exception.
    /// </summary>
    public Privozo.Network.ResourceBar InsertResourceBar(Privozo.Network.ActivityBar activity, int nIndex,
        string resCode)
    {
        return InsertResourceBarCore(activity, nIndex, new UPString(resCode ?? String.Empty));
    }

    /// <summary>
    /// Adds a resource bar with quantity 1 for a code that must exist in A_RDEF. The document's
    /// ResourceBars list keeps the same relative order as the activity's list. Example: the
    /// activity holds R0 and R1 at document positions 4 and 5, and nIndex 1 puts the new bar at
    /// position 5, ahead of R1. An nIndex of -1 or past the end appends to both lists.
    /// </summary>
    internal Privozo.Network.ResourceBar InsertResourceBarCore(Privozo.Network.ActivityBar activity, int nIndex,
        UPString szRES_CODE)
    {
        var bFound = false;
        foreach (DataRow row in m_doc.KZDataSet.Tables["A_RDEF"].Rows)
            if (szRES_CODE == (UPString)KZConvert.To(typeof(UPString), row["CODE"]))
            {
                bFound = true;
                break;
            }

        if (!bFound)
            throw new KZCommandException("InsertResourceBar : The resource code is undefined. " + szRES_CODE);

        // The detach before the change and the attach after it give the new bar a node in the
        // resource tree, the first leaf of its master, and leave the node lists consistent.
        _DetachFromTrees(activity);

        var nIndexOfResourceBarInDoc = -1;
        if (nIndex != -1 && activity.ResourceBars.Count > nIndex)
        {
            var resbarOld = activity.ResourceBars[nIndex];
            nIndexOfResourceBarInDoc = m_doc.ResourceBars.IndexOf(resbarOld);
        }

        var resbarNew = activity.InsertResourceBar(nIndex);
        resbarNew.S_RES_CODE = szRES_CODE;
        resbarNew.S_QTY = 1;

        if (nIndexOfResourceBarInDoc != -1)
            m_doc.ResourceBars.Insert(nIndexOfResourceBarInDoc, resbarNew);
        else
            m_doc.ResourceBars.Add(resbarNew);
        _AttachToTrees(activity);
        return resbarNew;
    }

    /// <summary>
    /// The remaining bars are reattached before this bar's own references are cleared, so it leaves
    /// no node pointing at it and points at no node or activity itself.
    /// </summary>
    public void RemoveResourceBar(Privozo.Network.ResourceBar resourceBar)
    {
        var actbar = resourceBar.GetActivityBar();
        _DetachFromTrees(actbar);
        m_doc.ResourceBars.Remove(resourceBar);
        actbar.ResourceBars.Remove(resourceBar);
        _AttachToTrees(actbar);
        resourceBar.SetTreeNode(Network.TreeId.Resource, null);
        resourceBar.ActivityBar = null;
        resourceBar.S_RES_CODE = null;
    }

    /// <summary>
    /// A bar that already uses the new code is left unchanged. Otherwise the code is changed first,
    /// the bar's time range picks a leaf row under the new resource according to placement, and
    /// MoveBar places it there.
    /// </summary>
    public void UpdateResourceBar(Privozo.Network.ResourceBar resourceBar, Resource newResource,
        PlacementOption placement = PlacementOption.FirstRow)
    {
        if (resourceBar.S_RES_CODE == newResource.Code)
            return;

        resourceBar.S_RES_CODE = newResource.Code;

        var (barFrom, barUntil) = GetBarTimeRange(resourceBar);
        var leafNode = GetResourceLeafNode(newResource.Code, placement, barFrom, barUntil);

        MoveBar(resourceBar, leafNode);
    }


    #region "Utility functions for UpdateResourceBar"

    /// <summary>
    /// The group node is found among the resource root's direct children by code, and a missing one
    /// throws. NewRow, or a group with no rows yet, always creates a leaf. Example with FirstFit:
    /// row L0 holds an overlapping bar and L1 is free, so L1 is returned; if both were busy, a new
    /// row would be added.
    /// </summary>
    private KzTreeNode? GetResourceLeafNode(UPString resourceCode, PlacementOption placement, DateTime from, DateTime to)
    {
        var groupNode = m_doc.GetRootNode(Network.TreeId.Resource)
            .Nodes
            .FirstOrDefault(n => n.S_CODE == resourceCode);
        if (groupNode == null)
            throw new KZCommandException("GetResourceLeafNode : TreeNode for the resource is undefined. " + (string)resourceCode);

        if (placement == PlacementOption.NewRow || groupNode.Nodes.Count == 0)
            return InsertLeafNode(groupNode);

        if (placement == PlacementOption.FirstRow)
            return groupNode.Nodes[0];

        if (placement == PlacementOption.LastRow)
            return groupNode.Nodes[groupNode.Nodes.Count - 1];

        if (placement == PlacementOption.FirstFit)
            return FindFirstFit(groupNode, from, to) ?? InsertLeafNode(groupNode);

        if (placement == PlacementOption.LastFit)
            return FindLastFit(groupNode, from, to) ?? InsertLeafNode(groupNode);

        return groupNode.Nodes[0];
    }

    private KzTreeNode? FindFirstFit(KzTreeNode groupNode, DateTime from, DateTime to)
    {
        return groupNode.Nodes.FirstOrDefault(leaf => FindOverwrappingBar(leaf, from, to) == null);
    }

    private KzTreeNode? FindLastFit(KzTreeNode groupNode, DateTime from, DateTime to)
    {
        return groupNode.Nodes.Reverse().FirstOrDefault(leaf => FindOverwrappingBar(leaf, from, to) == null);
    }

    /// <summary>
    /// Half-open overlap test: touching ends don't count. Example: a range of 09:00 to 10:00 and a
    /// bar of 10:00 to 11:00 don't overlap, because the second condition fails.
    /// </summary>
    private Network.AbstractBar? FindOverwrappingBar(KzTreeNode leafNode, DateTime from, DateTime to)
    {
        return leafNode.AbstractBars.FirstOrDefault(bar =>
        {
            var (barFrom, barUntil) = GetBarTimeRange(bar);
            return from < barUntil && to > barFrom;
        });
    }

    /// <summary>
    /// Starts from the activity's early start and finish. For a resource bar, a negative lead moves
    /// the start back by that many minutes on the clock, while a positive lead is added along the
    /// activity's calendar in LATE mode. Example: a start of 10:00 with lead -30 gives 09:30. A set
    /// S_DUR then measures the end from the shifted start in EARLY mode.
    /// </summary>
    private (DateTime, DateTime) GetBarTimeRange(Network.AbstractBar bar)
    {
        var activityBar = bar.GetActivityBar();
        var from = activityBar.S_ES[0];
        var until = activityBar.S_EF[0];

        if (bar is Network.ResourceBar resBar)
        {
            var lead = resBar.S_LEADR;
            if (lead.HasValue && lead.Value != 0)
            {
                if (lead.Value < 0)
                    from = from.AddMinutes(lead.Value);
                else
                    from = GetCalendarForActivity(activityBar).AddDuration(from, lead.Value, WorkPatternAddingMode.LATE);
            }

            if (resBar.S_DUR.HasValue)
                until = GetCalendarForActivity(activityBar).AddDuration(from, resBar.S_DUR.Value, WorkPatternAddingMode.EARLY);
        }

        return (from, until);
    }

    /// <summary>
    /// A work pattern number with no calendar in the document falls back to the continuous calendar
    /// rather than throwing.
    /// </summary>
    private Calendar GetCalendarForActivity(Network.ActivityBar activityBar)
    {
        return m_doc.Calendars.TryGetValue(activityBar.WorkPattern, out var cal) ? cal : Calendar.Continuous;
    }

    #endregion

    /// <summary>
    /// Does nothing when the activity has no resource bars. Otherwise it detaches, removes the bars
    /// from both lists, and reattaches the activity without them.
    /// </summary>
    public void RemoveAllResourcesFromActivityBar(Network.ActivityBar activityBar)
    {
        if (activityBar.ResourceBars.Any())
        {
            _DetachFromTrees(activityBar);
            foreach (var res in activityBar.ResourceBars)
                m_doc.ResourceBars.Remove(res);

            activityBar.ResourceBars.Clear();
            _AttachToTrees(activityBar);
        }
    }

    /// <summary>
    /// Group bars can't take part in constraints. The constraint is added to the document before
    /// Attach links it to both bars.
    /// </summary>
    public Network.Constraint CreateConstraint(Privozo.Network.ActivityBar predecessor,
        Privozo.Network.ActivityBar successor)
    {
        if (predecessor.IsGroupBar || successor.IsGroupBar)
            throw new KZCommandException("CreateConstraint : cannot connect to group bars.");

        var cnst = m_doc.CreateConstraint(DefaultHFirstFor(predecessor, successor));
        cnst.WorkPattern = m_doc.DefaultWorkPattern;
        m_doc.Constraints.Add(cnst);

        cnst.Attach(predecessor, successor);
        return cnst;
    }

    /// <summary>
    /// Milestone to task bar and task bar to milestone each have their own default. Two milestones,
    /// or two task bars, use the general default.
    /// </summary>
    private int DefaultHFirstFor(Privozo.Network.ActivityBar predecessor, Privozo.Network.ActivityBar successor)
    {
        if (predecessor.IsMilestone && !successor.IsMilestone)
            return DefaultConstraintHFirstMilestoneToBar;
        if (!predecessor.IsMilestone && successor.IsMilestone)
            return DefaultConstraintHFirstBarToMilestone;

        return DefaultConstraintHFirst;
    }

    /// <summary>
    /// Removes the constraint from the document first, then Detach unlinks it from both bars.
    /// </summary>
    public void DeleteConstraint(Network.Constraint c)
    {
        m_doc.Constraints.Remove(c);
        c.Detach();
    }

    public static string DebugString(Network.KzTreeNode node)
    {
        return Network.KzTreeNode.GetPathStringWithCodeAndDes(node);
    }

    // this function can be used as a undo/redo friendly-forum
    public static bool DOCSCopyHierarchies(Network.KZDocument docDst, Network.KzTreeNode nodeNewParent,
        int iCopyMode_0Merge_1Insert, int iIndexOfInsert, Network.KZDocument docSrc,
        IEnumerable<COPY_SRCINFO> arrayCOPY_SRCINFO, IDictionary<Network.KzTreeNode, Network.KzTreeNode>? nodeMap,
        bool bCheckOnly)
    {
        //
        // check destination's validity
        //
        if (nodeNewParent == null)
        {
            // With bCheckOnly, every failing check returns false instead of throwing, and a pass
            // returns true before anything is copied. The destination must be a group node in one
            // of docDst's trees other than the resource tree.
            if (bCheckOnly)
                return false;
            throw new KZCommandException("DOCSCopyHierarchy : The destination node must be specified.");
        }

        if (!IsGroupNode(nodeNewParent))
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("DOCSCopyHierarchy : The destination node must be a group node.");
        }

        // COUNT serves as the "not found" value, because FindDestinationTreeId doesn't throw for
        // nodes outside docDst.
        var idTreeDst = FindDestinationTreeId(docDst, nodeNewParent);

        if (idTreeDst == Network.TREEID.COUNT)
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException(
                "DOCSCopyHierarchy : The destination node must be a member of the destination document.");
        }

        if (idTreeDst == Network.TREEID.ID_RESOURCE)
        {
            if (bCheckOnly)
                return false;

            throw new KZCommandException("DOCSCopyHierarchy : can not copy nodes into the resource tree.");
        }

        if (bCheckOnly) return true;   // OK

        //
        // the destination is correct, then let's begin the copy
        //

        var copier = new TreeCopier(docDst, docSrc);
        // A map supplied by the caller is filled by the copier, so the caller can learn which new
        // node came from each source node. DOCSCopyView relies on this to move its bars.
        if (nodeMap != null)
            copier.NodeMap = nodeMap;
        // Mode 0 merges into the parent. Any other value inserts at iIndexOfInsert.
        if (iCopyMode_0Merge_1Insert == 0)
            copier.MergeTree(nodeNewParent, arrayCOPY_SRCINFO);
        else
            copier.InsertTree(nodeNewParent, iIndexOfInsert, arrayCOPY_SRCINFO);

        return true;
    }

    /// <summary>
    /// Same root lookup as GetTreeID, but it returns TREEID.COUNT for a node outside docDst instead
    /// of throwing.
    /// </summary>
    private static Network.TREEID FindDestinationTreeId(Privozo.Network.KZDocument docDst,
        Privozo.Network.KzTreeNode nodeNewParent)
    {
        var root = nodeNewParent;
        while (root.Parent != null)
            root = root.Parent;

        // look up the destination
        var idTreeDst = Network.TREEID.COUNT;
        for (var i = (int)Network.TREEID.ID_MIN; i <= (int)Network.TREEID.ID_MS; i++)
            if (docDst.RootNodes[i] == root)
            {
                idTreeDst = (Network.TREEID)i;
                break;
            }

        return idTreeDst;
    }

    // this function can be used as a undo/redo friendly-forum
    public static bool DOCSCopyActivityBars(Network.KZDocument docDst, Network.KzTreeNode nodeNewParent,
        int iIndexOfNewParent,
        int iCopyModeOfOtherTrees_0Merge_1Insert_2Unsorted,
        bool bIncludeRootNodeForOtherTrees,
        Network.KZDocument docSrc,
        Network.TREEID idTreeSrcMain, List<Network.ActivityBar> arrayActivityBars,
        IDictionary<Network.KzTreeNode, Network.KzTreeNode>? mapSrcNodeToNewNode,
        bool bCheckOnly)
    {
        // The whole copy, including validation, is handed to BarCopier. A supplied map is filled
        // with source-to-new node pairs.
        var copier = new BarCopier(docSrc, docDst);
        if (mapSrcNodeToNewNode != null)
        {
            copier.NodeMap = mapSrcNodeToNewNode;
        }
        return copier.DOCSCopyActivityBars(
            nodeNewParent, iIndexOfNewParent,
            iCopyModeOfOtherTrees_0Merge_1Insert_2Unsorted,
            bIncludeRootNodeForOtherTrees,
            idTreeSrcMain, arrayActivityBars);
    }

    //	a brief description of the algorithm
    //	step 1. examin destination
    //	step 2. change the mapping record so that activitybars of other trees are attached to
    //			their corresponding nodes in the destination.
    //	step 3. begin copy.
    //		3.1	create a root node of the other tree that does not attach to any bar.
    //		3.4 copy attachments of bars according to the mapping record.
    public static bool DOCSCopyActivityBarsEx(Network.KZDocument docDst, COPY_DSTINFO[] infoDst,
        Network.KZDocument docSrc, IEnumerable<Network.ActivityBar> bars,
        Dictionary<Network.KzTreeNode, Network.KzTreeNode>? mapSrcNodeToNewNode_CanBeNull, bool bCheckOnly)
    {
        // Delegates to BarCopier in the same way, using the per-tree destination array.
        var copier = new BarCopier(docSrc, docDst);
        if (mapSrcNodeToNewNode_CanBeNull != null) {
            copier.NodeMap = mapSrcNodeToNewNode_CanBeNull;
        }
        return copier.DOCSCopyActivityBarsEx(infoDst, bars);
    }

    /// <summary>
    /// Pushes a view tree down by iDepth levels. A chain of new group nodes is inserted at the
    /// root's front, each under the one before, and then every root child except the chain head and
    /// the unsorted group moves under the deepest new node. Example with iDepth 2 and root [A, B,
    /// U]: the inserts give [N1, A, B, U] with N1 holding N2, and the loop moves A then B into N2,
    /// leaving [N1, U]. N1 is returned.
    /// </summary>
    public Network.KzTreeNode? DOCSLowerTree(Network.TREEID eTreeID, uint iDepth,
        bool bIncludeUnsortedGroup, bool bIncludeUnsortedGroupEvenIfEmpty)
    {
        if (eTreeID == Network.TREEID.ID_MS || eTreeID == Network.TREEID.ID_RESOURCE)
            throw new KZCommandException(
                "DOCSLowerTree : Neither Milestone Tree nor Resource Tree has hierarchy.");

        // The depth is unsigned, so only zero needs rejecting. The loop below counts it down to
        // zero.
        if (iDepth == 0)
            throw new KZCommandException("DOCSLowerTree : The Depth-Parameter(iDepth) must be greater than 0.");

        var nodeRoot = m_doc.RootNodes[(int)eTreeID];
        Network.KzTreeNode? node;
        for (node = nodeRoot; iDepth > 0; --iDepth)
            InsertNode(node, 0, true, out node);

        // sort nodes //
        Network.KzTreeNode nodeCurrent;
        // Index 0 is the chain head and the last index is the unsorted group, so index 1 is taken
        // until only those two remain.
        while (nodeRoot.NodesCount > 2)
        {
            nodeCurrent = nodeRoot.Nodes[1];
            nodeRoot.RemoveNode(nodeCurrent);
            node.AddNode(nodeCurrent);
        }

        // The unsorted-group node should be in the lower tree
        if (bIncludeUnsortedGroup)
            if (bIncludeUnsortedGroupEvenIfEmpty || nodeRoot.Nodes[1].Nodes.Count > 0)
            {
                // The unsorted group's contents move into a new group node appended under the
                // deepest chain node, so the root's unsorted group ends up empty.
                InsertNode(node, -1, true, out var nodeUnsortedGroup);
                while (nodeRoot.Nodes[1].Nodes.Count > 0)
                {
                    nodeCurrent = nodeRoot.Nodes[1].Nodes[0];
                    nodeRoot.Nodes[1].RemoveNode(nodeCurrent);
                    nodeUnsortedGroup.AddNode(nodeCurrent);
                }
            }

        return nodeRoot.Nodes[0];
    }

    // tree operations
    internal static List<Network.KzTreeNode> _DOCSGetReferenceNodePath(Network.KzTreeNode node,
        Network.KzTreeNode nodeBase)
    {
        // Builds the chain from just below nodeBase down to node, excluding nodeBase and in
        // top-down order. Example: R to A to C with base R gives [A, C]. node equal to nodeBase
        // gives an empty list.
        var path = new List<Network.KzTreeNode>();

        for (; node != null; node = node.Parent)
        {
            if (node == nodeBase)
                break;
            path.Insert(0, node);
        }

        // After the loop, node is either nodeBase or null. Null means nodeBase wasn't an ancestor,
        // which throws.
        if (node != nodeBase)
            throw new KZCommandException(
                "_DOCSGetReferenceNodePath : The specfied BaseNode was not found.");

        return path;
    }

    /// <summary>
    /// Copies calendar definitions from docSrc into docDst. Each A_WPNDEF row is copied with all of
    /// its A_WPN rows. Numbers that docDst already has are skipped, so existing calendars are never
    /// overwritten.
    /// </summary>
    public static void DOCSMergeCalendar(Network.KZDocument docDst, Network.KZDocument docSrc,
        List<int>? arrayWNUM_CanBeNull, bool bCopyOnlyUsingCalendars)
    {
        // Reused for each number read from a row. During the copy loop it holds the source
        // calendar number being copied.
        int iValue;

        //
        // make list of wpn used int the destination document
        //
        Dictionary<int, bool>? usingCalendars;
        // When limited to used calendars, numbers come from bars, constraints and resource masters
        // of the destination; 0 or no number means none and is skipped.
        if (bCopyOnlyUsingCalendars)
        {
            usingCalendars = new Dictionary<int, bool>();

            // make unique list
            foreach (var aBar in docDst.ActivityBars)
                if (aBar.WorkPattern != 0 && !usingCalendars.ContainsKey(aBar.WorkPattern))
                    usingCalendars.Add(aBar.WorkPattern, true);

            // make unique list
            foreach (var cnst in docDst.Constraints)
                if (cnst.S_WPNC != 0 && !usingCalendars.ContainsKey(cnst.S_WPNC))
                    usingCalendars.Add(cnst.S_WPNC, true);

            // make unique list
            foreach (DataRow row in docDst.KZDataSet.Tables["A_RDEF"].Rows)
            {
                KZConvert.To(out iValue, row["WPNR"]);
                if (iValue != 0 && !usingCalendars.ContainsKey(iValue))
                    usingCalendars.Add(iValue, true);
            }
        }
        else
        {
            usingCalendars = null;
        }

        // step the first. ////////////////////

        // get registered wpn in the destination document
        var wpnsExist = new Dictionary<int, bool>();
        // Built before copying starts, so only numbers that docDst already had are counted as
        // existing.
        foreach (DataRow rowDef in docDst.KZDataSet.Tables["A_WPNDEF"].Rows)
        {
            KZConvert.To(out iValue, rowDef["WNUM"]);
            if (!wpnsExist.ContainsKey(iValue))
                wpnsExist.Add(iValue, true);
        }

        // copy wpn to destination document
        foreach (DataRow rowDef in docSrc.KZDataSet.Tables["A_WPNDEF"].Rows)
        {
            KZConvert.To(out iValue, rowDef["WNUM"]);
            // A source calendar is copied only if it is in the optional list, not already in
            // docDst, and used in docDst when that restriction is on. Example: with the list [2,
            // 3] and docDst already holding 3, only calendar 2 is copied.
            if (arrayWNUM_CanBeNull != null && !arrayWNUM_CanBeNull.Contains(iValue))
                continue;
            if (wpnsExist.ContainsKey(iValue))
                continue;
            if (usingCalendars != null && !usingCalendars.ContainsKey(iValue))
                continue;

            // copy to A_WPNDEF
            var tableWPNDEF = docDst.KZDataSet.Tables["A_WPNDEF"];
            var newRow = tableWPNDEF.NewRow();
            KZConvert.To(out int iWNUM, rowDef["WNUM"]);
            KZConvert.To(out string? szWDES, rowDef["WDES"]);
            KZConvert.ToDB(newRow, "WNUM", iWNUM);
            KZConvert.ToDB(newRow, "WDES", szWDES);
            tableWPNDEF.Rows.Add(newRow);

            //
            // copy to A_WPN
            var tableWPN = docSrc.KZDataSet.Tables["A_WPN"];
            var tableDstWPN = docDst.KZDataSet.Tables["A_WPN"];
            foreach (DataRow rowData in tableWPN.Rows)
            {
                KZConvert.To(out iWNUM, rowData["WNUM"]);
                // iValue still holds the source calendar number, so only its A_WPN rows are
                // copied.
                if (iValue == iWNUM)
                {
                    newRow = tableDstWPN.NewRow();
                    KZConvert.To(out DateTime dtFrom, rowData["dateFrom"]);
                    KZConvert.To(out DateTime dtUntil, rowData["dateUntil"]);
                    KZConvert.To(out string? szTimeFrom, rowData["timeFrom"]);
                    KZConvert.To(out string? szTimeUntil, rowData["timeUntil"]);
                    KZConvert.To(out string? szDayOfWeek, rowData["szDayOfWeek"]);
                    KZConvert.To(out string? szType, rowData["szType"]);

                    KZConvert.ToDB(newRow, "WNUM", iWNUM);
                    KZConvert.ToDB(newRow, "dateFrom", dtFrom);
                    KZConvert.ToDB(newRow, "dateUntil", dtUntil);
                    KZConvert.ToDB(newRow, "timeFrom", szTimeFrom);
                    KZConvert.ToDB(newRow, "timeUntil", szTimeUntil);
                    KZConvert.ToDB(newRow, "szDayOfWeek", szDayOfWeek);
                    KZConvert.ToDB(newRow, "szType", szType);
                    tableDstWPN.Rows.Add(newRow);
                }
            }
        }
        // The cached calendars are rebuilt from the tables on next access.
        docDst.calendars_ = null;
    }

    /// <summary>
    /// Replaces the hierarchy of view idTreeDst with a copy of idTreeSrc's, keeping the task bars.
    /// Group bars in the destination are deleted, and the other bars are collected. The source's
    /// sorted top-level nodes are copied to the front of the destination root, and the source's
    /// unsorted leaves that hold bars are mirrored. Each collected bar then moves to the copy of
    /// its source node, and the old destination nodes are removed. The resource and milestone trees
    /// are refused.
    /// </summary>
    public bool DOCSCopyView(Network.TREEID idTreeSrc, Network.TREEID idTreeDst, bool bCheckOnly)
    {
        if (idTreeSrc == idTreeDst)
            return true;

        if (idTreeSrc == Network.TREEID.ID_RESOURCE || idTreeSrc == Network.TREEID.ID_MS)
            return false;

        if (idTreeDst == Network.TREEID.ID_RESOURCE || idTreeDst == Network.TREEID.ID_MS)
            return false;

        if (bCheckOnly)
            return true;

        // Group bars are deleted and task bars are collected. A task bar is listed once for each
        // destination node that holds it.
        var removingActivityBars = new List<Network.ActivityBar>();
        var removingGroupBars = new List<Network.ActivityBar>();

        // store all activities attached in the destination view
        NODEPOSITION posSeek = default;
        var nodeSeek = FirstNode(m_doc.RootNodes[(int)idTreeDst], -1, ref posSeek);
        while (nodeSeek != null)
        {
            foreach (var abar in nodeSeek.AbstractBars)
            {
                if (abar.GetActivityBar().IsGroupBar)
                    removingGroupBars.Add(abar.GetActivityBar());
                else
                    removingActivityBars.Add(abar.GetActivityBar());
            }
            foreach (var actBar in removingGroupBars)
                DeleteActivityBar(actBar);
            nodeSeek = NextNode(ref posSeek);
        }

        // The source's unsorted group sits at this index, so the count of sorted top-level nodes
        // is the same number. iLeafEnd counts the same nodes in the destination.
        var iLeafStart = m_doc.RootNodes[(int)idTreeSrc].NodesCount - 1;
        var mapNodeSrcToDst = new Dictionary<Network.KzTreeNode, Network.KzTreeNode>();
        var iLeafEnd = m_doc.RootNodes[(int)idTreeDst].NodesCount - 1;

        // let's copy hierarchy
        if (iLeafStart > 0)
        {
            // preparation for copying
            var listCOPY_SRCINFO = new List<COPY_SRCINFO>();
            // A struct value reused for each entry. List.Add stores a copy, so changing nodeSource
            // on the next pass doesn't alter earlier entries.
            var infoCopy = new COPY_SRCINFO();
            for (var iNode = 0; iNode < iLeafStart; ++iNode)
            {
                infoCopy.nodeSource = m_doc.RootNodes[(int)idTreeSrc].Nodes[iNode];
                infoCopy.iDepth = -1;
                infoCopy.bCopyOnlyNodesOfBars = false;
                infoCopy.bCopyActivityBars = false;
                listCOPY_SRCINFO.Add(infoCopy);
            }

            // do copy
            DOCSCopyHierarchies(m_doc, m_doc.RootNodes[(int)idTreeDst], 1, 0,
                m_doc, listCOPY_SRCINFO, mapNodeSrcToDst, false);
        }

        // copy unsorted group node
        var children_dst = m_doc.RootNodes[(int)idTreeDst].LastNode.NodesCount;
        // children_dst was counted before any leaves were added, so it is the number of old
        // unsorted leaves that the removal below must delete.
        var children_copied = 0;

        // copy the node status from the source
        Network.KzTreeNode nodeSrc, nodeNew;
        // Going from the last child to the first and inserting each copy at index 0 leaves the
        // copies in the source's order. Only leaves that hold bars are mirrored and entered in the
        // map.
        for (var iChildren = m_doc.RootNodes[(int)idTreeSrc].Nodes[iLeafStart].Nodes.Count - 1; iChildren >= 0; --iChildren)
        {
            nodeSrc = m_doc.RootNodes[(int)idTreeSrc].Nodes[iLeafStart].Nodes[iChildren];
            if (nodeSrc.AbstractBars.Count <= 0)
                continue;

            ++children_copied;
            InsertNode(m_doc.RootNodes[(int)idTreeDst].LastNode, 0, false, out nodeNew);
            mapNodeSrcToDst.Add(nodeSrc, nodeNew);
        }


        // start copy
        // each activities are moved
        foreach (var actBar in removingActivityBars)
            MoveBar(actBar, mapNodeSrcToDst[actBar.GetTreeNode(idTreeSrc)]);

        // delete unnecessary nodes in idTreeDst
        for (var i = 0; i < iLeafEnd; ++i)
            RemoveNode(m_doc.RootNodes[(int)idTreeDst].Nodes[iLeafStart], false);

        // The new unsorted leaves come first, so the old ones start at children_copied. Example:
        // the old top level [D1, U] with two copied nodes becomes [S1', S2', D1, U], and the loop
        // above removes the node at index 2 once, which is D1.
        for (var i = 0; i < children_dst; ++i)
            RemoveNode(m_doc.RootNodes[(int)idTreeDst].LastNode.Nodes[children_copied], false);

        return true;
    }

    /// <summary>
    /// Resets the document and builds a minimal DataSet spanning today to one year ahead, then
    /// creates the network from it. ActiveTreeId and DefaultWorkPattern keep the values
    /// ClearDocument set, Tree1 and 0.
    /// </summary>
    public void InitializeDocument(string nodeIdPrefix = defaultNodeIdPrefix, string objIdPrefix = defaultObjIdPrefix)
    {
        ClearDocument();

        // The DataSet is filled before DataSetToNetwork runs, since the network is built only from
        // its tables.
        DataSetCreator.CreateAsMinimum(Document.KZDataSet, DateTime.Today,
            DateTime.Today.AddYears(1), nodeIdPrefix, objIdPrefix);

        // create structures in memory using the DataSet
        DataSetToNetwork.Execute(m_doc, false);
        m_doc.LoadDefaultSymbols();
    }

    public void LoadDocument(string pathname, bool sanityCheckDisabled = false)
    {
        ClearDocument();

        // create a dataset in memory from the file
        KzStorage.LoadDataSet(pathname, m_doc.KZDataSet, null);

        // create structures in memory using the DataSet
        DataSetToNetwork.Execute(m_doc, sanityCheckDisabled);
        m_doc.LoadDefaultSymbols();
        // The active tree and the default work pattern are read after the network is built. Both
        // come from the loaded tables, which hold the preference-based choice.
        m_doc.ActiveTreeId = m_doc.ReadActiveTreeIdFromDataSet();
        m_doc.DefaultWorkPattern = GetDefaultWorkPattern();
    }

    public void LoadDocument2(StorageIO io, string szStorageName, bool sanityCheckDisabled = false)
    {
        ClearDocument();

        io.LoadDataSet(szStorageName, m_doc.KZDataSet);

        DataSetToNetwork.Execute(m_doc, sanityCheckDisabled);
        m_doc.LoadDefaultSymbols();
        m_doc.ActiveTreeId = m_doc.ReadActiveTreeIdFromDataSet();
        m_doc.DefaultWorkPattern = GetDefaultWorkPattern();
    }

    [Obsolete("Use LoadDocument2 instead.")]
    public void LoadDocument(StorageIO io, string szStorageName)
    {
        LoadDocument2(io, szStorageName, false);
    }

    [Obsolete("Use LoadDocument without StorageIO instead.")]
    public void LoadDocument(StorageIO io, string szStorageName, string szUserName, string szPassword)
    {
        LoadDocument(io, szStorageName);
    }

    /// <summary>
    /// Syncs group names, writes the network into the DataSet, then stores the DataSet. Tables
    /// edited directly, such as A_OPRDES or A_GLOBAL, go out with it.
    /// </summary>
    public void SaveDocument(string pathname,
        bool adjustEditSpan = false, bool resetObjId = false, bool resetNodeId = false,
        bool copyNodeNameToGroupBar = false, Encoding? encoding = null)
    {
        // write the structures in memory to the DataSet
        CorrectGroupNameAndDescription(copyNodeNameToGroupBar);
        // Runs after CorrectGroupNameAndDescription, so the synced node and bar names are the ones
        // written.
        NetworkToDataSet.Execute(m_doc, resetObjId, resetNodeId, adjustEditSpan);

        // save the dataset to the file
        KzStorage.SaveDataSet(pathname, m_doc.KZDataSet, encoding);
    }

    public void SaveDocument2(StorageIO io, string szStorageName,
        bool adjustEditSpan = false, bool resetObjId = false, bool resetNodeId = false,
        bool copyNodeNameToGroupBar = false)
    {
        // write the structures in memory to the DataSet
        CorrectGroupNameAndDescription(copyNodeNameToGroupBar);
        NetworkToDataSet.Execute(m_doc, resetObjId, resetNodeId, adjustEditSpan);

        io.SaveDataSet(szStorageName, m_doc.KZDataSet);
    }

    [Obsolete("Use SaveDocument2 instead.")]
    public void SaveDocument(StorageIO io, string szStorageName)
    {
        // The obsolete overloads adjust the edit span, unlike SaveDocument2's default of false.
        SaveDocument2(io, szStorageName, true, false, false, false);
    }

    [Obsolete("Use SaveDocument2 instead.")]
    public void SaveDocument(StorageIO io, string szStorageName, string szUserName, string szPassword,
                                bool bUseExistingStorageForSave, bool bUseExistingTableForSave,
                                bool bResetAllOBJIDs, bool bResetAllNODEIDs, bool bGroupNodeNamePriority)
    {
        SaveDocument2(io, szStorageName, true, bResetAllOBJIDs, bResetAllNODEIDs, bGroupNodeNamePriority);
    }

    /// <summary>
    /// Root nodes stay in place but lose all their children. The calendar cache is dropped, and the
    /// active tree and work pattern return to Tree1 and 0.
    /// </summary>
    private void ClearDocument()
    {
        m_doc.KZDataSet.Clear();
        m_doc.ActivityBars.Clear();
        m_doc.ResourceBars.Clear();
        m_doc.Constraints.Clear();
        foreach (var node in m_doc.RootNodes) node.ClearNodes();
        m_doc.ActiveTreeId = Privozo.Network.TreeId.Tree1;
        m_doc.DefaultWorkPattern = 0;
        m_doc.calendars_ = null;
    }

    /// <summary>
    /// Writes this document's network into its own DataSet first, so the clone reflects unsaved
    /// edits, and the source's tables are changed as a result. The copied DataSet is then rebuilt
    /// into a separate network.
    /// </summary>
    public Privozo.Network.KZDocument CloneDocument()
    {
        NetworkToDataSet.Execute(m_doc, false, false, false);
        var doc = new Privozo.Network.KZDocument
        {
            KZDataSet = m_doc.KZDataSet.Copy()
        };
        DataSetToNetwork.Execute(doc, false);
        doc.LoadDefaultSymbols();
        doc.ActiveTreeId = doc.ReadActiveTreeIdFromDataSet();
        // A temporary command object is created only to reach GetDefaultWorkPattern for the clone.
        doc.DefaultWorkPattern = new KZCommand(doc).GetDefaultWorkPattern();
        return doc;
    }

    internal static void _NewCopyOfNetwork(IEnumerable<Network.ActivityBar> ActivityBars,
        ICollection<Network.ActivityBar> newActivityBars,
        ICollection<Network.Constraint> newConstraints)
    {
        // Both output collections are emptied first, so the result holds only the copies made
        // here.
        newActivityBars.Clear();
        newConstraints.Clear();

        var map_oldabar_to_newabar = new Dictionary<Network.ActivityBar, Network.ActivityBar>();

        // "NewCopyExceptReferenceToConstraints" does not actually create a "new" activity bar
        // but only makes a shallow copy by completely cloning all the fields.
        foreach (var actBar in ActivityBars)
        {
            Privozo.Network.ActivityBar newAbar = Privozo.Network.ActivityBar.NewCopyExceptReferenceToConstraints(actBar);
            newActivityBars.Add(newAbar);
            map_oldabar_to_newabar.Add(actBar, newAbar);
        }

        // A constraint is copied only from its predecessor's list, so each one is copied once, and
        // only when its successor is also in the input set. Example: with A to B and B to C and
        // only A and B given, one constraint is copied.
        foreach (var oldAbar in ActivityBars)
            foreach (var cnst in oldAbar.Constraints)
                if (cnst.Precedence == oldAbar && map_oldabar_to_newabar.ContainsKey(cnst.Subsequent))
                {
                    var newCnst = Network.Constraint.NewCopyExceptReferenceToActivityBars(cnst);
                    newCnst.Attach(
                        map_oldabar_to_newabar[cnst.Precedence],
                        map_oldabar_to_newabar[cnst.Subsequent]);
                    newConstraints.Add(newCnst);
                }
    }

    /// <summary>
    /// Puts the activity into the AbstractBars list of its node in each tree it may join, then does
    /// the same for its resource bars in the resource tree. A missing node is filled in with a
    /// default: the milestone tree's last node, or the last leaf of a view's unsorted group, either
    /// of which is created if needed. Validation, skipped when sanityCheckDisabled is set, throws
    /// for any placement that breaks a rule.
    /// </summary>
    internal void _AttachToTrees(Network.ActivityBar activity, bool sanityCheckDisabled = false)
    {
        // Runs first so the bar's node references are corrected before they are read below.
        activity.CorrectTreeNodeRelations();

        // attach to the activity tree
        for (var iRootId = (int)Network.TREEID.ID_MIN; iRootId <= (int)Network.TREEID.ID_MS; iRootId++)
        {
            var nodeRoot = m_doc.RootNodes[iRootId];
            var idTree = (Network.TREEID)iRootId;

            if (!activity.CanAttachToTreeNode(idTree))
                continue;

            var node = activity.GetTreeNode(idTree);
            if (node == null)
            {
                if (activity.IsGroupBar)
                    throw new KZCommandException("_AttachToTrees : Group bar's node must be given when it was created.");

                // The milestone tree is flat, so a bar without a node goes to the root's last
                // child. A root with no children gets one first.
                if (idTree == Network.TREEID.ID_MS)
                {
                    // Milestone bars attach to the first node of the milestone.
                    // In other words, the section tree has no group node.
                    if (!nodeRoot.HasChild)
                        InsertNode(nodeRoot, 0, false, out _);
                    node = nodeRoot.LastNode;
                }
                else
                {
                    // A task bar without a node goes to the last leaf of the unsorted group, which
                    // gets a leaf when it has none.
                    var nodeUnsortedGroupNode = nodeRoot.LastNode;
                    if (!nodeUnsortedGroupNode.HasChild)
                        InsertNode(nodeUnsortedGroupNode, -1, false, out _);
                    node = nodeUnsortedGroupNode.LastNode;
                }
            }

            // sanity check before assign

            if (!sanityCheckDisabled)
            {
                // A bar on the unsorted group node itself is rejected. The defaults above always
                // pick a leaf below it.
                if (IsUnsortedGroupNode(node, false))
                    throw new KZCommandException(
                        "Any bar can not attach to the unsorted group node.", node, activity);

                if (activity.IsGroupBar)
                {
                    if (idTree == Network.TREEID.ID_MS)
                        throw new KZCommandException(
                            "Group bar can not be attached as a milestone bar.", node, activity);

                    if (idTree == Network.TREEID.ID_RESOURCE)
                    {
                        // In the resource tree, a group bar must sit strictly inside the unsorted
                        // group, not on the unsorted node itself.
                        if (IsUnsortedGroupNode(node, false) || !IsUnsortedGroupNode(node, true))
                            throw new KZCommandException(
                                "Group bar can attach only to a descendant node in the Resource View.", node, activity);
                    }
                    else
                    {
                        // A non-group node that has children is promoted to a group node here. A
                        // childless one can't hold a group bar and throws.
                        if (!IsGroupNode(node))
                        {
                            if (node.HasChild)
                                node.S_STATUS |= Privozo.Network.NODESTATUS.WBSINFO_GROUPNODE;
                            else
                                throw new MisplacedGroupBarException(
                                    "Group bar can attach only to a group node.", node, activity);
                        }

                        if (node.AbstractBars.Count > 0)
                            throw new MultipleGroupBarsException(
                                "Group node can not hold more than one group bar.", node, activity);
                    }
                }
                else if (IsGroupNode(node))
                {
                    throw new KZCommandException(
                        "The bar can not attach to a group node.", node, activity);
                }
            }

            // Add doesn't check for an existing entry, so a bar already listed must be detached
            // first, as MoveBar and the resource-bar methods do.
            activity.SetTreeNode(idTree, node);
            node.AbstractBars.Add(activity);
        }

        // attach to resource tree
        var nodeAncestor = m_doc.RootNodes[(int)Network.TreeId.Resource];
        for (var iResourceBar = 0; iResourceBar < activity.ResourceBars.Count; iResourceBar++)
        {
            var rBar = activity.ResourceBars[iResourceBar];
            // Resource bars keep their node under the ID_MIN slot.
            var node = rBar.GetTreeNode(Network.TREEID.ID_MIN);
            if (node == null)
            {
                // A resource bar without a node goes under the top-level resource node whose code
                // matches its S_RES_CODE, on its first row, or on a new row when the group has
                // none.
                var groupNode = nodeAncestor.Nodes.FirstOrDefault(child => child.S_CODE == rBar.S_RES_CODE);
                if (groupNode == null)
                    throw new KZCommandException($"Resource Group for {rBar.S_RES_CODE} is not found.");
                if (!IsGroupNode(groupNode))
                    throw new KZCommandException($"Resource Group for {rBar.S_RES_CODE} is not found.");
                if (!groupNode.HasChild)
                    InsertNode(groupNode, -1, false, out node);
                else
                    node = groupNode.Nodes[0];
            }

            // Checked even when sanityCheckDisabled is set.
            if (IsGroupNode(node))
                throw new KZCommandException("Resource bar can not attach to a group node.");
            if (IsUnsortedGroupNode(node, true))
                throw new KZCommandException("Resource bar can not attach to a unsorted group node.");

            rBar.SetTreeNode(Network.TREEID.ID_MIN, node);
            node.AbstractBars.Add(rBar);
        }
    }

    /// <summary>
    /// Removes the activity and each of its resource bars from the node lists they appear in. The
    /// bars keep their own node references, so _AttachToTrees can put them back at the same nodes.
    /// </summary>
    internal void _DetachFromTrees(Network.ActivityBar activity)
    {
        var ABars = new List<Network.AbstractBar>();
        ABars.Add(activity);
        // Only trees each bar may join, and nodes it actually holds, are looked at, so missing
        // nodes are skipped rather than dereferenced.
        foreach (var bar in ABars.Concat(activity.ResourceBars))
            foreach (var node in Network.KZDocument.TreeIds
                         .Where(bar.CanAttachToTreeNode)
                         .Select(bar.GetTreeNode)
                         .Where(node => node != null))
                node.AbstractBars.Remove(bar);
    }

    // Function    : bool InsertNode
    // Description : this function insert a new node under the specified node
    // Parameters  : nodeParent - the destination node. A new node will be inserted here.
    //                            the destination has to be group node or it has to have no child.
    //                            and also have to be a node in the current document
    //               nIndex - the position to insert
    //               nodeDestination - a new node。Ifyou give NULL, this function creates a new node
    //                                  automatically with default attribute.
    //               bInsertAsGroupNode - true    : insert as group node. insert as "group nodes".
    //                                    false   : insert as leaf node.  the difference is in follows.
    //                                              node for resource tree. this parameter is ignored for resource tree.
    //                                              node for milestone tree. insert only to the parent has no child.
    //                                              other nodes. insert only into the group node.
    public bool InsertNode(Network.KzTreeNode nodeParent, int nIndex, bool bInsertAsGroupNode,
        out Network.KzTreeNode newCreatedNode, bool bCheckOnly = false)
    {
        newCreatedNode = null;
        // Normalizes nIndex as well as checking it. At a view root the index is clamped so the new
        // node lands before the unsorted group, and out-of-range values append elsewhere.
        if (!_CorrectIndexOfInsertPosition(nodeParent, ref nIndex, bInsertAsGroupNode))
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("InsertNode : Invalid Parameter.");
        }

        if (bCheckOnly)
            return true;

        // create a new node and insert it at a specified position
        newCreatedNode = InsertNodeInternal(nodeParent, nIndex, m_doc.TreeNodeFactory);

        // Only group nodes get the group flag, GroupOption and the read-only fields. A leaf keeps
        // whatever status the node factory gave it.
        if (bInsertAsGroupNode)
        {
            newCreatedNode.S_STATUS = Network.NODESTATUS.WBSINFO_GROUPNODE;
            GroupOption.ApplyTo(newCreatedNode);
            if (setreadonlyfields)
                m_doc.SetTrdefReadOnlyFields(newCreatedNode);
        }
        return true;
    }

    public Network.KzTreeNode InsertNode(Network.KzTreeNode parent, int nIndex = -1, bool bInsertAsGroupNode = true)
    {
        // With bCheckOnly false, the inner call throws on an invalid position, so a failure shows
        // up as an exception.
        return InsertNode(parent, nIndex, bInsertAsGroupNode, out var newNode) ? newNode : null;
    }

    public Network.KzTreeNode InsertGroupNode(Network.KzTreeNode parent, int nIndex = -1)
    {
        return InsertNode(parent, nIndex, true);
    }

    public Network.KzTreeNode InsertLeafNode(Network.KzTreeNode parent, int index = -1)
    {
        return InsertNode(parent, index, false);
    }

    public bool RemoveNode(Network.KzTreeNode node, bool bCheckOnly)
    {
        return RemoveNode(node, bCheckOnly, false);
    }

    /// <summary>
    /// Rules by tree: a root can never be removed, resource masters (the root's direct children)
    /// can't be removed, a view tree's unsorted group can't be removed, and the milestone tree gets
    /// a fresh node whenever its last one is removed. With undoable set, bars are only detached so
    /// ReattachNode can restore them; otherwise they are deleted.
    /// </summary>
    public bool RemoveNode(Network.KzTreeNode node, bool bCheckOnly, bool undoable)
    {
        var treeIdNode = GetTreeID(node);

        // set the root
        var nodeRoot = m_doc.RootNodes[(int)treeIdNode];

        // cannot remove the root node
        if (node == nodeRoot)
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("RemoveNode : cannot delete the root node.");
        }

        // resource tree
        if (treeIdNode == Network.TREEID.ID_RESOURCE)
        {
            if (node.Parent == nodeRoot)
            {
                // cannot remove titles of resource master
                if (bCheckOnly)
                    return false;
                throw new KZCommandException("RemoveNode : cannot delete resource master.");
            }

            if (bCheckOnly)
                return true;
            RemoveOrDetachNode(node, undoable);
            return true;
        }

        // milestome tree
        if (treeIdNode == Network.TREEID.ID_MS)
        {
            if (bCheckOnly)
                return true;
            RemoveOrDetachNode(node, undoable);
            // The replacement node is made with InsertNodeInternal, so it has no group flag, as
            // the milestone tree expects.
            if (!nodeRoot.HasChild)
                InsertNodeInternal(nodeRoot, -1, m_doc.TreeNodeFactory);
            return true;
        }

        // other trees
        if (node == nodeRoot.LastNode)
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("RemoveNode : cannot delete the unsorted group node.");
        }
        else
        {
            if (bCheckOnly)
                return true;
            RemoveOrDetachNode(node, undoable);
            return true;
        }
    }

    public void ReorderChildNodes(Privozo.Network.KzTreeNode node, IEnumerable<Privozo.Network.KzTreeNode> childNodes)
    {
        node.ReorderChildNodesTo(childNodes);
    }

    /// <summary>
    /// The undoable path keeps the bars and constraints for restoring later. The other path deletes
    /// the bars and the subtree for good.
    /// </summary>
    private void RemoveOrDetachNode(Network.KzTreeNode node, bool undoable)
    {
        if (undoable)
        {
            DetachActivities(node);
            node.Remove();
        }
        else
        {
            _RemoveNode(node);
        }
    }

    // Function    : void DetachNodeInternal
    // Description : Detaches the specifed node from the parent.
    // Usage       : Undo/Redo friendly interface. This is paired method of AttachNodeInternal().
    //               Does not observe the application rules.
    // Caution     : This does not detach the activity bars attached to the node.
    //               You must care the activity bars before this call.
    public static void DetachNodeInternal(Network.KzTreeNode node)
    {
        node.Remove();
    }

    // Function    : void AttachNodeInternal
    // Description : Attaches the specifed node at the specified position of the parent.
    //               If the index is out of range, a behaviour is the same as AddNode()'s.
    // Usage       : Undo/Redo friendly interface. This is paired method of DetachNodeInternal().
    //               Does not observe the application rules.
    // Caution     : This does not attach the activity bars detached from the node.
    //               You must care the activity bars before this call.
    // Parameters  : node - specifies the node to insert
    //               parent - specifies the destination node
    //               index  - specifies the position also. -1 means "insert as the last node".
    public static void AttachNodeInternal(Network.KzTreeNode node, Network.KzTreeNode parent, int index)
    {
        parent.InsertNodeAt(index, node);
    }

    /// <summary>
    /// Undo helper paired with DetachActivities: it walks children first, then reattaches each
    /// bar's activity to the document lists. Nodes must already be back in the tree, since node
    /// lists aren't touched.
    /// </summary>
    public void ReattachNode(Network.KzTreeNode node)
    {
        foreach (Network.KzTreeNode child in node.Nodes)
            ReattachNode(child);
        foreach (var bar in node.AbstractBars)
            ReattachActivityBar(bar.GetActivityBar());
    }

    /// <summary>
    /// Checks every rule before changing anything, so with bCheckOnly a false result or an
    /// exception leaves the tree untouched. Example at the root of a view tree [A, B, U]: moving A
    /// with iIndex -1 leaves [B, U] after removal, the index becomes 2, is clamped to 1, and gives
    /// [B, A, U], still before the unsorted group.
    /// </summary>
    public bool MoveNode(Network.KzTreeNode nodeToMove, Network.KzTreeNode nodeNewParent, int iIndex,
        bool bCheckOnly)
    {
        var treeidToMove = GetTreeID(nodeToMove);
        var treeidNewParent = GetTreeID(nodeNewParent);

        var nodeRoot = m_doc.RootNodes[(int)treeidToMove];

        //
        // Permission check
        //
        if (treeidToMove != treeidNewParent)
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("MoveNode : Destination must be in the same tree.");
        }

        if (nodeToMove.Parent == null) // the root node
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("MoveNode : The root node can not move.");
        }

        if (nodeNewParent != nodeRoot)
        {
            if (!IsGroupNode(nodeNewParent))
            {
                if (bCheckOnly)
                    return false;
                throw new KZCommandException("MoveNode : Destination must be a group node.");
            }
        }

        // Uses the inclusive ancestor test, so moving a node under itself is refused too.
        if (IsNodeAncestorOf(nodeToMove, nodeNewParent))
        {
            if (bCheckOnly)
                return false;
            throw new KZCommandException("MoveNode : Destination should not be a descendant.");
        }

        // Only a check-only call refuses an index past the root's last child. A real move goes on
        // and the index is clamped below.
        if (nodeNewParent == nodeRoot)
        {
            if (iIndex > nodeRoot.NodesCount - 1)
            {
                if (bCheckOnly)
                    return false;
            }
        }
        // In the resource tree, only leaf rows move, and only among siblings under their own
        // master. A master's position follows the A_RDEF table.
        if (treeidToMove == Network.TREEID.ID_RESOURCE)
        {
            if (IsUnsortedGroupNode(nodeToMove, false))
            {
                if (bCheckOnly)
                    return false;
                throw new KZCommandException("MoveNode : The unsorted-group node can not move.");
            }

            if (IsGroupNode(nodeToMove))
            {
                if (bCheckOnly)
                    return false;
                throw new KZCommandException(
                    "MoveNode : The group node can not move. The order of resources depends on the order of A_RDEF table.");
            }

            if (nodeToMove.Parent != nodeNewParent)
            {
                if (bCheckOnly)
                    return false;
                throw new KZCommandException(
                    "MoveNode : Nodes in the resource view can not change their parent.");
            }
        }
        else if (treeidToMove != Network.TREEID.ID_MS)
        {
            if (IsUnsortedGroupNode(nodeToMove, false))
            {
                if (bCheckOnly)
                    return false;
                throw new KZCommandException("MoveNode : The unsorted-group node can not move.");
            }

            // group nodes cannot move into the unsorted-group
            if (IsGroupNode(nodeToMove))
            {
                // Group nodes can't enter the unsorted group or any node inside it, though leaves
                // can.
                if (IsUnsortedGroupNode(nodeNewParent, true))
                {
                    if (bCheckOnly)
                        return false;
                    throw new KZCommandException("MoveNode : The unsorted-group node can not move.");
                }
            }
        }

        if (bCheckOnly)
            return true;

        //
        // Detach the nodeToMove
        //
        nodeToMove.Parent.RemoveNode(nodeToMove);


        //
        // insert it to a new position
        //
        if (iIndex < 0 || iIndex > nodeNewParent.NodesCount)
            iIndex = nodeNewParent.NodesCount;

        // Outside the milestone tree, a root index at or past the end is pulled back one place so
        // the unsorted group stays last.
        if (treeidToMove != Network.TREEID.ID_MS && nodeNewParent == nodeRoot &&
            iIndex >= nodeNewParent.NodesCount)
            iIndex = nodeNewParent.NodesCount - 1;


        MoveNodeInternal(nodeToMove, nodeNewParent, iIndex);

        return true;
    }

    // Function		: bool MoveNodeInternal
    // Description  : Moves the specifed node to another parent.
    //				If the index is out of range, a behaviour is the same as AddNode()'s.
    // Usage		: Undo/Redo friendly interface.
    //				Does not observe the application rules.
    // Caution		: This method dose not check the node insertion is valid or not, 
    //				So you should check it precceedingly.
    //				This does not actually work as a checker for insertion.
    //					Detach the node before call this function.
    // Parameters	: nodeToMove - a node to be moved. This node detached before call. and
    //					inserted to the destination.
    //				  nodeNewParent - specifies the destination node
    //				  iIndex  - specifies the position also. -1 means "insert as the last node".
    public static void MoveNodeInternal(Network.KzTreeNode nodeToMove, Network.KzTreeNode nodeNewParent, int iIndex)
    {
        // An index equal to NodesCount also appends, through AddNode.
        if (iIndex >= 0 && iIndex < nodeNewParent.NodesCount)
            nodeNewParent.InsertNodeAt(iIndex, nodeToMove);
        else
            nodeNewParent.AddNode(nodeToMove);
    }

    // Function    : bool _CorrectIndexOfInsertPosition( Network.KzTreeNode* nodeParent, int& nIndex, bool bForGroupNodeInsert )
    // Description : this function checks and correct an insert index of the specified parent.
    // Parameters  : nodeParent   - the parent node when InsertNode is called.
    //               bForGrupNode - specifies wether the index is corrected to fit a group node.
    internal bool _CorrectIndexOfInsertPosition(Network.KzTreeNode nodeParent, ref int nIndex,
        Network.KzTreeNode nodeAboutToInsert)
    {
        // Picks the group or leaf rules from the node that is about to be inserted.
        if (IsGroupNode(nodeAboutToInsert))
            return _CorrectIndexOfInsertPosition(nodeParent, ref nIndex, true);

        return _CorrectIndexOfInsertPosition(nodeParent, ref nIndex, false);
    }

    /// <summary>
    /// Returns false when no node of the requested kind may be placed under nodeParent, and
    /// otherwise clamps nIndex into range. The parent must be a group node. The milestone tree
    /// allows only leaves under its root. The resource tree allows only leaves under masters,
    /// meaning nodes exactly one level below the root. Under a view root, an out-of-range index
    /// becomes NodesCount minus 1; with three children, -1 becomes 2, placing the new node just
    /// before the unsorted group.
    /// </summary>
    internal bool _CorrectIndexOfInsertPosition(Network.KzTreeNode nodeParent, ref int nIndex,
        bool bForGroupNodeInsert)
    {
        var treeidParent = GetTreeID(nodeParent);

        if (!IsGroupNode(nodeParent))
            return false;

        if (treeidParent == Network.TREEID.ID_MS)
        {
            // the resource node cannot have a milestone bar.
            if (nodeParent.Parent != null) return false;

            // milestone tree's node has no group node.
            if (bForGroupNodeInsert) return false;

            if (nIndex < 0 || nIndex > nodeParent.NodesCount)
                nIndex = nodeParent.NodesCount;
            return true;

        }

        if (treeidParent == Network.TREEID.ID_RESOURCE)
        {
            // sectional node or real activity can have no child.
            if (nodeParent.Parent == null || nodeParent.Parent.Parent != null)
                return false;

            // resource tree has no goup node.
            if (bForGroupNodeInsert)
                return false;

            if (nIndex < 0 || nIndex > nodeParent.NodesCount)
                nIndex = nodeParent.NodesCount;

            return true;
        }

        // tree
        if (nodeParent.Parent == null)
        {
            // root node of wbs tree
            if (nIndex < 0 || nIndex > nodeParent.NodesCount - 1)
                nIndex = nodeParent.NodesCount - 1;
        }
        else if (nodeParent.Parent.Parent == null && nodeParent.Parent.LastNode == nodeParent)
        {
            // nodeParent is unsorted-group node
            if (bForGroupNodeInsert)
                return false;

            // The unsorted group takes only leaves, but any index there is accepted and clamped.
            if (nIndex < 0 || nIndex > nodeParent.NodesCount)
                nIndex = nodeParent.NodesCount;
        }
        else if (nIndex < 0 || nIndex > nodeParent.NodesCount)
        {
            nIndex = nodeParent.NodesCount;
        }

        return true;
    }

    // Function    : Network.KzTreeNode InsertNodeInternal.
    // Description : Creates a new node and inserts at the specified position under the specified node.
    // Usage       : Undo/Redo friendly interface. This is paired method of RemoveNodeInternal().
    //               Does not observe the application rules.
    // Caution     : Does not attach activities to the new node automatically.
    public static Network.KzTreeNode InsertNodeInternal(Network.KzTreeNode nodeParent, int nIndex,
        Network.TreeNodeFactory treeNodeFactory)
    {
        // Any out-of-range index, including -1 and NodesCount, appends. No rules are checked and
        // no status is set beyond the factory's.
        var node = treeNodeFactory.CreateTreeNode();
        if (nIndex < 0 || nIndex >= nodeParent.NodesCount)
            nodeParent.AddNode(node);
        else
            nodeParent.InsertNodeAt(nIndex, node);
        return node;
    }

    // Function    : void _RemoveNode
    // Description : Remove a specified node and its children. The activity bars are also removed.
    // Caution     : This method cannot perform "undo". On "undo" only the node remains while the
    //               activity bars are not restored.
    //               The activities should be detached to recover them on undo. Use DetachActivity()
    private void _RemoveNode(Privozo.Network.KzTreeNode node)
    {
        // Children are removed from the last one backwards through recursion, so the whole subtree
        // goes before this node.
        while (node.HasChild)
            _RemoveNode(node.LastNode);

        // DeleteActivityBar detaches the activity from every node, which shrinks this list, so the
        // loop ends. A resource bar here deletes its whole activity.
        while (node.AbstractBars.Any())
        {
            var aBar = node.AbstractBars.First();
            DeleteActivityBar(aBar.GetActivityBar());
        }

        node.Remove();
    }

    /// <summary>
    /// Detaches every activity in the subtree from the document lists but leaves the node lists
    /// untouched, so the removed node still holds its bars for ReattachNode.
    /// </summary>
    private void DetachActivities(Privozo.Network.KzTreeNode node)
    {
        foreach (var childNode in node.Nodes)
            DetachActivities(childNode);

        foreach (var bar in node.AbstractBars)
            DetachActivityBar(bar.GetActivityBar());
    }

    // Function    : static void _EnsureNodes( Network.KZDocument& doc )
    // Description : Makes sure the tree has minimum nodes. Also the root nodes are adjusted.
    // Parameters  : doc - for its definition of resource tree
    internal static void _EnsureNodes(Network.KZDocument doc, Network.TreeId treeId)
    {
        // Brings a tree to its minimum shape after loading. The root always becomes a hidden group
        // node, and the rest of the work depends on the tree's kind.
        var root = doc.GetRootNode(treeId);
        root.S_STATUS = Network.NODESTATUS.WBSINFO_GROUPNODE | Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;

        switch (treeId)
        {
            case TreeId.Resource:
                EnsureResourceNodes(root, doc);
                break;
            case TreeId.Milestone:
                EnsureMilestoneNodes(root, doc.TreeNodeFactory);
                break;
            default:
                EnsureViewNodes(root, doc.TreeNodeFactory);
                break;
        }
    }

    private static void EnsureResourceNodes(KzTreeNode root, Privozo.Network.KZDocument doc)
    {
        // Ensures there is a blank-code master at the end to serve as the resource tree's unsorted
        // group, gives every master at least one leaf, and adds missing masters for resources in
        // the definitions.
        if (!root.HasChild)
        {
            var newnode = doc.CreateTreeNode();
            root.AddNode(newnode);
        }

        var lastMaster = root.LastNode;
        var lastCode = lastMaster.S_CODE;
        // A last master that has a code is a real resource, so a blank master is appended after
        // it.
        if (lastCode != null && lastCode.Length > 0)
        {
            lastMaster = doc.CreateTreeNode();
            root.AddNode(lastMaster);
        }

        var resources = doc.GetResources();
        foreach (var node in root.Nodes)
        {
            if (!node.HasChild)
            {
                var child = doc.CreateTreeNode();
                node.AddNode(child);
            }

            // remove invalid status
            node.S_STATUS =
                node.S_STATUS & Network.NODESTATUS.WBSINFO_DEAD |
                Network.NODESTATUS.WBSINFO_GROUPNODE |
                Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;

            // Resources that already have a master are removed from the list, so only missing ones
            // get new nodes below.
            var code = node.S_CODE;
            if (code != null && code.Length > 0)
            {
                resources.RemoveAll(r => r.Code == code);
            }
        }

        foreach (var rsrc in resources)
        {
            var groupNode = doc.CreateTreeNode();
            groupNode.S_STATUS =
                Network.NODESTATUS.WBSINFO_GROUPNODE |
                Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
            groupNode.S_CODE = rsrc.Code;
            groupNode.S_DES = rsrc.Name;
            // Inserted before the last child, so the blank unsorted master stays at the end.
            root.InsertNodeAt(root.NodesCount - 1, groupNode);

            var leafNode = doc.CreateTreeNode();
            groupNode.AddNode(leafNode);
        }

        // set node attributes related to resource ability
        NODEPOSITION pos = default;
        // The walk skips the root, so every master and leaf loses the four property permit and
        // forbid bits.
        var resNode = FirstNode(root, -1, ref pos);
        while (resNode != null)
        {
            resNode.S_STATUS &=
                ~(Network.NODESTATUS.WBSINFO_FORBID_SELF_PROPERTY |
                  Network.NODESTATUS.WBSINFO_PERMIT_SELF_PROPERTY |
                  Network.NODESTATUS.WBSINFO_FORBID_DESCENDANT_PROPERTY |
                  Network.NODESTATUS.WBSINFO_PERMIT_DESCENDANT_PROPERTY);
            resNode = NextNode(ref pos);
        }
    }

    private static void EnsureMilestoneNodes(KzTreeNode root, Network.TreeNodeFactory treeNodeFactory)
    {
        if (!root.HasChild)
        {
            var leaf = treeNodeFactory.CreateTreeNode();
            root.AddNode(leaf);
        }

        NODEPOSITION pos = default;
        var node = FirstNode(root, -1, ref pos);
        while (node != null)
        {
            // The milestone tree is flat: the group flag is removed from every node below the
            // root, while the root keeps the flags that _EnsureNodes set.
            node.S_STATUS &= ~Network.NODESTATUS.WBSINFO_GROUPNODE;
            node = NextNode(ref pos);
        }
    }

    private static void EnsureViewNodes(KzTreeNode root, Network.TreeNodeFactory treeNodeFactory)
    {
        if (!root.HasChild)
        {
            var unsorted = treeNodeFactory.CreateTreeNode();
            root.AddNode(unsorted);
        }

        // The root's last child must be a group without sub-groups to act as the unsorted group.
        // If it has sub-groups, a new empty unsorted group is appended after it.
        if (root.LastNode.HasSubGroup)
        {
            var lastFolder = treeNodeFactory.CreateTreeNode();
            lastFolder.S_STATUS = Network.NODESTATUS.WBSINFO_GROUPNODE | Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
            root.AddNode(lastFolder);
        }
        else
        {
            root.LastNode.S_STATUS |= Network.NODESTATUS.WBSINFO_GROUPNODE | Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
        }

        NODEPOSITION pos = default;
        var node = FirstNode(root, -1, ref pos);
        while (node != null)
        {
            // Any node with children gets the group flag, so a loaded leaf that holds child nodes
            // becomes a group.
            if (node.HasChild)
                node.S_STATUS |= Network.NODESTATUS.WBSINFO_GROUPNODE;
            node = NextNode(ref pos);
        }
    }

    /// <summary>
    /// Computes, for every node, the span from the earliest early start to the latest early finish
    /// of the task bars below it, skipping the unsorted group. That span is then written to the
    /// node's group bar, or to a bar from groupBarCreator when there is none. Example: child spans
    /// 08:00 to 10:00 and 09:00 to 12:00 give 08:00 to 12:00, with S_DU 240.
    /// </summary>
    public void RollUpGroupBars(Privozo.Network.KzTreeNode node,
        Func<Privozo.Network.KzTreeNode, Privozo.Network.ActivityBar>? groupBarCreator = null)
    {
        // Without a creator, nodes that have no group bar are left without one.
        groupBarCreator ??= _ => null;

        // The first lambda seeds an empty span, the second folds in a task bar's span, the third
        // folds in a child's span, and the fourth writes the result to the node's group bar.
        node.RollUpNodesByTaskBars<DateTime[]>(
            () => null,
            (DateTime[]? accum, Privozo.Network.ActivityBar aBar) =>
            {
                // A bar whose start and finish both hold the default value adds nothing, so
                // unscheduled bars don't stretch the span.
                if (aBar.S_ES[0] == default && aBar.S_EF[0] == default)
                    return accum;

                if (accum == null)
                    return [aBar.S_ES[0], aBar.S_EF[0]];

                if (accum[0] > aBar.S_ES[0]) accum[0] = aBar.S_ES[0];
                if (accum[1] < aBar.S_EF[0]) accum[1] = aBar.S_EF[0];

                return accum;
            },
            (DateTime[]? accum, DateTime[]? childSpan) =>
            {
                if (childSpan != null)
                {
                    if (accum == null)
                        return [childSpan[0], childSpan[1]];

                    if (accum[0] > childSpan[0]) accum[0] = childSpan[0];
                    if (accum[1] < childSpan[1]) accum[1] = childSpan[1];
                }

                return accum;
            },
            n => !(IsUnsortedGroupNode(n, true)),
            (n, agg) =>
            {
                // The root is no stored node, so a group bar there could not be saved.
                if (agg != null && n.Parent != null)
                {
                    var gABar = n.AbstractBars
                                    .OfType<Privozo.Network.ActivityBar>()
                                    .FirstOrDefault(bar => bar.IsGroupBar)
                                ?? groupBarCreator(n);

                    if (gABar != null)
                    {
                        gABar.S_ES[0] = agg[0];
                        gABar.S_EF[0] = agg[1];
                        // The span is converted to whole minutes, and the cast drops any fraction.
                        gABar.S_DU = (int)(gABar.S_EF[0] - gABar.S_ES[0]).TotalMinutes;
                    }
                }
            });
    }

    /// <summary>
    /// Passing CreateGroupBar as the creator means a node that breaks its rules, such as a
    /// non-group node, throws during the roll-up.
    /// </summary>
    public void RollUpGroupBars(Privozo.Network.KzTreeNode node, bool createIfNotExisted)
    {
        RollUpGroupBars(node, createIfNotExisted ? CreateGroupBar : null);
    }

    // Function    : Network.KzTreeNode* FirstNode(Network.KzTreeNode nodeVirtualRoot, int iMaxDepth)
    // Description : Returns the first node under the specified virtual root. The virtual root is not returned.
    // Example     : for( pos = nodeVirtualRoot; pos != NULL; pos = NextNode( pos, nodeVirtualRoot ) )
    // Parameters  : nodeVirtualRoot - the starting node
    //               iMaxDepth       - limitation of depth. the default value is -1 which means no limitation.
    //               pos             - must be set to nodeVirtualRoots. When the function is executed, 
    //                                 pos points to nodeVirtualRoot first. and then the function returns
    //                                 nodeVirtualRoot->LastChild(). So, pos is not needed when you
    //                                 call this function in the form of FirstNode( nodeVirtualRoot ).
    public static Privozo.Network.KzTreeNode FirstNode(Network.KzTreeNode nodeVirtualRoot, int iMaxDepth,
        ref NODEPOSITION pos)
    {
        // Pre-order walk that starts at the virtual root and returns its first descendant.
        // Example: for R with children A (holding A1) and B, the calls yield A, A1, B, then null.
        // With iMaxDepth 1 they yield A, B.
        pos.nodeVirtualRoot = nodeVirtualRoot;
        pos.nodeCurrent = nodeVirtualRoot;
        pos.iDepth = 0;
        pos.iMaxDepth = iMaxDepth;
        return _NextNode(ref pos);
    }

    public static Network.KzTreeNode FirstNode(Network.KzTreeNode nodeVirtualRoot, int iMaxDepth,
        bool bReturnRootNodeAsFirst, ref NODEPOSITION pos)
    {
        pos.nodeVirtualRoot = nodeVirtualRoot;
        pos.nodeCurrent = nodeVirtualRoot;
        pos.iDepth = 0;
        pos.iMaxDepth = iMaxDepth;
        pos.bReturnRoot = bReturnRootNodeAsFirst;

        // With bReturnRootNodeAsFirst, the root is returned first, and the next call descends into
        // it as usual.
        if (bReturnRootNodeAsFirst)
            return nodeVirtualRoot;
        return _NextNode(ref pos);
    }

    public static Privozo.Network.KzTreeNode NextNode(ref NODEPOSITION pos)
    {
        return _NextNode(ref pos);
    }

    public static Privozo.Network.KzTreeNode NextNode(ref NODEPOSITION pos, bool bSkipChildren)
    {
        if (bSkipChildren)
            return _NextNodeWithSkipChildren(ref pos);
        return _NextNode(ref pos);
    }

    private static Network.KzTreeNode _NextNode(ref NODEPOSITION pos)
    {
        if (pos.nodeCurrent == null)
            return null;
        if (pos.nodeVirtualRoot == null)
            return null;

        // Descends into the first child when the depth limit allows. Otherwise it moves to the
        // next sibling, or climbs until an ancestor has one, and stops at the virtual root.
        if (pos.nodeCurrent.HasChild)
            if (pos.iDepth < pos.iMaxDepth || pos.iMaxDepth < 0)
            {
                pos.nodeCurrent = pos.nodeCurrent.FirstNode;
                ++pos.iDepth;
                return pos.nodeCurrent;
            }

        // A virtual root with no children, or at the depth limit, ends the walk at once.
        if (pos.nodeCurrent == pos.nodeVirtualRoot)
        {
            pos.nodeCurrent = null;
            return pos.nodeCurrent;
        }


        if (!pos.nodeCurrent.IsLastNode)
        {
            pos.nodeCurrent = pos.nodeCurrent.NextNode;
            return pos.nodeCurrent;
        }

        // the node has no siblings
        do
        {
            // step up a parent
            pos.nodeCurrent = pos.nodeCurrent.Parent;
            --pos.iDepth;
            if (pos.nodeCurrent == pos.nodeVirtualRoot)
            {
                pos.nodeCurrent = null;
                return pos.nodeCurrent;
            }
        } while (pos.nodeCurrent.IsLastNode);

        // return parent's next sibling
        pos.nodeCurrent = pos.nodeCurrent.NextNode;
        return pos.nodeCurrent;
    }

    /// <summary>
    /// Same as _NextNode without the descent step, so the current node's whole subtree is skipped.
    /// </summary>
    public static Network.KzTreeNode _NextNodeWithSkipChildren(ref NODEPOSITION pos)
    {
        if (pos.nodeCurrent == null)
            return null;
        if (pos.nodeVirtualRoot == null)
            return null;

        if (pos.nodeCurrent == pos.nodeVirtualRoot)
        {
            pos.nodeCurrent = null;
            return pos.nodeCurrent;
        }


        if (!pos.nodeCurrent.IsLastNode)
        {
            pos.nodeCurrent = pos.nodeCurrent.NextNode;
            return pos.nodeCurrent;
        }

        // the node has no siblings
        do
        {
            // step up a parent
            pos.nodeCurrent = pos.nodeCurrent.Parent;
            --pos.iDepth;
            if (pos.nodeCurrent == pos.nodeVirtualRoot)
            {
                pos.nodeCurrent = null;
                return pos.nodeCurrent;
            }
        } while (pos.nodeCurrent.IsLastNode);

        // return parent's next sibling
        pos.nodeCurrent = pos.nodeCurrent.NextNode;
        return pos.nodeCurrent;
    }

    public static Network.KzTreeNode LastNode(Network.KzTreeNode nodeVirtualRoot, int iMaxDepth, ref NODEPOSITION pos)
    {
        return LastNode(nodeVirtualRoot, iMaxDepth, false, ref pos);
    }

    public static Network.KzTreeNode LastNode(Network.KzTreeNode nodeVirtualRoot, int iMaxDepth,
        bool bReturnRootNodeAtEnd, ref NODEPOSITION pos)
    {
        pos.nodeVirtualRoot = nodeVirtualRoot;
        pos.nodeCurrent = nodeVirtualRoot;
        pos.iDepth = 0;
        pos.iMaxDepth = iMaxDepth;
        pos.bReturnRoot = bReturnRootNodeAtEnd;

        // Walks down the last children within the depth limit, giving the node that a pre-order
        // walk would visit last, where PrevNode can start.
        while (pos.nodeCurrent.HasChild && (pos.iDepth < pos.iMaxDepth || pos.iMaxDepth < 0))
        {
            pos.nodeCurrent = pos.nodeCurrent.LastNode;
            ++pos.iDepth;
        }


        // A childless root yields null unless bReturnRoot asks for the root itself.
        if (pos.nodeCurrent == pos.nodeVirtualRoot)
        {
            if (pos.bReturnRoot)
                return pos.nodeCurrent;
            pos.nodeCurrent = null;
            return null;
        }

        return pos.nodeCurrent;
    }

    public static Network.KzTreeNode PrevNode(ref NODEPOSITION pos)
    {
        return _PrevNode(ref pos);
    }

    private static Network.KzTreeNode _PrevNode(ref NODEPOSITION pos)
    {
        if (pos.nodeCurrent == null)
            return null;
        if (pos.nodeVirtualRoot == null)
            return null;

        if (pos.nodeCurrent == pos.nodeVirtualRoot)
        {
            pos.nodeCurrent = null;
            return null;
        }


        // The previous sibling's deepest last descendant is the node just before in pre-order, so
        // the walk runs backwards through the same order.
        if (!pos.nodeCurrent.IsFirstNode)
        {
            pos.nodeCurrent = pos.nodeCurrent.PrevNode;
            while (pos.nodeCurrent.HasChild && (pos.iDepth < pos.iMaxDepth || pos.iMaxDepth < 0))
            {
                pos.nodeCurrent = pos.nodeCurrent.LastNode;
                ++pos.iDepth;
            }

            return pos.nodeCurrent;
        }

        // On reaching a child of the virtual root, the walk ends unless bReturnRoot asks for the
        // root itself.
        if (pos.nodeCurrent.Parent == pos.nodeVirtualRoot)
        {
            if (pos.bReturnRoot)
            {
                pos.nodeCurrent = pos.nodeCurrent.Parent;
                return pos.nodeCurrent;
            }
            pos.nodeCurrent = null;
            return null;
        }
        pos.nodeCurrent = pos.nodeCurrent.Parent;
        --pos.iDepth;
        return pos.nodeCurrent;
    }

    [Obsolete("string を引数に取るオーバーロードを使用してください。")]
    public DataRow InsertNewResourceMaster(UPString szNewCODE, string szDescription, int iIndex = -1, int aggForce = 0, string note1 = "")
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        return resourceProcessor.InsertNewResourceMaster(szNewCODE, szDescription, iIndex, aggForce, note1);
    }

    /// <summary>
    /// A null code becomes an empty string before ResourceProcessor sees it.
    /// </summary>
    public DataRow InsertNewResourceMaster(string newCode, string description, int index = -1, int aggForce = 0, string note1 = "")
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        return resourceProcessor.InsertNewResourceMaster(
            new UPString(newCode ?? String.Empty), description, index, aggForce, note1);
    }

    [Obsolete("string を引数に取るオーバーロードを使用してください。")]
    public void RemoveResourceMaster(UPString szCODEToRemove)
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        resourceProcessor.RemoveResourceMaster(szCODEToRemove);
    }

    public void RemoveResourceMaster(string code)
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        resourceProcessor.RemoveResourceMaster(new UPString(code ?? String.Empty));
    }

    ///  Function	: void ChangeResourceCodeOfResourceMaster( Dictionary<UPString, UPString> mapOldCODEToNewCODE )
    ///  Description: this function changes resource codes of resource master
    ///  Parameters	: mapOldCODEToNewCODE - a map between old code and new code
    [Obsolete("string をキー・値に取るオーバーロードを使用してください。")]
    public void ChangeResourceCodeOfResourceMaster(Dictionary<UPString, UPString> mapOldCODEToNewCODE)
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        resourceProcessor.ChangeResourceCodeOfResourceMaster(mapOldCODEToNewCODE);
    }

    public void ChangeResourceCodeOfResourceMaster(IDictionary<string, string> mapOldCodeToNewCode)
    {
        var dictionary = new Dictionary<UPString, UPString>();

        foreach (var kvp in mapOldCodeToNewCode)
        {
            // Indexer assignment, so two source keys mapping to the same code keep the later
            // value. Null keys and values become empty strings.
            dictionary[new UPString(kvp.Key ?? String.Empty)] = new UPString(kvp.Value ?? String.Empty);
        }

        var resourceProcessor = new ResourceProcessor(m_doc);
        resourceProcessor.ChangeResourceCodeOfResourceMaster(dictionary);
    }

    ///  Function	: void RenameResource( UPString& resourceCode, string& name )
    ///  Description: this function renames a resource
    ///  Parameters	: resourceCode - a resource to be renamed
    ///				: name - a new name
    [Obsolete("string を引数に取るオーバーロードを使用してください。")]
    public void RenameResource(UPString resourceCode, string name)
    {
        RenameResourceCore(resourceCode, name);
    }

    public void RenameResource(string resourceCode, string name)
    {
        RenameResourceCore(new UPString(resourceCode ?? String.Empty), name);
    }

    /// <summary>
    /// Updates every A_RDEF row and every top-level resource node with a matching code. The nodes'
    /// display Text isn't changed.
    /// </summary>
    private void RenameResourceCore(UPString resourceCode, string name)
    {
        var resources = m_doc.GetTableRows("A_RDEF");
        foreach (var res in resources.Where(r => Convert.ToString(r["CODE"]) == (string)resourceCode))
        {
            res["DES"] = name;
        }

        var groupNodes = m_doc.GetRootNode(Privozo.Network.TreeId.Resource).Nodes;
        foreach (var groupNode in groupNodes.Where(n => n.S_CODE == resourceCode))
        {
            groupNode.S_DES = name;
        }
    }

    public void UpdateResource(Resource resource)
    {
        var resources = m_doc.GetTableRows("A_RDEF");
        var resMaster = resources.FirstOrDefault(r => Convert.ToString(r["CODE"]) == (string)resource.Code);
        if (resMaster == null)
            throw new KZCommandException($"Unknown Resource(code={resource.Code})");
        // Renames only when the name differs. NOTE1 and AGG_FORCE are written every time.
        if (Convert.ToString(resMaster["DES"]) != resource.Name)
            RenameResourceCore(resource.Code, resource.Name);
        resMaster["NOTE1"] = resource.Note1;
        resMaster["AGG_FORCE"] = resource.AggForce;
    }

    ///  Function	: void ChangeResourceOrderOfResourceMaster( Vector<UPString>& arrayCODE )
    ///  Description: this function changes the order of resources
    ///  Parameters	: arrayNewOrderOfCODEs - a list of resource codes. This parameter must has the same
    ///							 	  number of codes as the source has. And each code must be
    ///								  the in the source list also.
    [Obsolete("string のシーケンスを取るオーバーロードを使用してください。")]
    public void ChangeResourceOrderOfResourceMaster(List<UPString> arrayNewOrderOfCODEs)
    {
        ChangeResourceOrderOfResourceMasterCore(arrayNewOrderOfCODEs);
    }

    public void ChangeResourceOrderOfResourceMaster(IEnumerable<string> newOrderOfCodes)
    {
        ChangeResourceOrderOfResourceMasterCore(newOrderOfCodes.Select(c => new UPString(c ?? String.Empty)).ToList());
    }

    /// <summary>
    /// The new order must be a permutation of the codes in A_RDEF: unknown, repeated or missing
    /// codes throw before any row moves. Rows are then reordered by appending copies and removing
    /// the originals from the front. Example: [X, Y, Z] with the order [Z, X, Y] first gives [X, Y,
    /// Z, Z', X', Y'] and then [Z', X', Y']. The resource tree is finally rebuilt from the table.
    /// </summary>
    private void ChangeResourceOrderOfResourceMasterCore(List<UPString> arrayNewOrderOfCODEs)
    {
        var tableDEF = m_doc.KZDataSet.Tables["A_RDEF"];

        int i;
        Dictionary<UPString, bool> mapCheckedList = new();
        Dictionary<UPString, int> mapIndexOfRDEFList = new();
        UPString szCODE;
        // For a code repeated in the table, only the index of its first row is kept.
        for (i = 0; i < tableDEF.Rows.Count; i++)
        {
            KZConvert.To(out szCODE, tableDEF.Rows[i]["CODE"]);

            if (!mapCheckedList.ContainsKey(szCODE))
            {
                mapCheckedList.Add(szCODE, false);
                mapIndexOfRDEFList.Add(szCODE, i);
            }
        }

        // check we have that same codes both in the source and the new list

        for (i = 0; i < arrayNewOrderOfCODEs.Count; i++)
        {
            szCODE = arrayNewOrderOfCODEs[i];
            if (!mapCheckedList.ContainsKey(szCODE))
                throw new KZCommandException(
                    "ChangeOrderOfResourceMaster : Unknown resource code was found.(Code = " + szCODE + ")");

            if (mapCheckedList[szCODE])
                throw new KZCommandException(
                    "ChangeOrderOfResourceMaster : Duplicate resource code was found.(Code = " + szCODE + ")");

            // Removing and re-adding the key flips the entry to true, marking the code as used.
            mapCheckedList.Remove(szCODE);
            mapCheckedList.Add(szCODE, true);
        }

        foreach (var bChecked in mapCheckedList.Values)
        {
            if (!bChecked)
                throw new KZCommandException("ChangeOrderOfResourceMaster : Lack of the resource code");
        }

        // copy in the new order

        DataRow rowNew;
        for (i = 0; i < arrayNewOrderOfCODEs.Count; i++)
        {
            rowNew = NewCopyOfDataRow(tableDEF, tableDEF.Rows[mapIndexOfRDEFList[arrayNewOrderOfCODEs[i]]]);
            tableDEF.Rows.Add(rowNew);
        }

        // The new rows sit after the originals, so removing index 0 this many times deletes
        // exactly the originals when the table has no repeated codes.
        for (i = 0; i < arrayNewOrderOfCODEs.Count; i++)
            tableDEF.Rows.RemoveAt(0);

        _MergeTREE_RFromA_RDEF();
    }

    public ResourceDefinitionManager GetResourceDefinitionManager()
    {
        return new(m_doc);
    }

    public DataRow GetDataRowOfResourceMaster(UPString szCODE)
    {
        return GetDataRowOfResourceMaster(m_doc, szCODE);
    }

    /// <summary>
    /// Returns the first row whose CODE matches, or null when there is none.
    /// </summary>
    public static DataRow GetDataRowOfResourceMaster(Network.KZDocument doc, UPString szCODE)
    {
        var table = doc.KZDataSet.Tables["A_RDEF"];
        for (var i = 0; i < table.Rows.Count; i++)
        {
            KZConvert.To(out UPString szCurCODE, table.Rows[i]["CODE"]);
            if (szCurCODE == szCODE)
                return table.Rows[i];
        }

        return null;
    }

    protected internal void _MergeTREE_RFromA_RDEF()
    {
        var resourceProcessor = new ResourceProcessor(m_doc);
        resourceProcessor.MergeTREE_RFromA_RDEF();
    }

    /// <summary>
    /// Deferred query: rows are read and converted only when the result is enumerated, and they are
    /// sorted by code text, then by start.
    /// </summary>
    public IEnumerable<ResourceAvailability> GetResourceAvailabilities()
    {
        return Document.GetTableRows("A_AV")
            .Select(row => new ResourceAvailability
            {
                Code = KZConvert.ToUPString(row["S_CODE"]),
                From = Convert.ToDateTime(row["S_DFRA"]),
                To = Convert.ToDateTime(row["S_DTOA"]),
                Quantity = Convert.ToDouble(row["S_QTYA"]),
            })
            .OrderBy(x => x.Code.ToString()).ThenBy(x => x.From);
    }

    /// <summary>
    /// Replaces the whole A_AV table with the given list, so entries not in the list are removed.
    /// </summary>
    public void SetResourceAvailabilities(IEnumerable<ResourceAvailability> list)
    {
        var table = Document.KZDataSet.Tables["A_AV"];
        table.Clear();
        foreach (var item in list)
        {
            var row = table.NewRow();
            row["S_CODE"] = item.Code;
            row["S_DFRA"] = item.From;
            row["S_DTOA"] = item.To;
            row["S_QTYA"] = item.Quantity;
            table.Rows.Add(row);
        }
    }
}
