/*
 * Tests copying bars and node hierarchies between documents and between trees of one document.
 * Source builds the same small plan each time, and DestinationWithGroupG supplies a tree whose
 * group carries the same code G. Tree flattens a node into one comparable line of names, bars and
 * children. The copies run through KZCommand's static DOCS methods, BarCopier and TreeCopier. The
 * checks cover where nodes land in each paste mode, which links, resource definitions and
 * availabilities follow the bars, and which destinations are refused. Several results are saved
 * and reopened to show the copied data survives the file.
 */
using System.Data;
using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;

namespace Tests;

public class CopyTests
{
    // Name, "*" for a group node, [bars], (children): enough to compare trees in one line.
    static string Tree(KzTreeNode n) =>
        n.Name + (n.IsGroupNode ? "*" : "")
        + (n.AbstractBars.Count > 0 ? "[" + string.Join(",", n.AbstractBars.Select(b => b.GetActivityBar().Name)) + "]" : "")
        + (n.Nodes.Count > 0 ? "(" + string.Join(" ", n.Nodes.Select(Tree)) + ")" : "");

    static KZCommand NewDoc()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        return cmd;
    }

    // Tree 1: Structure(code G)/L1[A], L2[B]; milestone M; links A->B, B->M; A uses R1 "Crane".
    static (KZCommand cmd, ActivityBar a, ActivityBar b, ActivityBar m) Source()
    {
        var cmd = NewDoc();
        var g = cmd.InsertGroupNode(cmd.Document.RootNodes[1], 0);
        g.Code = "G"; g.Name = "Structure";
        var l1 = cmd.InsertLeafNode(g); l1.Name = "L1";
        var l2 = cmd.InsertLeafNode(g); l2.Name = "L2";
        var a = cmd.CreateActivityBar(); a.Name = "A"; cmd.MoveBar(a, l1);
        var b = cmd.CreateActivityBar(); b.Name = "B"; cmd.MoveBar(b, l2);
        var m = cmd.CreateMilestone(); m.Name = "M";
        cmd.CreateConstraint(a, b);
        cmd.CreateConstraint(b, m);
        cmd.InsertNewResourceMaster("R1", "Crane");
        cmd.InsertResourceBar(a, -1, "R1");
        return (cmd, a, b, m);
    }

    // A destination whose tree 1 already holds group G "Existing" with leaf X.
    static KZCommand DestinationWithGroupG()
    {
        var dst = NewDoc();
        var g = dst.InsertGroupNode(dst.Document.RootNodes[1], 0);
        g.Code = "G"; g.Name = "Existing";
        dst.InsertLeafNode(g).Name = "X";
        return dst;
    }

    /// <summary>
    /// One destination entry for each of the eight trees, all with the same paste mode (0 merge, 1
    /// insert, 2 unsorted, 3 flat) and index -1.
    /// </summary>
    static KZCommand.COPY_DSTINFO[] Info(int mode) => Enumerable.Range(0, 8).Select(i => new KZCommand.COPY_DSTINFO
        { idTreeID = (TREEID)i, iPasteMode_0Merge_1Insert_2Unsorted_3Flat = mode, iIndex = -1 }).ToArray();

    /// <summary>
    /// Describes one source node to copy. The tests use depth -1 for the whole subtree and 1 for
    /// the node alone; the flag limits the copy to nodes that hold bars.
    /// </summary>
    static KZCommand.COPY_SRCINFO Src(KzTreeNode n, int depth = -1, bool onlyNodesOfBars = false) =>
        new() { nodeSource = n, iDepth = depth, bCopyOnlyNodesOfBars = onlyNodesOfBars };

    [Fact]
    public void BarsWithLinksAndResourceCopiedIntoSecondDocumentSurviveSaveAndOpen()
    {
        var (src, a, b, m) = Source();
        var dst = NewDoc();
        var map = new Dictionary<KzTreeNode, KzTreeNode>();

        // The static copy returns true and fills map from source nodes to destination nodes: L1
        // lands directly under the root, without group G.
        Assert.True(KZCommand.DOCSCopyActivityBars(dst.Document, dst.Document.RootNodes[1], -1, 0, false,
            src.Document, TREEID.ID_1, new List<ActivityBar> { a, b, m }, map, false));
        Assert.Same(dst.Document.RootNodes[1].Nodes[0], map[src.Document.RootNodes[1].Nodes[0].Nodes[0]]);

        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "copy.kzd");
        dst.SaveDocument(path);
        var back = KzCommandExtensions.LoadDocumentFrom(path);
        var doc = back.Document;

        // After reopening, tree 1 holds the leaves and the milestone sits in tree 7. Both links
        // connect the copies, and R1's assignment and master description came along.
        Assert.Equal("Root*(L1[A] L2[B] Unsorted*)", Tree(doc.RootNodes[1]));
        Assert.Contains("[M]", Tree(doc.RootNodes[7]));
        Assert.Equal(new[] { "A>B", "B>M" }, doc.Constraints.Select(c => c.Precedence.Name + ">" + c.Subsequent.Name).Order());
        var rb = Assert.Single(doc.ResourceBars);
        Assert.Equal("A", rb.GetActivityBar().Name);
        Assert.Equal("Crane", back.GetDataRowOfResourceMaster(new Privozo.DataType.UPString("R1"))["DES"]);
        // The resource tree groups bars under the resource description; B, which has no resource,
        // goes under a nameless node of the unsorted group.
        Assert.Equal("Root*(Crane*([A]) Unsorted*([B]))", Tree(doc.RootNodes[0]));
        Assert.Equal(3, src.Document.ActivityBars.Count); // the source keeps its bars
    }

    [Fact]
    public void EachPasteModePlacesTheBarItsOwnWay()
    {
        var expected = new[]
        {
            "Root*(Existing*(X L1[A]) Unsorted*)",          // merge: joins the group with code G
            "Root*(Existing*(X) Structure*(L1[A]) Unsorted*)", // insert: a new group beside it
            "Root*(Existing*(X) Unsorted*([A]))",           // unsorted: the node alone, in the unsorted group
            "Root*(Existing*(X) L1[A] Unsorted*)",          // flat: the node alone, under the parent
        };
        for (var mode = 0; mode < 4; mode++)
        {
            var (src, a, _, _) = Source();
            var dst = DestinationWithGroupG();
            var copier = new BarCopier(src.Document, dst.Document);
            // Passing A twice still adds a single bar, which Added reports.
            Assert.True(copier.DOCSCopyActivityBarsEx(Info(mode), new[] { a, a }));
            Assert.Equal(expected[mode], Tree(dst.Document.RootNodes[1]));
            Assert.Equal("A", Assert.Single(copier.Added).Name);
        }

        // a merge passes over a plain node that carries the group's code
        var (source, bar, _, _) = Source();
        var plain = NewDoc();
        var p = plain.InsertLeafNode(plain.Document.RootNodes[1], 0);
        p.Code = "G"; p.Name = "P";
        // The plain node P is left alone, so the merge inserts a new Structure group.
        Assert.True(new BarCopier(source.Document, plain.Document).DOCSCopyActivityBarsEx(Info(0), new[] { bar }));
        Assert.Equal("Root*(P Structure*(L1[A]) Unsorted*)", Tree(plain.Document.RootNodes[1]));
    }

    [Fact]
    public void BarsOfAnotherTreePastedIntoATreeKeepTheirNodes()
    {
        var (src, a, _, _) = Source();
        // Moves A into leaf HL under group H in tree 2 of the source.
        var h = src.InsertGroupNode(src.Document.RootNodes[2], 0);
        h.Name = "H";
        var hl = src.InsertLeafNode(h);
        hl.Name = "HL";
        src.MoveBar(a, hl);
        var dst = NewDoc();
        var target = dst.InsertGroupNode(dst.Document.RootNodes[1], 0);
        target.Name = "T";

        // Copies by the source's tree 2 into group T of tree 1.
        Assert.True(new BarCopier(src.Document, dst.Document)
            .DOCSCopyActivityBars(target, -1, 0, false, TREEID.ID_2, new[] { a }));

        // tree 2 of the source goes under T in tree 1; tree 1 of the source goes to the unsorted group of tree 2
        Assert.Equal("Root*(T*(HL[A]) Unsorted*)", Tree(dst.Document.RootNodes[1]));
        // In the destination's own tree 2, A has no node of its own and sits under a nameless node
        // of the unsorted group.
        Assert.Equal("Root*(Unsorted*([A]))", Tree(dst.Document.RootNodes[2]));
    }

    [Fact]
    public void OnlyLinksWithBothEndsCopiedAreCopied()
    {
        var (src, a, b, m) = Source();
        var dst = NewDoc();
        // A and M are not linked to each other, so the links A→B and B→M, each missing one end,
        // are dropped.
        Assert.True(new BarCopier(src.Document, dst.Document).DOCSCopyActivityBarsEx(Info(0), new[] { a, m }));
        Assert.Empty(dst.Document.Constraints);
        Assert.All(dst.Document.ActivityBars, x => Assert.Empty(x.Constraints));

        // Copying B and A brings the A→B link, joined between the new bars rather than the
        // source's, and the source keeps both of its links.
        Assert.True(new BarCopier(src.Document, dst.Document).DOCSCopyActivityBarsEx(Info(0), new[] { b, a }));
        var link = Assert.Single(dst.Document.Constraints);
        Assert.Equal("A>B", link.Precedence.Name + ">" + link.Subsequent.Name);
        Assert.NotSame(a, link.Precedence);
        Assert.Equal(2, src.Document.Constraints.Count);
    }

    [Fact]
    public void ExistingResourceCodeIsKeptAndOnlyMissingDefinitionsAreAdded()
    {
        var (src, a, b, _) = Source();
        // Adds resource R2 to B, with one availability of quantity 3 in January 2026.
        src.InsertNewResourceMaster("R2", "Truck");
        src.InsertResourceBar(b, -1, "R2");
        src.SetResourceAvailabilities(new[] { new ZalriTra.KzTools.Document.ResourceAvailability
            { ResourceCode = "R2", From = new DateTime(2026, 1, 1), To = new DateTime(2026, 2, 1), Quantity = 3 } });
        var dst = NewDoc();
        // The destination already defines R1 under another description.
        dst.InsertNewResourceMaster("R1", "Mine");

        var copier = new BarCopier(src.Document, dst.Document);
        Assert.True(copier.DOCSCopyActivityBarsEx(Info(0), new[] { a, b }));

        // Only R2 is new, and R1 keeps "Mine". The resource tree groups A under Mine and B under
        // Truck, and R2's availability comes along.
        Assert.Equal(new[] { "R2" }, copier.GetAddedResourceDefCodes());
        Assert.Equal(new[] { "R1=Mine", "R2=Truck" },
            dst.Document.KZDataSet.Tables["A_RDEF"].Rows.Cast<DataRow>().Select(r => r["CODE"] + "=" + r["DES"]));
        Assert.Equal("Root*(Mine*([A]) Truck*([B]) Unsorted*())", Tree(dst.Document.RootNodes[0]));
        var av = Assert.Single(dst.GetResourceAvailabilities());
        Assert.Equal(("R2", 3.0), (av.ResourceCode, av.Quantity));
    }

    [Fact]
    public void CopyingIntoTheResourceTreeIsRefused()
    {
        var (src, a, _, _) = Source();
        var dst = NewDoc();
        var resRoot = dst.Document.RootNodes[0];
        // Tree 1's entry is redirected to the resource tree, which refuses the whole copy.
        var info = Info(0);
        info[1].idTreeID = TREEID.ID_RESOURCE;

        Assert.False(new BarCopier(src.Document, dst.Document).DOCSCopyActivityBarsEx(info, new[] { a }));
        // A resource-tree node or no node as the target is refused too, and no bar is added.
        Assert.False(new BarCopier(src.Document, dst.Document).DOCSCopyActivityBars(resRoot, -1, 0, false, TREEID.ID_1, new[] { a }));
        Assert.False(new BarCopier(src.Document, dst.Document).DOCSCopyActivityBars(null, -1, 0, false, TREEID.ID_1, new[] { a }));
        Assert.Empty(dst.Document.ActivityBars);

        var g = src.Document.RootNodes[1].Nodes[0];
        // DOCSCopyHierarchies into the resource tree returns false when its last argument is true
        // and throws KZCommandException when it is false. A target node taken from the source
        // document throws as well, as does MergeTree into the resource tree.
        Assert.False(KZCommand.DOCSCopyHierarchies(dst.Document, resRoot, 0, -1, src.Document, new[] { Src(g) }, null, true));
        Assert.Throws<KZCommandException>(() => KZCommand.DOCSCopyHierarchies(dst.Document, resRoot, 0, -1, src.Document, new[] { Src(g) }, null, false));
        Assert.Throws<KZCommandException>(() => KZCommand.DOCSCopyHierarchies(dst.Document, g, 0, -1, src.Document, new[] { Src(g) }, null, false));
        Assert.Throws<KZCommandException>(() => new TreeCopier(dst.Document, src.Document).MergeTree(resRoot, new[] { Src(g) }));
        // Tree 1 of the destination stays untouched after all the refusals.
        Assert.Equal("Root*(Unsorted*)", Tree(dst.Document.RootNodes[1]));
    }

    [Fact]
    public void TreeCopierMergesInsertsAndPastesFlatly()
    {
        var (src, _, _, _) = Source();
        var g = src.Document.RootNodes[1].Nodes[0];
        // Adds group Sub (code S) holding leaf L0 under G, so G gets a subtree without bars.
        var sub = src.InsertGroupNode(g, 0);
        sub.Code = "S"; sub.Name = "Sub";
        src.InsertLeafNode(sub).Name = "L0";

        // merge through the command, without a map: G joins "Existing"
        var dst = DestinationWithGroupG();
        // At depth -1 the whole subtree follows: Sub with L0 and both leaves join the existing
        // group after X.
        Assert.True(KZCommand.DOCSCopyHierarchies(dst.Document, dst.Document.RootNodes[1], 0, -1, src.Document,
            new[] { Src(g) }, null, false));
        Assert.Equal("Root*(Existing*(X Sub*(L0) L1 L2) Unsorted*)", Tree(dst.Document.RootNodes[1]));

        // merge only the nodes that hold bars; leaves are never merged, groups are
        dst = DestinationWithGroupG();
        var tc = new TreeCopier(dst.Document, src.Document);
        // With the bars flag, Sub and L0 are skipped. Inserted lists only the new leaves, and
        // NodeMap sends G to the existing group.
        tc.MergeTree(dst.Document.RootNodes[1], new[] { Src(g, -1, true) });
        Assert.Equal("Root*(Existing*(X L1 L2) Unsorted*)", Tree(dst.Document.RootNodes[1]));
        Assert.Equal(new[] { "L1", "L2" }, tc.Inserted.Select(n => n.Name));
        Assert.Same(dst.Document.RootNodes[1].Nodes[0], tc.NodeMap[g]);

        // insert at an index: a new group even though code G exists; depth 1 takes the node alone
        dst = DestinationWithGroupG();
        tc = new TreeCopier(dst.Document, src.Document);
        // Sub with its subtree goes first at index 0, then Structure without children, both before
        // the existing group; Inserted lists the top nodes in order before L0.
        tc.InsertTree(dst.Document.RootNodes[1], 0, new[] { Src(sub), Src(g, 1) });
        Assert.Equal("Root*(Sub*(L0) Structure* Existing*(X) Unsorted*)", Tree(dst.Document.RootNodes[1]));
        Assert.Equal(new[] { "Sub", "Structure", "L0" }, tc.Inserted.Select(n => n.Name));

        // into the milestone tree and into an unsorted group the nodes go side by side
        dst = NewDoc();
        tc = new TreeCopier(dst.Document, src.Document);
        // In the milestone tree, Sub and L0 are laid side by side under the root, ahead of a
        // third, nameless node.
        tc.InsertTree(dst.Document.RootNodes[7], 0, new[] { Src(sub) });
        Assert.Equal("Root*(Sub* L0 )", Tree(dst.Document.RootNodes[7]));
        tc = new TreeCopier(dst.Document, src.Document);
        // LastNode of tree 1 is the unsorted group; inserting there at index -1 also lays Sub and
        // L0 side by side.
        tc.InsertTree(dst.Document.RootNodes[1].LastNode, -1, new[] { Src(sub) });
        Assert.Equal("Root*(Unsorted*(Sub* L0))", Tree(dst.Document.RootNodes[1]));
        Assert.Equal(new[] { "Sub", "L0" }, tc.NodeMap.Values.Select(n => n.Name));
    }

    [Fact]
    public void CopyViewCopiesTheTreeAndMovesTheBars()
    {
        var (cmd, _, _, _) = Source();
        var doc = cmd.Document;
        // Builds a second view in tree 2 with groups H and H2, each holding a leaf and a group
        // bar.
        var h = cmd.InsertGroupNode(doc.RootNodes[2], 0);
        h.Name = "H";
        cmd.InsertLeafNode(h).Name = "HL";
        cmd.CreateGroupBar(h).Name = "HB";
        var h2 = cmd.InsertGroupNode(doc.RootNodes[2], 1);
        h2.Name = "H2";
        cmd.InsertLeafNode(h2);
        cmd.CreateGroupBar(h2).Name = "HB2";
        var before = Tree(doc.RootNodes[2]);

        // Copying a tree onto itself returns true, while the milestone tree as target and the
        // resource tree as source return false. With the last argument true the call returns true
        // but tree 2 keeps its earlier state.
        Assert.True(cmd.DOCSCopyView(TREEID.ID_1, TREEID.ID_1, false));
        Assert.False(cmd.DOCSCopyView(TREEID.ID_1, TREEID.ID_MS, false));
        Assert.False(cmd.DOCSCopyView(TREEID.ID_RESOURCE, TREEID.ID_2, false));
        Assert.True(cmd.DOCSCopyView(TREEID.ID_1, TREEID.ID_2, true));
        Assert.Equal(before, Tree(doc.RootNodes[2]));

        // A real copy rebuilds tree 2 like tree 1, except for the nameless node in tree 1's
        // unsorted group. It removes the old view's group bars HB and HB2, and the new nodes are
        // separate objects.
        Assert.True(cmd.DOCSCopyView(TREEID.ID_1, TREEID.ID_2, false));
        Assert.Equal("Root*(Structure*(L1[A] L2[B]) Unsorted*)", Tree(doc.RootNodes[2]));
        Assert.Equal(Tree(doc.RootNodes[1]).Replace("Unsorted*()", "Unsorted*"), Tree(doc.RootNodes[2]));
        Assert.Equal(new[] { "A", "B", "M" }, doc.ActivityBars.Select(x => x.Name).Order()); // group bars of the old view are gone
        Assert.NotSame(doc.RootNodes[1].Nodes[0], doc.RootNodes[2].Nodes[0]);
    }

    [Fact]
    public void CloneIsEqualAndIndependent()
    {
        var (cmd, a, _, _) = Source();
        // CloneDocument returns a separate KZDocument with equal trees, node codes, links and
        // resource bars.
        var clone = cmd.CloneDocument();

        for (var i = 0; i < 8; i++)
            Assert.Equal(Tree(cmd.Document.RootNodes[i]), Tree(clone.RootNodes[i]));
        Assert.Equal("G", clone.RootNodes[1].Nodes[0].Code);
        Assert.Equal(2, clone.Constraints.Count);
        Assert.Equal("R1", Assert.Single(clone.ResourceBars).S_RES_CODE.ToString());

        // Renaming a bar in the source and adding a bar through a command on the clone each change
        // only their own document.
        a.Name = "changed";
        new KZCommand(clone).CreateActivityBar().Name = "new";
        Assert.Equal(new[] { "A", "B", "M", "new" }, clone.ActivityBars.Select(x => x.Name).Order());
        Assert.Equal(3, cmd.Document.ActivityBars.Count);
    }
}
