/*
 * Holds one node of a tree: a parent link, an ordered child list shown to callers read-only, and a
 * set of public data fields that are saved to and loaded from DataRow columns of the same names.
 * The internal methods AddNode, InsertNodeAt, RemoveNode, ClearNodes and ReorderChildNodesTo are
 * the only shown code that changes the child list, and each keeps every child's Index and TreeId
 * in step with where the child sits. Boolean properties read and write single bits of S_STATUS,
 * and the permission checks walk up the Parent chain until they find an explicit flag. The
 * constructor calls SetDefaultValues, which creates the note, show-note and URL arrays that
 * ConvertFrom, CopyTo and the Note properties index into. RollUpNodesByTaskBars folds activity
 * bars up through nested group nodes.
 */
using Privozo.DataType;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Privozo.Network {
  /// <summary>
  /// Represents a wbs tree node.
  /// </summary>
  public class KzTreeNode {
    /// <summary>
    /// Ordered child list. Each child's Index must equal its position here, because PrevNodeOf and
    /// NextNodeOf find neighbours by Index instead of searching the list.
    /// </summary>
    private readonly List<KzTreeNode> _children;
    /// <summary>
    /// Live read-only wrapper over _children, so Nodes shows later changes but callers cannot add
    /// or remove through it. ReorderChildNodesTo checks its argument against both this wrapper and
    /// the list itself.
    /// </summary>
    private readonly ReadOnlyCollection<KzTreeNode> _readOnlyChildren;
    /// <summary>
    /// Backing field for TreeId. The private setter also pushes each new value down to every
    /// descendant.
    /// </summary>
    private TreeId _treeId;

    /// <summary>
    /// _children must exist before TreeId is assigned, because the TreeId setter walks _children.
    /// SetDefaultValues then creates the arrays that the data fields need.
    /// </summary>
    public KzTreeNode() {
      _children = new List<KzTreeNode>();
      _readOnlyChildren = new ReadOnlyCollection<KzTreeNode>(_children);
      IsRoot = false;
      TreeId = TreeId.Unknown;
      Index = 0;
      SetDefaultValues();
    }

    /// <summary>
    /// Flags this node as a root and stamps the tree id on it and all of its current descendants.
    /// The shown code never clears IsRoot again.
    /// </summary>
    public void MarkAsRoot(TreeId treeId) {
      IsRoot = true;
      TreeId = treeId;
    }

    public string Text { get; set; }

    public KzTreeNode Parent { get; set; }

    public IList<KzTreeNode> Nodes { get { return _readOnlyChildren; } }

    public int NodesCount { get { return _children.Count; } }

    public KzTreeNode FirstNode {
      get { return (_children.Count > 0) ? _children[0] : null; }
    }

    public KzTreeNode LastNode {
      get { return (_children.Count > 0) ? _children[_children.Count - 1] : null; }
    }

    /// <summary>
    /// Found by recursing through the parents on every read. A parentless node is 0 and its
    /// grandchild is 2, so each read costs time in proportion to the depth.
    /// </summary>
    public int Level {
      get {
        return (Parent == null) ? 0 : Parent.Level + 1;
      }
    }

    /// <summary>
    /// Position in the parent's child list. A detached node is also 0, the same as a first child,
    /// so this value cannot tell whether a node is attached.
    /// </summary>
    public int Index { get; private set; }

    public bool IsFirstNode { get { return Parent != null && Parent.FirstNode == this; } }

    public bool IsLastNode { get { return Parent != null && Parent.LastNode == this; } }

    /// <summary>
    /// Both neighbour lookups return null for a parentless node and otherwise defer to the parent's
    /// index-based helpers.
    /// </summary>
    public KzTreeNode PrevNode { get { return (Parent != null) ? Parent.PrevNodeOf(this) : null; } }

    public KzTreeNode NextNode { get { return (Parent != null) ? Parent.NextNodeOf(this) : null; } }

    /// <summary>
    /// Reads the node's Index without checking that the node really belongs to this list. Index 0
    /// gives null.
    /// </summary>
    KzTreeNode PrevNodeOf(KzTreeNode node) {
      int i = node.Index;
      return (0 < i) ? _children[i - 1] : null;
    }

    /// <summary>
    /// With 3 children, Index 1 returns _children[2], and Index 2 returns null because 2 &lt; 2
    /// fails.
    /// </summary>
    KzTreeNode NextNodeOf(KzTreeNode node) {
      int i = node.Index;
      return (0 <= i && i < _children.Count - 1) ? _children[i + 1] : null;
    }

    /// <summary>
    /// Detaches the node from any previous parent first, so a node never sits in two child lists. A
    /// node that is already a child here moves to the end. Setting TreeId pushes this tree's id
    /// through the whole moved subtree.
    /// </summary>
    internal void AddNode(KzTreeNode node) {
      node.Remove();
      _children.Add(node);
      node.Parent = this;
      node.TreeId = TreeId;
      node.Index = _children.Count - 1;
    }

    /// <summary>
    /// The node is removed first, so if it was already in this list the index refers to the list
    /// after that removal. List.Insert throws when index exceeds Count. Inserting X at 1 into
    /// [A,B,C] gives [A,X,B,C], and indexes 1 through 3 are reassigned.
    /// </summary>
    internal void InsertNodeAt(int index, KzTreeNode node) {
      node.Remove();
      _children.Insert(index, node);
      node.Parent = this;
      node.TreeId = TreeId;
      for (int i = index; i < _children.Count; i++) {
        _children[i].Index = i;
      }
    }

    /// <summary>
    /// Detaches every child and resets the TreeId of each child's whole subtree to Unknown, then
    /// empties the list.
    /// </summary>
    internal void ClearNodes() {
      foreach (var child in _children) {
        child.Parent = null;
        child.TreeId = TreeId.Unknown;
      }
      _children.Clear();
    }

    /// <summary>
    /// Does nothing for a node without a parent.
    /// </summary>
    internal void Remove() {
      if (Parent != null)
        Parent.RemoveNode(this);
    }

    /// <summary>
    /// List.Remove returns false when the node is not a child here, and then nothing changes.
    /// Removing B (Index 1) from [A,B,C] leaves [A,C] and renumbers C to 1, starting from the
    /// removed node's old Index. The removed node's Index resets to 0.
    /// </summary>
    internal void RemoveNode(KzTreeNode node) {
      if (_children.Remove(node)) {
        node.Parent = null;
        node.TreeId = TreeId.Unknown;
        for (int i = node.Index; i < _children.Count; i++) {
          _children[i].Index = i;
        }
        node.Index = 0;
      }
    }

    /// <summary>
    /// Replaces the child order with the given sequence of the same node objects. Passing the list
    /// or its wrapper returns early, because Clear would otherwise empty the source before AddRange
    /// reads it. Parent and TreeId stay as they are; only Index is renumbered.
    /// </summary>
    internal void ReorderChildNodesTo(IEnumerable<KzTreeNode> sortedChildNodes) {
      if (sortedChildNodes == _children || sortedChildNodes == _readOnlyChildren)
        return;

      var sorted = sortedChildNodes.ToList();
      // Counts the matches between current children and the supplied nodes under the default
      // equality comparer. Both that count and the plain count must equal NodesCount, or the
      // method throws before the list is touched.
      if (NodesCount != sorted.Count
        || _children.Join(sorted, n => n, n => n, (o, n) => 1, EqualityComparer<KzTreeNode>.Default).Count() != NodesCount) {
        throw new ArgumentException("sortedChildNodes must be sorted original child node objects.");
      }

      _children.Clear();
      _children.AddRange(sorted);
      for (int i = 0; i < _children.Count; i++) {
        _children[i].Index = i;
      }
    }

    public bool HasChild { get { return _children.Count > 0; } }

    /// <summary>
    /// The setter is private, so the tree id changes only through MarkAsRoot and the child-list
    /// methods. Each assignment rewrites the whole subtree recursively.
    /// </summary>
    public TreeId TreeId {
      get { return _treeId; }
      private set {
        _treeId = value;
        _children.ForEach(child => child.TreeId = value);
      }
    }

    public bool IsRoot { get; private set; }

    public bool IsGroupNode { get { return (S_STATUS & NODESTATUS.WBSINFO_GROUPNODE) != 0; } }

    public bool IsHiddenInBarChart { get { return (S_STATUS & NODESTATUS.WBSINFO_HIDE_IN_BARCHART) != 0; } }

    public bool IsDead {
      get { return (S_STATUS & NODESTATUS.WBSINFO_DEAD) != 0; }
      set { UpdateStatus(value, NODESTATUS.WBSINFO_DEAD); }
    }

    /// <summary>
    /// Sets or clears only the given bits and leaves the others as they are. For example, false
    /// with WBSINFO_DEAD clears just that bit. SetStatus does the same with its arguments in the
    /// opposite order.
    /// </summary>
    void UpdateStatus(bool enabled, NODESTATUS flags) {
      if (enabled)
        S_STATUS |= flags;
      else
        S_STATUS &= ~flags;
    }

    public bool SelfPropertyChangePermitted {
      get { return (S_STATUS & NODESTATUS.WBSINFO_PERMIT_SELF_PROPERTY) != 0; }
      set { UpdateStatus(value, NODESTATUS.WBSINFO_PERMIT_SELF_PROPERTY); }
    }

    public bool SelfPropertyChangeForbidden {
      get { return (S_STATUS & NODESTATUS.WBSINFO_FORBID_SELF_PROPERTY) != 0; }
      set { UpdateStatus(value, NODESTATUS.WBSINFO_FORBID_SELF_PROPERTY); }
    }

    public bool DescendantPropertyChangePermitted {
      get { return (S_STATUS & NODESTATUS.WBSINFO_PERMIT_DESCENDANT_PROPERTY) != 0; }
      set { UpdateStatus(value, NODESTATUS.WBSINFO_PERMIT_DESCENDANT_PROPERTY); }
    }

    public bool DescendantPropertyChangeForbidden {
      get { return (S_STATUS & NODESTATUS.WBSINFO_FORBID_DESCENDANT_PROPERTY) != 0; }
      set { UpdateStatus(value, NODESTATUS.WBSINFO_FORBID_DESCENDANT_PROPERTY); }
    }

    /// <summary>
    /// When both self flags are set, forbid wins because it is checked first. Otherwise the answer
    /// comes from the parent's CanModifyDescendant. For a parentless node, Parent?. yields null,
    /// and null != false is true.
    /// </summary>
    public bool CanModifySelf {
      get {
        // If self property changing is explicitly forbidden, return false
        if (SelfPropertyChangeForbidden) {
          return false;
        }

        // If self property changing is explicitly permitted, return true
        if (SelfPropertyChangePermitted) {
          return true;
        }

        // Thus nodes not explicitly stated as self property changeable/non-changeable (ie pick up the default primary property)
        // In the case of root nodes (which have no parents) we return true. In the case of non root nodes (which have parents)
        // we delegate out to the parent who may themselves delegate to their parent (or return the default value of true if parentless)
        return Parent?.CanModifyDescendant != false;
      }
    }

    /// <summary>
    /// Starts at this node itself, not at its parent. At each level forbid is checked before
    /// permit, so the nearest node carrying either flag decides. For example, if the parent permits
    /// and the grandparent forbids, the result is true.
    /// </summary>
    public bool CanModifyDescendant {
      get {
        // Works its way up the Parent-Child chain: when a matching property status is found we return the relevant bool value.
        // If all parents are unable to explicitly approve or decline we will run out of Parents to query and will return the default value of true.
        for (var node = this; node != null; node = node.Parent) {
          if (node.DescendantPropertyChangeForbidden)
            return false;
          if (node.DescendantPropertyChangePermitted)
            return true;
        }
        return true;
      }
    }

    public bool IsSelected {
      get { return (S_STATUS & NODESTATUS.WBSINFO_SELECTED) != 0; }
      set {
        SetStatus(NODESTATUS.WBSINFO_SELECTED, value);
      }
    }

    private void SetStatus(NODESTATUS flag, bool value) {
      if (value) {
        S_STATUS = S_STATUS | flag;
      } else {
        S_STATUS = S_STATUS & ~flag;
      }
    }

    /// <summary>
    /// The setter forwards to SetNewPageOnNode. Because that method's argument defaults to true,
    /// calling it with no argument turns the page-break bit on.
    /// </summary>
    public bool IsNewPageNode {
      get { return (S_STATUS & NODESTATUS.WBSINFO_EMF_NEWPAGE) != 0; }
      set { SetNewPageOnNode(value); }
    }

    public void SetNewPageOnNode(bool flag = true) {
      if (flag)
        S_STATUS |= NODESTATUS.WBSINFO_EMF_NEWPAGE;
      else
        S_STATUS &= ~NODESTATUS.WBSINFO_EMF_NEWPAGE;
    }

    /// <summary>
    /// True only for a group node that is the last child of a node marked as root.
    /// </summary>
    public bool IsUnsortedGroupNode {
      get { return IsGroupNode && Parent != null && Parent.IsRoot && IsLastNode; }
    }

    /// <summary>
    /// Looks at direct children only, not deeper descendants.
    /// </summary>
    public bool HasSubGroup { get { return _children.Any(x => x.IsGroupNode); } }

    /// <summary>
    /// Searches the whole subtree depth-first and stops at the first node that has any bar.
    /// </summary>
    public bool HasAnyBars { get { return AbstractBars.Any() || _children.Any(x => x.HasAnyBars); } }

    /// <summary>
    /// A HashSet, so adding the same bar twice keeps a single entry.
    /// </summary>
    readonly HashSet<AbstractBar> _abstractBars = new HashSet<AbstractBar>();
    public ICollection<AbstractBar> AbstractBars { get { return _abstractBars; } }

    /// <summary>
    /// Returns null for non-group nodes, when the set is empty, or when the first bar the set
    /// enumerates is not an ActivityBar.
    /// </summary>
    public ActivityBar GroupBar { get { return IsGroupNode ? AbstractBars.FirstOrDefault() as ActivityBar : null; } }

    /// <summary>
    /// Any nonzero stored value reads as true, and writes store 1 or 0. The two expand fields are
    /// not written by ConvertTo or read by ConvertFrom, but CopyTo copies them.
    /// </summary>
    public bool ExpandedInNameArea { get { return S_EXPAND_NORM != 0; } set { S_EXPAND_NORM = value ? 1 : 0; } }
    public bool ExpandedInTreeView { get { return S_EXPAND_TREE != 0; } set { S_EXPAND_TREE = value ? 1 : 0; } }

    /// <summary>
    /// A null S_STORED_NODEID reads as an empty string.
    /// </summary>
    public string StoredNodeId { get { return S_STORED_NODEID?.ToString() ?? string.Empty; } }

    /// <summary>
    /// Assigning null stores UPString.Empty rather than null, so the getter keeps returning a
    /// string.
    /// </summary>
    public string Code { get { return S_CODE?.ToString() ?? string.Empty; } set { S_CODE = value == null ? UPString.Empty : new UPString(value); } }

    public string Name { get { return S_DES ?? string.Empty; } set { S_DES = value; } }

    public NODESTATUS S_STATUS { get; set; }

    /// <summary>
    /// Builds a new wrapper over S_NOTE on every read.
    /// </summary>
    public NoteList Notes { get { return new NoteList(S_NOTE); } }

    /// <summary>
    /// Note1 through Note10 map to S_NOTE slots 0 through 9. They read null slots as empty strings
    /// and depend on the ten-slot array that SetDefaultValues creates.
    /// </summary>
    public string Note1 { get { return S_NOTE[0] ?? string.Empty; } set { S_NOTE[0] = value; } }
    public string Note2 { get { return S_NOTE[1] ?? string.Empty; } set { S_NOTE[1] = value; } }
    public string Note3 { get { return S_NOTE[2] ?? string.Empty; } set { S_NOTE[2] = value; } }
    public string Note4 { get { return S_NOTE[3] ?? string.Empty; } set { S_NOTE[3] = value; } }
    public string Note5 { get { return S_NOTE[4] ?? string.Empty; } set { S_NOTE[4] = value; } }
    public string Note6 { get { return S_NOTE[5] ?? string.Empty; } set { S_NOTE[5] = value; } }
    public string Note7 { get { return S_NOTE[6] ?? string.Empty; } set { S_NOTE[6] = value; } }
    public string Note8 { get { return S_NOTE[7] ?? string.Empty; } set { S_NOTE[7] = value; } }
    public string Note9 { get { return S_NOTE[8] ?? string.Empty; } set { S_NOTE[8] = value; } }
    public string Note10 { get { return S_NOTE[9] ?? string.Empty; } set { S_NOTE[9] = value; } }

    /// <summary>
    /// The enum is stored as a raw int, so any int in S_DES_DIRECTION casts through, even one the
    /// enum does not name.
    /// </summary>
    public NameDirection NameDirection { get { return (NameDirection)S_DES_DIRECTION; } set { S_DES_DIRECTION = (int)value; } }

    public bool ShowCode { get { return SHOW_CODE != 0; } set { SHOW_CODE = value ? 1 : 0; } }
    public bool ShowName { get { return SHOW_DES != 0; } set { SHOW_DES = value ? 1 : 0; } }

    /// <summary>
    /// Builds a new wrapper over the two five-slot URL arrays on every read. Slot i of each array
    /// belongs to the same link.
    /// </summary>
    public UrlList RelatedUrls { get { return new UrlList(S_URL_DISPLAY_NAME, S_URL_URL); } }

    #region data fileds
    /// <summary>
    /// Each public field matches a DataRow column name used by ConvertTo, ConvertFrom and
    /// GetFieldString. Renaming a field means updating all of those methods.
    /// </summary>
    public int S_EXPAND_NORM;
    public int S_EXPAND_TREE;

    public UPString S_STORED_NODEID;
    public UPString S_CODE;
    public string S_DES;
    public string[] S_NOTE;
    public string S_PRIVATE;
    public ulong READONLY_FIELDS;

    public int S_NODE_DEPTH;

    public int S_DES_DIRECTION;
    public int SHOW_CODE;
    public int SHOW_DES;
    /// <summary>
    /// Ten display switches, one for each slot of S_NOTE.
    /// </summary>
    public int[] SHOW_NOTE;

    public string S_PRIVATE2;

    /// <summary>
    /// Five slots each. S_URL_DISPLAY_NAME[i] pairs with S_URL_URL[i].
    /// </summary>
    public string[] S_URL_DISPLAY_NAME;
    public string[] S_URL_URL;
    #endregion

    #region converter methods
    /// <summary>
    /// Writes every data field except the two expand states into the row. S_STATUS is masked first,
    /// so only the listed flags are stored, and rows of the A_NODER table keep none of the four
    /// permission flags.
    /// </summary>
    public void ConvertTo(DataRow row) {
      NODESTATUS eDefNodestatus;
      if (row.Table.TableName == "A_NODER") {
        eDefNodestatus = NODESTATUS.WBSINFO_GROUPNODE            // グループ化されたノード
                        | NODESTATUS.WBSINFO_HIDE_IN_BARCHART    // バーチャートから非表示
                        | NODESTATUS.WBSINFO_DEAD                // 非アクティブ化
                        | NODESTATUS.WBSINFO_EMF_NEWPAGE;        // 改ページ挿入
      } else {
        eDefNodestatus = NODESTATUS.WBSINFO_GROUPNODE            // グループ化されたノード
                        | NODESTATUS.WBSINFO_HIDE_IN_BARCHART    // バーチャートから非表示
                        | NODESTATUS.WBSINFO_DEAD                // 非アクティブ化
                        | NODESTATUS.WBSINFO_FORBID_SELF_PROPERTY   // 属性の変更を（自分自身・明示的に）禁止
                        | NODESTATUS.WBSINFO_PERMIT_SELF_PROPERTY   // 属性の変更を（自分自身・明示的に）許可
                        | NODESTATUS.WBSINFO_FORBID_DESCENDANT_PROPERTY  // 属性の変更を（子孫に対して）禁止
                        | NODESTATUS.WBSINFO_PERMIT_DESCENDANT_PROPERTY  // 属性の変更を（子孫に対して）許可
                        | NODESTATUS.WBSINFO_EMF_NEWPAGE;              // 改ページ挿入
      }

      KZConvert.ToDB(row, "S_STORED_NODEID", this.S_STORED_NODEID);
      KZConvert.ToDB(row, "S_CODE", this.S_CODE);
      KZConvert.ToDB(row, "S_DES", this.S_DES);
      // For example, a status of SELECTED plus DEAD writes only the DEAD bit, because SELECTED is
      // in neither mask.
      KZConvert.ToDB(row, "S_STATUS", (uint)this.S_STATUS & (uint)eDefNodestatus);
      KZConvert.ToDB(row, "S_NOTE1", this.S_NOTE[0]);
      KZConvert.ToDB(row, "S_NOTE2", this.S_NOTE[1]);
      KZConvert.ToDB(row, "S_NOTE3", this.S_NOTE[2]);
      KZConvert.ToDB(row, "S_NOTE4", this.S_NOTE[3]);
      KZConvert.ToDB(row, "S_NOTE5", this.S_NOTE[4]);
      KZConvert.ToDB(row, "S_NOTE6", this.S_NOTE[5]);
      KZConvert.ToDB(row, "S_NOTE7", this.S_NOTE[6]);
      KZConvert.ToDB(row, "S_NOTE8", this.S_NOTE[7]);
      KZConvert.ToDB(row, "S_NOTE9", this.S_NOTE[8]);
      KZConvert.ToDB(row, "S_NOTE10", this.S_NOTE[9]);
      KZConvert.ToDB(row, "S_PRIVATE", this.S_PRIVATE);
      KZConvert.ToDB(row, "READONLY_FIELDS", this.READONLY_FIELDS);
      KZConvert.ToDB(row, "S_NODE_DEPTH", this.S_NODE_DEPTH);
      KZConvert.ToDB(row, "S_DES_DIRECTION", this.S_DES_DIRECTION);
      KZConvert.ToDB(row, "SHOW_CODE", this.SHOW_CODE);
      KZConvert.ToDB(row, "SHOW_DES", this.SHOW_DES);
      KZConvert.ToDB(row, "SHOW_NOTE1", this.SHOW_NOTE[0]);
      KZConvert.ToDB(row, "SHOW_NOTE2", this.SHOW_NOTE[1]);
      KZConvert.ToDB(row, "SHOW_NOTE3", this.SHOW_NOTE[2]);
      KZConvert.ToDB(row, "SHOW_NOTE4", this.SHOW_NOTE[3]);
      KZConvert.ToDB(row, "SHOW_NOTE5", this.SHOW_NOTE[4]);
      KZConvert.ToDB(row, "SHOW_NOTE6", this.SHOW_NOTE[5]);
      KZConvert.ToDB(row, "SHOW_NOTE7", this.SHOW_NOTE[6]);
      KZConvert.ToDB(row, "SHOW_NOTE8", this.SHOW_NOTE[7]);
      KZConvert.ToDB(row, "SHOW_NOTE9", this.SHOW_NOTE[8]);
      KZConvert.ToDB(row, "SHOW_NOTE10", this.SHOW_NOTE[9]);
      KZConvert.ToDB(row, "S_PRIVATE2", this.S_PRIVATE2);
      KZConvert.ToDB(row, "S_URL_DISPLAY_NAME1", this.S_URL_DISPLAY_NAME[0]);
      KZConvert.ToDB(row, "S_URL_URL1", this.S_URL_URL[0]);
      KZConvert.ToDB(row, "S_URL_DISPLAY_NAME2", this.S_URL_DISPLAY_NAME[1]);
      KZConvert.ToDB(row, "S_URL_URL2", this.S_URL_URL[1]);
      KZConvert.ToDB(row, "S_URL_DISPLAY_NAME3", this.S_URL_DISPLAY_NAME[2]);
      KZConvert.ToDB(row, "S_URL_URL3", this.S_URL_URL[2]);
      KZConvert.ToDB(row, "S_URL_DISPLAY_NAME4", this.S_URL_DISPLAY_NAME[3]);
      KZConvert.ToDB(row, "S_URL_URL4", this.S_URL_URL[3]);
      KZConvert.ToDB(row, "S_URL_DISPLAY_NAME5", this.S_URL_DISPLAY_NAME[4]);
      KZConvert.ToDB(row, "S_URL_URL5", this.S_URL_URL[4]);
    }
    /// <summary>
    /// Reads the same columns back into the fields, which relies on the arrays already existing.
    /// Every listed column must be present in the row. Status is taken as stored, without a mask,
    /// and tree links, bars and expand states are left alone.
    /// </summary>
    public void ConvertFrom(DataRow row) {
      KZConvert.To(out S_STORED_NODEID, row["S_STORED_NODEID"]);
      KZConvert.To(out S_CODE, row["S_CODE"]);
      KZConvert.To(out S_DES, row["S_DES"]);
      // The stored value is read as uint and cast through int to the enum.
      S_STATUS = (NODESTATUS)(int)KZConvert.To<uint>(row["S_STATUS"]);
      KZConvert.To(out this.S_NOTE[0], row["S_NOTE1"]);
      KZConvert.To(out this.S_NOTE[1], row["S_NOTE2"]);
      KZConvert.To(out this.S_NOTE[2], row["S_NOTE3"]);
      KZConvert.To(out this.S_NOTE[3], row["S_NOTE4"]);
      KZConvert.To(out this.S_NOTE[4], row["S_NOTE5"]);
      KZConvert.To(out this.S_NOTE[5], row["S_NOTE6"]);
      KZConvert.To(out this.S_NOTE[6], row["S_NOTE7"]);
      KZConvert.To(out this.S_NOTE[7], row["S_NOTE8"]);
      KZConvert.To(out this.S_NOTE[8], row["S_NOTE9"]);
      KZConvert.To(out this.S_NOTE[9], row["S_NOTE10"]);
      KZConvert.To(out this.S_PRIVATE, row["S_PRIVATE"]);
      KZConvert.To(out this.READONLY_FIELDS, row["READONLY_FIELDS"]);
      KZConvert.To(out this.S_NODE_DEPTH, row["S_NODE_DEPTH"]);
      KZConvert.To(out this.S_DES_DIRECTION, row["S_DES_DIRECTION"]);
      KZConvert.To(out this.SHOW_CODE, row["SHOW_CODE"]);
      KZConvert.To(out this.SHOW_DES, row["SHOW_DES"]);
      KZConvert.To(out this.SHOW_NOTE[0], row["SHOW_NOTE1"]);
      KZConvert.To(out this.SHOW_NOTE[1], row["SHOW_NOTE2"]);
      KZConvert.To(out this.SHOW_NOTE[2], row["SHOW_NOTE3"]);
      KZConvert.To(out this.SHOW_NOTE[3], row["SHOW_NOTE4"]);
      KZConvert.To(out this.SHOW_NOTE[4], row["SHOW_NOTE5"]);
      KZConvert.To(out this.SHOW_NOTE[5], row["SHOW_NOTE6"]);
      KZConvert.To(out this.SHOW_NOTE[6], row["SHOW_NOTE7"]);
      KZConvert.To(out this.SHOW_NOTE[7], row["SHOW_NOTE8"]);
      KZConvert.To(out this.SHOW_NOTE[8], row["SHOW_NOTE9"]);
      KZConvert.To(out this.SHOW_NOTE[9], row["SHOW_NOTE10"]);
      KZConvert.To(out this.S_PRIVATE2, row["S_PRIVATE2"]);
      KZConvert.To(out this.S_URL_DISPLAY_NAME[0], row["S_URL_DISPLAY_NAME1"]);
      KZConvert.To(out this.S_URL_URL[0], row["S_URL_URL1"]);
      KZConvert.To(out this.S_URL_DISPLAY_NAME[1], row["S_URL_DISPLAY_NAME2"]);
      KZConvert.To(out this.S_URL_URL[1], row["S_URL_URL2"]);
      KZConvert.To(out this.S_URL_DISPLAY_NAME[2], row["S_URL_DISPLAY_NAME3"]);
      KZConvert.To(out this.S_URL_URL[2], row["S_URL_URL3"]);
      KZConvert.To(out this.S_URL_DISPLAY_NAME[3], row["S_URL_DISPLAY_NAME4"]);
      KZConvert.To(out this.S_URL_URL[3], row["S_URL_URL4"]);
      KZConvert.To(out this.S_URL_DISPLAY_NAME[4], row["S_URL_DISPLAY_NAME5"]);
      KZConvert.To(out this.S_URL_URL[4], row["S_URL_URL5"]);
    }
    #endregion

    /// <summary>
    /// Resets only the persisted fields. The ten-slot and five-slot arrays are created anew here.
    /// SHOW_DES starts at 1 while SHOW_CODE starts at 0. Text, expand states, tree links and bars
    /// are left untouched.
    /// </summary>
    public void SetDefaultValues() {
      this.S_STORED_NODEID = new UPString();
      this.S_CODE = new UPString();
      this.S_DES = null;
      S_STATUS = NODESTATUS.NONE;
      this.S_NOTE = new string[10];
      this.S_PRIVATE = null;
      this.READONLY_FIELDS = 0;
      this.S_NODE_DEPTH = 0;
      this.S_DES_DIRECTION = 0;
      this.SHOW_CODE = 0;
      this.SHOW_DES = 1;
      this.SHOW_NOTE = new int[10];
      this.S_PRIVATE2 = null;
      this.S_URL_DISPLAY_NAME = new string[5];
      this.S_URL_URL = new string[5];
    }

    /// <summary>
    /// Copies field values only, not Parent, children, Index, TreeId, IsRoot or bars. The arrays
    /// are copied element by element into newNode's own arrays, so newNode must already hold
    /// ten-slot and five-slot arrays.
    /// </summary>
    public void CopyTo(KzTreeNode newNode) {
      newNode.Text = this.Text;
      newNode.S_EXPAND_NORM = this.S_EXPAND_NORM;
      newNode.S_EXPAND_TREE = this.S_EXPAND_TREE;
      newNode.S_STORED_NODEID = this.S_STORED_NODEID;
      newNode.S_CODE = this.S_CODE;
      newNode.S_DES = this.S_DES;
      newNode.S_STATUS = this.S_STATUS;
      for (int i = 0; i < 10; ++i)
        newNode.S_NOTE[i] = this.S_NOTE[i];
      newNode.S_PRIVATE = this.S_PRIVATE;
      newNode.READONLY_FIELDS = this.READONLY_FIELDS;
      newNode.S_NODE_DEPTH = this.S_NODE_DEPTH;
      newNode.S_DES_DIRECTION = this.S_DES_DIRECTION;
      newNode.SHOW_CODE = this.SHOW_CODE;
      newNode.SHOW_DES = this.SHOW_DES;
      for (int i = 0; i < 10; ++i)
        newNode.SHOW_NOTE[i] = this.SHOW_NOTE[i];
      newNode.S_PRIVATE2 = this.S_PRIVATE2;
      for (int i = 0; i < 5; ++i) {
        newNode.S_URL_DISPLAY_NAME[i] = this.S_URL_DISPLAY_NAME[i];
        newNode.S_URL_URL[i] = this.S_URL_URL[i];
      }
    }

    /// <summary>
    /// Turns null into an empty string; any other object gives its ToString text.
    /// </summary>
    private string _GetFieldString(object field) {
      if (field == null) return "";
      return field.ToString();
    }

    /// <summary>
    /// Looks up a field by its exact, case-sensitive column name and returns an empty string for
    /// unknown names. S_STATUS is formatted by the enum's ToString.
    /// </summary>
    public string GetFieldString(string szFieldName) {
      if (szFieldName == "S_STORED_NODEID") return _GetFieldString(this.S_STORED_NODEID);
      else if (szFieldName == "S_CODE") return _GetFieldString(this.S_CODE);
      else if (szFieldName == "S_DES") return _GetFieldString(this.S_DES);
      else if (szFieldName == "S_STATUS") return _GetFieldString(this.S_STATUS);
      else if (szFieldName == "S_NOTE1") return _GetFieldString(this.S_NOTE[0]);
      else if (szFieldName == "S_NOTE2") return _GetFieldString(this.S_NOTE[1]);
      else if (szFieldName == "S_NOTE3") return _GetFieldString(this.S_NOTE[2]);
      else if (szFieldName == "S_NOTE4") return _GetFieldString(this.S_NOTE[3]);
      else if (szFieldName == "S_NOTE5") return _GetFieldString(this.S_NOTE[4]);
      else if (szFieldName == "S_NOTE6") return _GetFieldString(this.S_NOTE[5]);
      else if (szFieldName == "S_NOTE7") return _GetFieldString(this.S_NOTE[6]);
      else if (szFieldName == "S_NOTE8") return _GetFieldString(this.S_NOTE[7]);
      else if (szFieldName == "S_NOTE9") return _GetFieldString(this.S_NOTE[8]);
      else if (szFieldName == "S_NOTE10") return _GetFieldString(this.S_NOTE[9]);
      else if (szFieldName == "S_PRIVATE") return _GetFieldString(this.S_PRIVATE);
      else if (szFieldName == "READONLY_FIELDS") return _GetFieldString(this.READONLY_FIELDS);
      else if (szFieldName == "S_NODE_DEPTH") return _GetFieldString(this.S_NODE_DEPTH);
      else if (szFieldName == "S_DES_DIRECTION") return _GetFieldString(this.S_DES_DIRECTION);
      else if (szFieldName == "SHOW_CODE") return _GetFieldString(this.SHOW_CODE);
      else if (szFieldName == "SHOW_DES") return _GetFieldString(this.SHOW_DES);
      else if (szFieldName == "SHOW_NOTE1") return _GetFieldString(this.SHOW_NOTE[0]);
      else if (szFieldName == "SHOW_NOTE2") return _GetFieldString(this.SHOW_NOTE[1]);
      else if (szFieldName == "SHOW_NOTE3") return _GetFieldString(this.SHOW_NOTE[2]);
      else if (szFieldName == "SHOW_NOTE4") return _GetFieldString(this.SHOW_NOTE[3]);
      else if (szFieldName == "SHOW_NOTE5") return _GetFieldString(this.SHOW_NOTE[4]);
      else if (szFieldName == "SHOW_NOTE6") return _GetFieldString(this.SHOW_NOTE[5]);
      else if (szFieldName == "SHOW_NOTE7") return _GetFieldString(this.SHOW_NOTE[6]);
      else if (szFieldName == "SHOW_NOTE8") return _GetFieldString(this.SHOW_NOTE[7]);
      else if (szFieldName == "SHOW_NOTE9") return _GetFieldString(this.SHOW_NOTE[8]);
      else if (szFieldName == "SHOW_NOTE10") return _GetFieldString(this.SHOW_NOTE[9]);
      else if (szFieldName == "S_PRIVATE2") return _GetFieldString(this.S_PRIVATE2);
      else if (szFieldName == "S_URL_DISPLAY_NAME1") return _GetFieldString(this.S_URL_DISPLAY_NAME[0]);
      else if (szFieldName == "S_URL_URL1") return _GetFieldString(this.S_URL_URL[0]);
      else if (szFieldName == "S_URL_DISPLAY_NAME2") return _GetFieldString(this.S_URL_DISPLAY_NAME[1]);
      else if (szFieldName == "S_URL_URL2") return _GetFieldString(this.S_URL_URL[1]);
      else if (szFieldName == "S_URL_DISPLAY_NAME3") return _GetFieldString(this.S_URL_DISPLAY_NAME[2]);
      else if (szFieldName == "S_URL_URL3") return _GetFieldString(this.S_URL_URL[2]);
      else if (szFieldName == "S_URL_DISPLAY_NAME4") return _GetFieldString(this.S_URL_DISPLAY_NAME[3]);
      else if (szFieldName == "S_URL_URL4") return _GetFieldString(this.S_URL_URL[3]);
      else if (szFieldName == "S_URL_DISPLAY_NAME5") return _GetFieldString(this.S_URL_DISPLAY_NAME[4]);
      else if (szFieldName == "S_URL_URL5") return _GetFieldString(this.S_URL_URL[4]);
      else return "";
    }

    /// <summary>
    /// S_CODE is turned into text through UPString's string conversion.
    /// </summary>
    public override string ToString() {
      return "Node(code=[" + (string)S_CODE + "], des=[" + S_DES + "])";
    }

    public string PathString {
      get {
        return GetPathString(this, "/");
      }
    }

    /// <summary>
    /// Collects S_DES from the node up to the top of its tree, then reverses the list, so the top
    /// node comes first. A root "P" with child "A" and grandchild "B" gives "P/A/B"; a null name
    /// becomes an empty segment.
    /// </summary>
    public static string GetPathString(KzTreeNode node, string delimiter) {
      var names = new List<string>();
      for (var nodeSeeker = node; nodeSeeker != null; nodeSeeker = nodeSeeker.Parent) {
        names.Add(nodeSeeker.S_DES);
      }
      names.Reverse();
      return string.Join(delimiter, names);
    }

    /// <summary>
    /// A group node combines the results of its children that pass nodeWhere, starting from a fresh
    /// seed, and then lets applier replace or observe the total. A non-group node folds only its
    /// own activity bars, skipping group bars and milestones, and does not descend further.
    /// nodeWhere filters children, never the starting node, and a group node with no matching child
    /// yields the seed, passed through applier.
    /// </summary>
    public TAggregate RollUpNodesByTaskBars<TAggregate>(Func<TAggregate> nodeSeedCreator, Func<TAggregate, ActivityBar, TAggregate> taskBarAggregator, Func<TAggregate, TAggregate, TAggregate> nodeAggregator, Func<KzTreeNode, bool> nodeWhere, Func<KzTreeNode, TAggregate, TAggregate> applier) {
      if (IsGroupNode) {
        var sum = Nodes.Where(nodeWhere).Select((child) =>
          child.RollUpNodesByTaskBars(nodeSeedCreator, taskBarAggregator, nodeAggregator, nodeWhere, applier)
        ).Aggregate(nodeSeedCreator(), nodeAggregator);
        if (applier != null)
          sum = applier(this, sum);
        return sum;
      } else {
        return AbstractBars.OfType<ActivityBar>().Where(aBar => !aBar.IsGroupBar && !aBar.IsMilestone).Aggregate(nodeSeedCreator(), taskBarAggregator);
      }
    }

    /// <summary>
    /// Turns each bar into an aggregate first and then combines it with the same aggregator that
    /// merges child results.
    /// </summary>
    public TAggregate RollUpNodesByTaskBars<TAggregate>(Func<TAggregate> nodeSeedCreator, Func<ActivityBar, TAggregate> taskBarToAggregation, Func<TAggregate, TAggregate, TAggregate> aggregator, Func<KzTreeNode, bool> nodeWhere, Func<KzTreeNode, TAggregate, TAggregate> applier) {
      return RollUpNodesByTaskBars(nodeSeedCreator, (accum, aBar) => aggregator(accum, taskBarToAggregation(aBar)), aggregator, nodeWhere, applier);
    }

    /// <summary>
    /// Wraps an optional Action as a function that returns the aggregate unchanged, so a null
    /// applier is allowed.
    /// </summary>
    public TAggregate RollUpNodesByTaskBars<TAggregate>(Func<TAggregate> nodeSeedCreator, Func<TAggregate, ActivityBar, TAggregate> taskBarAggregator, Func<TAggregate, TAggregate, TAggregate> nodeAggregator, Func<KzTreeNode, bool> nodeWhere, Action<KzTreeNode, TAggregate> applier = null) {
      return RollUpNodesByTaskBars(nodeSeedCreator, taskBarAggregator, nodeAggregator, nodeWhere, (n, agg) => { applier?.Invoke(n, agg); return agg; });
    }

    /// <summary>
    /// Does both adaptations: it wraps the Action applier here, and the overload it calls converts
    /// each bar to an aggregate.
    /// </summary>
    public TAggregate RollUpNodesByTaskBars<TAggregate>(Func<TAggregate> nodeSeedCreator, Func<ActivityBar, TAggregate> taskBarToAggregation, Func<TAggregate, TAggregate, TAggregate> aggregator, Func<KzTreeNode, bool> nodeWhere, Action<KzTreeNode, TAggregate> applier = null) {
      return RollUpNodesByTaskBars(nodeSeedCreator, taskBarToAggregation, aggregator, nodeWhere, (n, agg) => { applier?.Invoke(n, agg); return agg; });
    }


    /// <summary>
    /// Stops before the top node that has no parent, so the root is left out. A root, then A (code
    /// 1, "x"), then B (code 2, "y") gives "[1]'x'/[2]'y'"; a parentless node gives an empty
    /// string.
    /// </summary>
    internal static string GetPathStringWithCodeAndDes(KzTreeNode node) {
      var segments = new List<string>();
      for (var nodeSeeker = node; nodeSeeker != null && nodeSeeker.Parent != null; nodeSeeker = nodeSeeker.Parent) {
        segments.Add("[" + (string)nodeSeeker.S_CODE + "]'" + nodeSeeker.S_DES + "'");
      }
      segments.Reverse();
      return string.Join("/", segments);
    }
  }
}
