/*
 * Tests build trees in a fresh document through a KZCommand: inserting, moving, removing and
 * reordering nodes, dropping empty rows, saving and reloading, walking with cursors and lowering
 * the tree. xUnit makes a new TreeTests instance for each test, so each test gets its own
 * initialized document. In that document the Tree1 root already ends with the unsorted group node,
 * and most assertions check that it stays last. G and L insert and name nodes, and BarOn hangs a
 * new activity bar on a leaf. Walk and WalkBack turn cursor walks into comma-joined names so the
 * expected order can be compared as one string.
 */
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.KzTools;
using Xunit;

namespace Tests;

public class TreeTests
{
    readonly KZCommand cmd = new(new KZDocument());
    readonly KzTreeNode root;

    public TreeTests()
    {
        cmd.InitializeDocument();
        // RootNodes is indexed by the TreeId value cast to int, and this test class works mainly
        // in Tree1.
        root = cmd.Document.RootNodes[(int)TreeId.Tree1];
    }

    /// <summary>
    /// The index defaults to -1, and the tests show that -1, 99 and NodesCount all place the new
    /// node just before the unsorted node.
    /// </summary>
    KzTreeNode G(KzTreeNode parent, string name, int index = -1)
    {
        var n = cmd.InsertGroupNode(parent, index);
        n.Name = name;
        return n;
    }

    KzTreeNode L(KzTreeNode parent, string name, int index = -1)
    {
        var n = cmd.InsertLeafNode(parent, index);
        n.Name = name;
        return n;
    }

    /// <summary>
    /// The bar is created first and then moved onto the leaf; a later test reads it back with
    /// GetTreeNode(TREEID.ID_1).
    /// </summary>
    ActivityBar BarOn(KzTreeNode leaf)
    {
        var bar = cmd.CreateActivityBar();
        cmd.MoveBar(bar, leaf);
        return bar;
    }

    static string Names(IEnumerable<KzTreeNode> nodes) => string.Join(",", nodes.Select(n => n.Name));

    /// <summary>
    /// The cursor state lives in pos and is passed by ref, so FirstNode must run before any
    /// NextNode. The skip flag is worked out for the node just added, so NextNode passes over that
    /// node's children. For example, with n == a the walk gives Root,A,B and leaves out A1, AG and
    /// their leaves.
    /// </summary>
    static string Walk(KzTreeNode top, int maxDepth, Func<KzTreeNode, bool> skipChildren = null, bool withRoot = false)
    {
        var pos = new KZCommand.NODEPOSITION();
        var seen = new List<KzTreeNode>();
        for (var n = KZCommand.FirstNode(top, maxDepth, withRoot, ref pos); n != null;
             n = KZCommand.NextNode(ref pos, skipChildren?.Invoke(n) ?? false))
            seen.Add(n);
        return Names(seen);
    }

    /// <summary>
    /// LastNode and PrevNode give the forward order reversed, so children come before their
    /// parents. With withRoot the top node comes last, as in "AG2,AG1,AG,A1,A".
    /// </summary>
    static string WalkBack(KzTreeNode top, int maxDepth, bool withRoot = false)
    {
        var pos = new KZCommand.NODEPOSITION();
        var seen = new List<KzTreeNode>();
        for (var n = KZCommand.LastNode(top, maxDepth, withRoot, ref pos); n != null; n = KZCommand.PrevNode(ref pos))
            seen.Add(n);
        return Names(seen);
    }

