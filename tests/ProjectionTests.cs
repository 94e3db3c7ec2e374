/*
 * Checks KzProjector, which copies selected source nodes into a destination parent. The copy
 * carries their subtrees, bars, links between copied bars, and resource bars, and returns a
 * ProjectionResult that maps source objects to their copies. Further tests cover key-based merge
 * preparations that reuse existing destination nodes, hook delegates that replace individual copy
 * steps, callback order, cancellation, the trees a projection may target, and the date terms
 * computed from the bar map. Each test builds separate source and destination documents with
 * NewDoc, and both have resource master R1.
 */
using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;
using ZalriTra.KzdLib.KzTools;

namespace Tests;

public class ProjectionTests
{
    static KZCommand NewDoc()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        cmd.InsertNewResourceMaster("R1", "Crane");
        return cmd;
    }

    static KzTreeNode Group(KZCommand cmd, KzTreeNode parent, string code)
    {
        var node = cmd.InsertGroupNode(parent);
        node.Code = code;
        node.Name = code + " name";
        return node;
    }

    /// <summary>
    /// Creates a leaf and a dated activity bar under the group and moves the bar onto the leaf; the
    /// finish is startDay + days, so ("T1", 1, 2) runs from day 1 to day 3.
    /// </summary>
    static ActivityBar Task(KZCommand cmd, KzTreeNode group, string code, int startDay, int days)
    {
        var leaf = cmd.InsertLeafNode(group);
        leaf.Code = code;
        var bar = cmd.CreateActivityBar();
        bar.Code = code;
        bar.Name = code + " task";
        bar.StartDate = new DateTime(2024, 4, startDay);
        bar.FinishDate = new DateTime(2024, 4, startDay + days);
        cmd.MoveBar(bar, leaf);
        return bar;
    }

    static KzTreeNode Tree1(KZCommand cmd) => cmd.Document.GetRootNode(TreeId.Tree1);

    [Fact]
    public void DefaultProjectionCopiesNodesBarsLinksAndResourcesThatSaveAndOpen()
    {
        var src = NewDoc();
        var a = Group(src, Tree1(src), "A");
        a.S_STORED_NODEID = new Privozo.DataType.UPString("NODEID_A");
        var groupBar = src.CreateGroupBar(a);
        var t1 = Task(src, a, "T1", 1, 2);
        var t2 = Task(src, a, "T2", 5, 1);
        src.InsertResourceBar(t1, -1, "R1");
        src.CreateConstraint(t1, t2);
        var outside = Task(src, Group(src, Tree1(src), "B"), "OUT", 9, 1);
        src.CreateConstraint(t2, outside);

        var dst = NewDoc();
        var parent = Group(dst, Tree1(dst), "P");
        var existing = Group(dst, parent, "X");
        var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dst };

        // Only group A is selected, so group B and its OUT task stay out of the result.
        var result = projector.Project(parent, new[] { a }, CancellationToken.None);

        var copyA = result.NodeMap[a];
        Assert.Same(parent, copyA.Parent);
        // The copy is appended after the existing child X.
        Assert.Equal(new[] { existing, copyA }, parent.Nodes);
        Assert.Equal(new[] { "T1", "T2" }, copyA.Nodes.Select(n => n.Code));
        // Nodes A, T1 and T2; bars are A's group bar, T1 and T2.
        Assert.Equal(3, result.NodeMap.Count);
        Assert.Equal(3, result.ActivityBarMap.Count);
        Assert.Same(copyA.GroupBar, result.ActivityBarMap[groupBar]);
        var copyT1 = result.ActivityBarMap[t1];
        Assert.Equal("T1 task", copyT1.Name);
        Assert.Same(copyA.Nodes[0], copyT1.GetTreeNode(TreeId.Tree1));
        Assert.Equal("R1", Assert.Single(copyT1.ResourceBars).S_RES_CODE.ToString());
        // The T2-to-OUT link is left out because OUT was not projected, so one link remains.
        var link = Assert.Single(result.ConstraintMap).Value;
        Assert.Same(copyT1, link.Precedence);
        Assert.Same(result.ActivityBarMap[t2], link.Subsequent);
        // The stored node id set on the source is not carried over; the copy's value is empty.
        Assert.Equal("", copyA.StoredNodeId);

        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "dst.kzd");
        dst.SaveDocument(path);
        var loaded = KzCommandExtensions.LoadDocumentFrom(path).Document;
        // Index 1, because X is still the first child of P in the file.
        var loadedA = loaded.GetRootNode(TreeId.Tree1).Nodes.Single(n => n.Code == "P").Nodes[1];
        Assert.Equal("A", loadedA.Code);
        Assert.Equal(new[] { "T1", "T2" }, loadedA.Nodes.Select(n => n.Code));
        Assert.NotNull(loadedA.GroupBar);
        var loadedT1 = (ActivityBar)Assert.Single(loadedA.Nodes[0].AbstractBars);
        // Day 1 plus 2 days gives the stored finish date.
        Assert.Equal(new DateTime(2024, 4, 3), loadedT1.FinishDate);
        Assert.Equal("R1", Assert.Single(loadedT1.ResourceBars).S_RES_CODE.ToString());
        var loadedLink = Assert.Single(loaded.Constraints);
        Assert.Equal("T1", loadedLink.Precedence.Code);
        Assert.Equal("T2", loadedLink.Subsequent.Code);
    }

    static KzTreeNode[] Groups(KZCommand cmd, KzTreeNode parent, params string[] codes) =>
        codes.Select(c => Group(cmd, parent, c)).ToArray();

    [Fact]
    public void MergeByKeyTakesRepeatedKeysFirstComeFirstServedAndCreatesTheRest()
    {
        var src = NewDoc();
        var s = Groups(src, Tree1(src), "K", "Y", "K", "K");
        var t = Task(src, s[2], "T", 1, 1);
        var srcBar = src.CreateGroupBar(s[0]);
        srcBar.Name = "from source";
        var dst = NewDoc();
        var p = Group(dst, Tree1(dst), "P");
        var d = Groups(dst, p, "K", "X", "K");
        var dstBar = dst.CreateGroupBar(d[0]);
        var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dst };
        // The merge preparation matches source nodes to existing destination children with the
        // same Code.
        projector.PrepareNodeProjection = projector.PrepareNodeMergeProjection(n => n.Code);

        var result = projector.Project(p, s, CancellationToken.None);

        // Source K,Y,K,K against destination K,X,K: the first two source Ks take the two existing
        // Ks in order, and Y and the third K have no match, so they are appended.
        Assert.Equal(new[] { "K", "X", "K", "Y", "K" }, p.Nodes.Select(n => n.Code));
        Assert.Same(d[0], result.NodeMap[s[0]]);
        Assert.Same(d[2], result.NodeMap[s[2]]);
        Assert.Same(p.Nodes[3], result.NodeMap[s[1]]);
        Assert.Same(p.Nodes[4], result.NodeMap[s[3]]);
        // Children of a matched source node go into the matched destination node, so T lands under
        // d[2].
        Assert.Equal("T", Assert.Single(d[2].Nodes).Code);
        Assert.Same(d[2].Nodes[0], result.ActivityBarMap[t].GetTreeNode(TreeId.Tree1));
        Assert.Empty(d[0].Nodes);
        // The source group bar maps onto the existing destination bar instead of creating a second
        // one, and takes the source's name.
        Assert.Same(dstBar, Assert.Single(d[0].AbstractBars));
        Assert.Same(dstBar, result.ActivityBarMap[srcBar]);
        Assert.Equal("from source", dstBar.Name);
    }

    [Fact]
    public void MergeByKey2PlacesUnmatchedSourcesAroundTheMergedNodes()
    {
        var src = NewDoc();
        var s = Groups(src, Tree1(src), "U1", "U2", "K", "U3", "M", "U4", "U5");
        var dst = NewDoc();
        var p = Group(dst, Tree1(dst), "P");
        var d = Groups(dst, p, "Z", "K", "M", "N");
        var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dst };
        // The second merge preparation also matches by Code, but places unmatched nodes beside the
        // matched ones instead of at the end.
        projector.PrepareNodeProjection = projector.PrepareNodeMergeProjection2(n => n.Code);

        var result = projector.Project(p, s, CancellationToken.None);

        // U1 and U2 go before K, U3 between K and M, and U4 and U5 right after M, so they stay in
        // front of the unmatched destination node N.
        Assert.Equal(new[] { "Z", "U1", "U2", "K", "U3", "M", "U4", "U5", "N" }, p.Nodes.Select(n => n.Code));
        Assert.Same(d[1], result.NodeMap[s[2]]);
        Assert.Same(d[2], result.NodeMap[s[4]]);

        var none = Groups(dst, Group(dst, Tree1(dst), "Q"), "A");
        // With no key in common, the sources are appended after the existing child A.
        projector.Project(none[0].Parent, new[] { s[0], s[1] }, CancellationToken.None);
        Assert.Equal(new[] { "A", "U1", "U2" }, none[0].Parent.Nodes.Select(n => n.Code));
    }

    [Fact]
    public void HooksReplaceCopiesAndCallbacksSeeEveryProjection()
    {
        var src = NewDoc();
        var a = Group(src, Tree1(src), "A");
        var gb = src.CreateGroupBar(a);
        var t1 = Task(src, a, "T1", 1, 2);
        var t2 = Task(src, a, "T2", 5, 1);
        src.InsertResourceBar(t1, -1, "R1");
        var link = src.CreateConstraint(t1, t2);
        var ms = src.CreateMilestone();
        ms.Code = "MS";
        var dst = NewDoc();
        var p = Group(dst, Tree1(dst), "P");
        var replacement = Task(dst, Group(dst, Tree1(dst), "E"), "E1", 20, 1);
        var log = new List<string>();
        var projector = new KzProjector
        {
            SourceKzCommand = src,
            DestinationKzCommand = dst,
            ProjectResourceBar = (r, i, b) => { log.Add("rbar " + b.Code); return null; },
            ResourceBarProjected = (_, _) => log.Add("rbar projected"),
            ActivityBarProjected = (s, d) => log.Add("abar " + s.Code + ">" + d.Code),
            TaskBarProjected = (s, d) => log.Add("task " + s.Code + ">" + d.Code),
            NodeProjected = (s, d) => log.Add("node " + s.Code + ">" + d.Name),
            ConstraintProjected = (s, d) => log.Add("link"),
        };
        // The replacement node hook still calls CreateCopyNode, then renames the copy, which the
        // NodeProjected log entries show.
        projector.ProjectNode = (s, parent, i) =>
        {
            var n = projector.CreateCopyNode(s, parent, i);
            n.Name = "copy of " + s.Code;
            return n;
        };
        // T2 is replaced by a bar that already exists in the destination, so later link mapping
        // must point at that bar.
        projector.ProjectTaskBar = (b, n) => b == t2 ? replacement : projector.CreateCopyActivityBar(b, n);
        projector.ProjectMilestone = (b, n) => { log.Add("ms " + n.TreeId); return projector.CreateCopyActivityBar(b, n); };

        var result = projector.Project(p, new[] { a }, CancellationToken.None);
        var msRoot = src.Document.GetRootNode(TreeId.Milestone);
        // A second projection onto the Milestone root is merged into the first result, so one
        // result maps objects from both trees.
        result.Merge(projector.Project(dst.Document.GetRootNode(TreeId.Milestone), msRoot.Nodes, CancellationToken.None));

        // Bar callbacks come before the node callback for the same node, and the link callback
        // comes after all nodes; a resource-bar hook that returns null adds no resource bar and no
        // ResourceBarProjected entry.
        Assert.Equal(new[]
        {
            "abar A>A", "node A>copy of A", "rbar T1", "task T1>T1", "node T1>copy of T1",
            "task T2>E1", "node T2>copy of T2", "link", "ms Milestone", "abar MS>MS", "node >copy of ",
        }, log);
        Assert.Same(replacement, result.ActivityBarMap[t2]);
        // The copied link takes its subsequent bar from the bar map, so it ends at the
        // replacement.
        Assert.Same(replacement, result.ConstraintMap[link].Subsequent);
        Assert.Empty(result.ActivityBarMap[t1].ResourceBars);
        Assert.Same(result.NodeMap[msRoot.Nodes[0]], result.ActivityBarMap[ms].GetTreeNode(TreeId.Milestone));
        Assert.Equal(gb.Name, result.ActivityBarMap[gb].Name);
    }

    [Fact]
    public void CancellationStopsTheWalkAndWrongTreesAreRejected()
    {
        var src = NewDoc();
        var a = Group(src, Tree1(src), "A");
        Task(src, a, "T1", 1, 1);
        var dst = NewDoc();
        var p = Group(dst, Tree1(dst), "P");
        using var cts = new CancellationTokenSource();
        // The callback cancels the token as soon as the first node has been copied.
        var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dst, NodeProjected = (_, _) => cts.Cancel() };

        Assert.ThrowsAny<OperationCanceledException>(() => projector.Project(p, new[] { a }, cts.Token));
        // The walk stops after A is copied, before any of its children.
        Assert.Empty(Assert.Single(p.Nodes).Nodes);
        // An already cancelled token throws before any node is added, so P still has one child.
        Assert.ThrowsAny<OperationCanceledException>(() => projector.Project(p, new[] { a }, cts.Token));
        Assert.Single(p.Nodes);

        // A resource-tree parent is not supported, and Tree1 nodes under the Milestone root throw
        // ArgumentException.
        Assert.Throws<NotSupportedException>(() => projector.Project(dst.Document.GetRootNode(TreeId.Resource), new[] { a }, CancellationToken.None));
        Assert.Throws<ArgumentException>(() => projector.Project(dst.Document.GetRootNode(TreeId.Milestone), new[] { a }, CancellationToken.None));
    }

    [Fact]
    public void TermsSpanTheFirstStartAndFinishOfTheMappedBars()
    {
        var src = NewDoc();
        var a = Group(src, Tree1(src), "A");
        Task(src, a, "T1", 5, 1);
        Task(src, a, "T2", 1, 2);
        var b = Group(src, Tree1(src), "B");
        Task(src, b, "T3", 10, 2);
        var dst = NewDoc();
        var p = Group(dst, Tree1(dst), "P");
        var projector = new KzProjector { SourceKzCommand = src, DestinationKzCommand = dst };
        // An empty result has no bars to span, so both terms are null.
        Assert.Null(new ProjectionResult().GetSourceTerm());
        Assert.Null(new ProjectionResult().GetDestinationTerm());

        var first = projector.Project(p, new[] { a }, CancellationToken.None);
        // A's tasks run from day 5 to day 6 and day 1 to day 3, so the source starts on day 1 and
        // the unchanged copies end on day 6.
        Assert.Equal(new DateTime(2024, 4, 1), first.GetSourceTerm()?.Start);
        Assert.Equal(new DateTime(2024, 4, 6), first.GetDestinationTerm()?.End);

        projector.ProjectTaskBar = (bar, node) =>
        {
            var copy = projector.CreateCopyActivityBar(bar, node);
            // Each copy is shifted by a week, so T3, from day 10 to day 12, lands on day 17 to day
            // 19 in the destination.
            copy.Schedule = new(copy.StartDate.Value.AddDays(7), copy.FinishDate.Value.AddDays(7));
            return copy;
        };
        var second = projector.Project(p, new[] { b }, CancellationToken.None);
        // Merge returns the result it was called on, and merging null leaves it unchanged.
        Assert.Same(first, first.Merge(second).Merge(null));
        // T1, T2 and T3; no group bars were created, so the bar map holds only these three.
        Assert.Equal(3, first.ActivityBarMap.Count);
        Assert.Equal(new DateTime(2024, 4, 1), first.GetSourceTerm()?.Start);
        Assert.Equal(new DateTime(2024, 4, 12), first.GetSourceTerm()?.End);
        Assert.Equal(new DateTime(2024, 4, 1), first.GetDestinationTerm()?.Start);
        // The destination term now runs from the first copy's day 1 to the shifted T3's day 19.
        Assert.Equal(new DateTime(2024, 4, 19), first.GetDestinationTerm()?.End);
    }
}