    [Fact]
    public void TreeBuiltEditedSavedOpenedAndWalked()
    {
        var works = G(root, "Works"); works.Code = "w";
        var site = G(root, "Site"); site.Code = "s";
        var dig = L(works, "Dig"); dig.Code = "w1";
        var pour = L(works, "Pour"); pour.Code = "w2";
        // Spare is given no bar, so the EliminateEmptyRows call below removes it once Fence has
        // been moved to Works.
        var fence = L(site, "Fence");
        L(site, "Spare");
        var bar = BarOn(pour);
        bar.Name = "pour concrete";

        // With the last argument false a refused move throws KZCommandException instead of
        // returning false.
        cmd.MoveNode(fence, works, 1, false);
        // The array gives the full new child order of Works, which the loaded rows repeat as Pour,
        // Fence, Dig.
        cmd.ReorderChildNodes(works, new[] { pour, fence, dig });
        Assert.Equal(1, cmd.EliminateEmptyRows(site));
        cmd.SetViewName(TreeId.Tree1, "By trade");
        cmd.SetActiveTreeId(TreeId.Tree2);
        // Only the second value is saved; a single A_OSCRLL row with PAGEROW 8 is read back below.
        cmd.SetVerticalScroll(TreeId.Tree1, 5);
        cmd.SetVerticalScroll(TreeId.Tree1, 8);

        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "tree.kzd");
        cmd.SaveDocument(path, resetNodeId: true);
        var doc = KzCommandExtensions.LoadDocumentFrom(path).Document;
        var loadedRoot = doc.RootNodes[(int)TreeId.Tree1];

        var pos = new KZCommand.NODEPOSITION();
        var rows = new List<string>();
        // Passing true excludes the unsorted node and also anything inside it, so only the
        // user-built rows are collected.
        for (var n = KZCommand.FirstNode(loadedRoot, -1, ref pos); n != null; n = KZCommand.NextNode(ref pos))
            if (!KZCommand.IsUnsortedGroupNode(n, true))
                rows.Add($"{n.Level}:{n.Code}:{n.Name}:{(n.IsGroupNode ? "G" : "L")}");
        // The codes come back upper-case ("w" becomes "W"), and Level counts from 1 for children
        // of the root.
        Assert.Equal(new[] { "1:W:Works:G", "2:W2:Pour:L", "2::Fence:L", "2:W1:Dig:L", "1:S:Site:G" }, rows);
        Assert.True(KZCommand.IsUnsortedGroupNode(loadedRoot.LastNode, false));

        // Works is the first top node and Pour is its first child after the reorder, which is why
        // the bar is looked for here.
        var loadedPour = loadedRoot.Nodes[0].Nodes[0];
        Assert.Equal("pour concrete", Assert.Single(loadedPour.AbstractBars.OfType<ActivityBar>()).Name);
        Assert.Equal("Works/Pour", loadedPour.GetPathText("/", n => n.Name, includesLeaf: true));
        Assert.Equal("By trade", doc.GetViewName(TreeId.Tree1));
        Assert.Equal(TreeId.Tree2, doc.ActiveTreeId);
        var scroll = Assert.Single(doc.KZDataSet.Tables["A_OSCRLL"].Rows.Cast<System.Data.DataRow>());
        Assert.Equal(("TREEID_1", 8), (scroll["TREEID"].ToString(), Convert.ToInt32(scroll["PAGEROW"])));

        // a new document, which has no FRAME1 row yet, keeps chart 1 active
        var fresh = new KZCommand(new KZDocument());
        fresh.InitializeDocument();
        // This saves over the same file without resetNodeId, and the reload then replaces doc.
        fresh.SaveDocument(path);
        doc = KzCommandExtensions.LoadDocumentFrom(path).Document;
        Assert.Equal(TreeId.Tree1, doc.ActiveTreeId);
        Assert.NotNull(doc.GetBarLayout());
    }

    [Fact]
    public void InsertPositionsAroundTheUnsortedNode()
    {
        var unsorted = root.LastNode;
        Assert.True(KZCommand.IsUnsortedGroupNode(unsorted, false));
        G(root, "A");
        // An index past the end, such as 99 here or NodesCount below, is clamped to the spot
        // before the unsorted node, and 0 puts the node at the front.
        G(root, "B", 99);
        G(root, "C", root.NodesCount);
        G(root, "First", 0);
        Assert.Equal("First,A,B,C", Names(root.Nodes.Take(4)));
        Assert.Same(unsorted, root.LastNode);

        // a leaf may go into the unsorted node, at the index asked; a group may not
        var u = L(unsorted, "U0", 0);
        Assert.Same(u, unsorted.Nodes[0]);
        // With true the check also matches nodes inside the unsorted node; with false it matches
        // only the unsorted node itself.
        Assert.True(KZCommand.IsUnsortedGroupNode(u, true));
        Assert.False(KZCommand.IsUnsortedGroupNode(u, false));
        var count = unsorted.NodesCount;
        // In this form a refused insert returns false with a null node instead of throwing, and
        // the count check below shows that nothing was added.
        Assert.False(cmd.InsertNode(unsorted, 0, true, out var none, true));
        Assert.Null(none);
        Assert.Throws<KZCommandException>(() => cmd.InsertGroupNode(unsorted));
        Assert.Equal(count, unsorted.NodesCount);

        // a leaf takes no children; the milestone chart takes leaves only, under its root
        Assert.Throws<KZCommandException>(() => cmd.InsertLeafNode(u));
        var ms = cmd.Document.RootNodes[(int)TreeId.Milestone];
        Assert.Throws<KZCommandException>(() => cmd.InsertGroupNode(ms));
        Assert.Same(ms, L(ms, "M").Parent);
        // the resource chart takes leaves only, under a resource master
        var res = cmd.Document.RootNodes[(int)TreeId.Resource];
        Assert.Throws<KZCommandException>(() => cmd.InsertLeafNode(res));
        // The last node of the resource root is used as the master that accepts the leaf.
        Assert.Same(res.LastNode, L(res.LastNode, "R").Parent);
    }

    [Fact]
    public void RemoveAndMoveKeepTheirRules()
    {
        var a = G(root, "A");
        var a1 = L(a, "A1");
        var ag = G(a, "AG");
        var agLeaf = L(ag, "AG1");
        var b = G(root, "B");
        var unsorted = root.LastNode;
        var bar = BarOn(agLeaf);

        // With true the calls return a bool and change nothing, which is why ag is still under a
        // after the true result. With false a refused call throws.
        Assert.False(cmd.RemoveNode(root, true));
        Assert.False(cmd.RemoveNode(unsorted, true));
        Assert.Throws<KZCommandException>(() => cmd.RemoveNode(root, false));
        Assert.Throws<KZCommandException>(() => cmd.RemoveNode(unsorted, false));
        Assert.True(cmd.RemoveNode(ag, true));
        Assert.Same(a, ag.Parent);

        Assert.True(KZCommand.IsNodeAncestorOf(a, agLeaf));
        Assert.False(KZCommand.IsNodeAncestorOf(agLeaf, a));
        Assert.False(KZCommand.IsNodeAncestorOf(a, a, true));
        // Refused moves include into a node's own descendant or into itself, under a leaf, moving
        // the unsorted node, a group into the unsorted node and a move to another tree.
        Assert.False(cmd.MoveNode(a, ag, 0, true));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(a, ag, 0, false));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(a, a, 0, false));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(b, a1, 0, false));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(unsorted, a, 0, false));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(b, unsorted, 0, false));
        Assert.Throws<KZCommandException>(() => cmd.MoveNode(b, cmd.Document.RootNodes[(int)TreeId.Tree2], 0, false));
        // In the check form this returns false and the order is left as it was.
        Assert.False(cmd.MoveNode(a, root, root.NodesCount, true));
        Assert.Equal("A,B", Names(root.Nodes.Take(2)));

        // a real move past the end of the root lands before the unsorted node, subtree and bar with it
        Assert.True(cmd.MoveNode(a, root, 99, false));
        Assert.Equal("B,A", Names(root.Nodes.Take(2)));
        Assert.Same(unsorted, root.LastNode);
        // A leaf may move into the unsorted node, and -1 appends it there.
        Assert.True(cmd.MoveNode(a1, unsorted, -1, false));
        Assert.Same(a1, unsorted.LastNode);
        // The bar stays tied to its leaf when the leaf's grandparent moves.
        Assert.Same(agLeaf, bar.GetTreeNode(TREEID.ID_1));

        // removing a node takes its subtree and the bars on it
        Assert.True(cmd.RemoveNode(a, false));
        Assert.Null(a.Parent);
        Assert.Equal("B", Names(root.Nodes.Take(1)));
        Assert.DoesNotContain(bar, cmd.Document.ActivityBars);
        Assert.Empty(agLeaf.AbstractBars);
    }

    [Fact]
    public void EliminateEmptyRowsKeepsWhatItsOptionsSay()
    {
        var a = G(root, "A");
        L(a, "A1"); L(a, "A2");
        var ag = G(a, "AG");
        L(ag, "AG1"); BarOn(L(ag, "AG2"));
        var b = G(root, "B");
        L(b, "B1"); L(b, "B2");
        var c = G(root, "C");
        L(c, "C1"); L(c, "C2");
        var d = G(root, "D");
        L(d, "D1"); G(d, "DG");

        // Passing a leaf removes nothing.
        Assert.Equal(0, cmd.EliminateEmptyRows(a.Nodes[0]));
        // B1 and B2 both lack bars, so AtLeastAnyOneRow removes B2 and keeps B1 as the last row.
        Assert.Equal(1, cmd.EliminateEmptyRows(b, EliminateEmptyRowsOptions.AtLeastAnyOneRow));
        Assert.Equal("B1", Names(b.Nodes));
        // a group without bars is no row with a bar, but it is a node with content
        Assert.Equal(0, cmd.EliminateEmptyRows(d, EliminateEmptyRowsOptions.AtLeastAnyOneRow));
        Assert.Equal(1, cmd.EliminateEmptyRows(d, EliminateEmptyRowsOptions.AtLeastAnyOneNode));
        Assert.Equal("DG", Names(d.Nodes));
        // without Recursively only the direct children go: A1, A2, not AG1
        Assert.Equal(2, cmd.EliminateEmptyRows(a));
        Assert.Equal("AG,AG1,AG2", Names(a.EnumerateDescendants()));
        // down the tree with the option: AG1 and C2 go, B1 and C1 stay as the last rows
        Assert.Equal(2, cmd.EliminateEmptyRows(root, EliminateEmptyRowsOptions.Recursively | EliminateEmptyRowsOptions.AtLeastAnyOneRow));
        Assert.Equal("AG2|B1|C1", $"{Names(ag.Nodes)}|{Names(b.Nodes)}|{Names(c.Nodes)}");
        // B1 and C1 now go as well, while groups A, AG, D and DG and the barred leaf AG2 stay.
        Assert.Equal(3, cmd.EliminateEmptyRows(root, EliminateEmptyRowsOptions.Recursively));
        Assert.Equal("A,AG,AG2,B,C,D,DG", Names(root.EnumerateDescendants(n => !KZCommand.IsUnsortedGroupNode(n, false))));
        Assert.Empty(root.LastNode.Nodes);
    }

    [Fact]
    public void WalksFollowTheTreeWithinTheirLimits()
    {
        var a = G(root, "A");
        L(a, "A1");
        var ag = G(a, "AG");
        var ag1 = L(ag, "AG1");
        L(ag, "AG2");
        var b = G(root, "B");
        L(b, "B1");
        root.Name = "Root";
        root.LastNode.Name = "U";
        L(root.LastNode, "U1");

        Assert.Equal("A,A1,AG,AG1,AG2,B,B1,U,U1", Walk(root, -1));
        // Depth counts from the top node, so AG1 and AG2 at depth 3 are left out.
        Assert.Equal("A,A1,AG,B,B1,U,U1", Walk(root, 2));
        Assert.Equal("Root,A,B,B1,U,U1", Walk(root, -1, n => n == a, withRoot: true));
        Assert.Equal("A1,AG", Walk(a, 1));
        Assert.Equal("U1,U,B1,B,AG2,AG1,AG,A1,A", WalkBack(root, -1));
        Assert.Equal("U1,U,B1,B,AG,A1,A", WalkBack(root, 2));
        Assert.Equal("U,B,A", WalkBack(root, 1));
        Assert.Equal("AG2,AG1,AG,A1,A", WalkBack(a, -1, withRoot: true));

        Assert.Equal("A,A1,AG,B,B1,U,U1", Names(root.EnumerateDescendants(maxDepth: 2)));
        // maxDepth counts from a, so AG1 and AG2 at depth 2 are included.
        Assert.Equal("A,A1,AG,AG1,AG2", Names(a.EnumerateSelfAndDescendants(maxDepth: 2)));
        // maxLevel is the absolute level: A1 and AG are level 2, and AG1 at level 3 is left out.
        Assert.Equal("A1,AG", Names(a.EnumerateDescendants(maxLevel: 2)));
        Assert.Equal("B,B1,U,U1", Names(root.EnumerateDescendants(n => n != a)));
        Assert.Equal("AG1,AG,A,Root", Names(ag1.EnumerateSelfAndAncestors()));
        Assert.Equal("A,U", Names(b.EnumerateSiblings()));
        Assert.Empty(root.EnumerateSiblings());
        // ToList forces the lazy sequence, so the ArgumentException for giving both limits shows
        // up here.
        Assert.Throws<ArgumentException>(() => a.EnumerateDescendants(1, 1).ToList());
        // By default the path leaves out a leaf itself but keeps a group, so AG1 and AG give the
        // same text. The two trailing true arguments add the root and the leaf.
        Assert.Equal("A>AG", ag1.GetPathText(">", n => n.Name));
        Assert.Equal("A>AG", ag.GetPathText(">", n => n.Name));
        Assert.Equal("R>A>AG>AG1", ag1.GetPathText(">", n => n.Parent == null ? "R" : n.Name, true, true));
    }

    [Fact]
    public void LowerTreeAndGroupNames()
    {
        var a = G(root, "A");
        L(a, "A1");
        var b = G(root, "B");
        var groupBar = cmd.CreateGroupBar(b);
        var unsorted = root.LastNode;
        var u1 = L(unsorted, "U1");
        unsorted.Name = "stray";

        b.Name = "Node name";
        // With true the node names are copied onto the group bars and the unsorted node's name is
        // cleared. With false the bar names are copied back onto the nodes.
        cmd.CorrectGroupNameAndDescription(true);
        Assert.Equal("Node name", groupBar.Name);
        Assert.Equal("", unsorted.Name);
        groupBar.Name = "Bar name";
        cmd.CorrectGroupNameAndDescription(false);
        Assert.Equal("Bar name", b.Name);

        // The milestone tree and a depth of 0 are refused.
        Assert.Throws<KZCommandException>(() => cmd.DOCSLowerTree(TREEID.ID_MS, 1, true, true));
        Assert.Throws<KZCommandException>(() => cmd.DOCSLowerTree(TREEID.ID_1, 0, true, true));
        // Two new group levels are placed above the old top nodes. The leaves from the unsorted
        // node move into a new group after a and b, which leaves the unsorted node empty and still
        // last.
        var top = cmd.DOCSLowerTree(TREEID.ID_1, 2, true, false);
        Assert.Same(top, root.Nodes[0]);
        Assert.Equal(2, root.NodesCount);
        Assert.Same(unsorted, root.LastNode);
        Assert.Empty(unsorted.Nodes);
        var lowest = top.Nodes.Single();
        Assert.Equal(new[] { a, b }, lowest.Nodes.Take(2));
        var lowered = lowest.Nodes[2];
        Assert.True(lowered.IsGroupNode);
        Assert.Same(u1, lowered.Nodes.Single());
        Assert.False(KZCommand.IsUnsortedGroupNode(u1, true));
    }
}
