/*
 * Builds small project networks through the command object and checks what the document holds
 * afterwards. The checks cover the round trip through save and load, group-bar roll-up, detaching
 * and deleting bars, resource assignment, moving bars between tree nodes, and the errors raised
 * for wrong targets. Each test starts from a fresh document made by NewCommand. It then works only
 * through the command's methods. Results are read back from the document's bar, constraint and
 * resource-bar collections and from the tree nodes.
 */
using Privozo.DataType;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.Foundation;
using ZalriTra.KzdLib.KzTools;
using Xunit;

namespace Tests;

public class NetworkTests
{
    /// <summary>
    /// Returns a command over a new document after InitializeDocument has run; every test in this
    /// class starts from this state before it reads any root node.
    /// </summary>
    static KZCommand NewCommand()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        return cmd;
    }

    /// <summary>
    /// Sets the code through S_CODE and the description through S_DES; later asserts read the same
    /// values back as Code and Name, so the description ends up as "G1 name" for code "G1".
    /// </summary>
    static KzTreeNode Group(KZCommand cmd, KzTreeNode parent, string code)
    {
        var node = cmd.InsertGroupNode(parent, 0);
        node.S_CODE = new UPString(code);
        node.S_DES = code + " name";
        return node;
    }

    /// <summary>
    /// Runs from 08:00 on day `from` to 17:00 on day `to` of one fixed month, so ranges built from
    /// the same two days compare equal.
    /// </summary>
    static DateTimeRange Days(int from, int to) => new(new DateTime(2026, 4, from, 8, 0, 0), new DateTime(2026, 4, to, 17, 0, 0));

    [Fact]
    public void SmallNetworkSurvivesSaveAndOpen()
    {
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "network.kzd");
        var cmd = NewCommand();
        cmd.InsertNewResourceMaster("CR", "Crane");
        var root = cmd.Document.GetRootNode(TreeId.Tree1);
        var group = Group(cmd, root, "G1");
        var leaf = cmd.InsertLeafNode(group);

        var dig = cmd.CreateActivityBar();
        dig.Name = "Dig";
        cmd.MoveBar(dig, leaf);
        dig.Schedule = Days(1, 3);
        dig.PlannedSchedule = Days(2, 6);
        dig.Duration = TimeSpan.FromHours(9);
        // The values set on Dig from here to the read-only mask are each checked again after the
        // reload.
        dig.WorkPattern = 3;
        dig.Notes[2] = "soft ground";
        dig.RelatedUrls[1] = new RelatedUrl("site", "http://example.org/site");
        dig.READONLY_FIELDS = (ulong)(FieldTypeA.DES | FieldTypeA.NOTE3);
        var pour = cmd.CreateActivityBar();
        pour.Name = "Pour";
        var done = cmd.CreateMilestone();
        done.Name = "Done";

        // Only this link gets non-default type, lead, duration and line settings; the Pour-to-Done
        // link keeps its defaults.
        var link = cmd.CreateConstraint(dig, pour);
        link.S_TYPEC = 2;
        link.S_LEADC = 30;
        link.Duration = TimeSpan.FromHours(1);
        link.SetLineType(TreeId.Tree1, 3);
        link.SetThickLine(TreeId.Tree1);
        link.IsHidden = true;
        cmd.CreateConstraint(pour, done);
        var crane = cmd.InsertResourceBar(pour, -1, "CR");
        crane.Quantity = 2;
        crane.Lead = TimeSpan.FromMinutes(10);
        crane.Duration = TimeSpan.FromHours(2);
        // Passing true lets roll-up create the missing group bar for G1, which gives the fourth
        // activity bar counted after loading.
        cmd.RollUpGroupBars(root, true);

        cmd.SaveDocument(path);
        // The assertions below read only the reloaded document, so they check what the file kept,
        // not the objects built above.
        var doc = KzCommandExtensions.LoadDocumentFrom(path).Document;

        // Four bars: Dig, Pour, the Done milestone and the group bar that roll-up made for G1.
        Assert.Equal(4, doc.ActivityBars.Count);
        var dig2 = doc.ActivityBars.Single(a => a.Name == "Dig");
        Assert.Equal(Days(1, 3), dig2.Schedule);
        Assert.Equal(Days(2, 6), dig2.PlannedSchedule);
        Assert.Equal(TimeSpan.FromHours(9), dig2.Duration);
        Assert.Equal(3, dig2.WorkPattern);
        // S_EF3 was never set on Dig, so both calls format the minimum DateTime; the second flag
        // switches to the year-first slash style.
        Assert.Equal(("01-Jan-0001", "0001/01/01"), (dig2.GetFieldString("S_EF3", false, false, false, false), dig2.GetFieldString("S_EF3", true, false, false, false)));
        Assert.Equal("soft ground", dig2.Notes[2]);
        Assert.Equal(new RelatedUrl("site", "http://example.org/site"), dig2.RelatedUrls[1]);
        Assert.Equal(FieldTypeA.DES | FieldTypeA.NOTE3, (FieldTypeA)dig2.READONLY_FIELDS);
        Assert.Equal("G1", dig2.GetTreeNode(TreeId.Tree1).Parent.Code);
        Assert.True(doc.ActivityBars.Single(a => a.Name == "Done").GetTreeNode(TreeId.Milestone) != null);

        // G1's group bar spans only Dig's schedule, because Pour has no dates and does not sit
        // under G1.
        var groupBar = doc.ActivityBars.Single(a => a.IsGroupBar);
        Assert.Equal(("G1", "G1 name"), (groupBar.Code, groupBar.Name));
        Assert.Equal(Days(1, 3), groupBar.Schedule);
        Assert.Same(dig2.GetTreeNode(TreeId.Tree1).Parent, groupBar.GetTreeNode(TreeId.Tree1));
        // Roll-up put no bar on the root node itself.
        Assert.Empty(doc.GetRootNode(TreeId.Tree1).AbstractBars);

        Assert.Equal(2, doc.Constraints.Count);
        // Dig has only the link to Pour; the Pour-to-Done link appears only on those two bars.
        var link2 = Assert.Single(dig2.Constraints);
        Assert.Equal("Pour", link2.Subsequent.Name);
        Assert.Equal((2, 30, TimeSpan.FromHours(1), 3, true, true),
            (link2.S_TYPEC, link2.S_LEADC, link2.Duration, link2.GetLineType(TreeId.Tree1), link2.IsThickLine(TreeId.Tree1), link2.IsHidden));

        var crane2 = Assert.Single(doc.ResourceBars);
        Assert.Equal(("CR", 2.0, TimeSpan.FromMinutes(10), TimeSpan.FromHours(2), "Pour"),
            (crane2.ResourceCode, crane2.Quantity, crane2.Lead, crane2.Duration, crane2.ActivityBar.Name));
        // A resource bar sits under a node whose parent carries the resource code, here the CR
        // master.
        Assert.Equal("CR", crane2.GetTreeNode(TreeId.Resource).Parent.Code);
    }

    [Fact]
    public void RollUpSpansEachGroupOverTheBarsBelowIt()
    {
        var cmd = NewCommand();
        var root = cmd.Document.GetRootNode(TreeId.Tree1);
        var outer = Group(cmd, root, "OUT");
        var inner = Group(cmd, outer, "IN");
        var bare = Group(cmd, outer, "BARE");
        var innerLeaf = cmd.InsertLeafNode(inner);
        var outerLeaf = cmd.InsertLeafNode(outer);
        cmd.InsertLeafNode(bare);
        var early = cmd.CreateActivityBar();
        early.Schedule = Days(2, 4);
        cmd.MoveBar(early, innerLeaf);
        var late = cmd.CreateActivityBar();
        late.Schedule = Days(3, 9);
        cmd.MoveBar(late, outerLeaf);
        var undated = cmd.CreateActivityBar();
        cmd.MoveBar(undated, outerLeaf);
        cmd.CreateActivityBar().Schedule = Days(1, 20); // stays unsorted

        // A group bar is made by hand only for the outer group, so the first roll-up, which
        // creates nothing, still has a bar to update.
        var outerBar = cmd.CreateGroupBar(outer);
        cmd.RollUpGroupBars(root, false);
        // The outer group spans early (day 2 to day 4) and late (day 3 to day 9), giving day 2 to
        // day 9; the undated bar adds nothing and the unsorted bar lies outside the group.
        Assert.Equal(Days(2, 9), outerBar.Schedule);
        // S_DU holds the span in minutes: 7 days and 9 hours, which is 10080 + 540 = 10620
        // minutes.
        Assert.Equal((int)(Days(2, 9).End - Days(2, 9).Start).TotalMinutes, outerBar.S_DU);
        // With false, roll-up updates existing group bars but does not create one for the inner
        // group.
        Assert.Empty(inner.AbstractBars);

        // With true it adds group bars that are missing, but only to groups that have dated bars
        // below them.
        cmd.RollUpGroupBars(root, true);
        var innerBar = Assert.Single(inner.AbstractBars.OfType<ActivityBar>());
        Assert.Equal(Days(2, 4), innerBar.Schedule);
        Assert.Same(outerBar, Assert.Single(outer.AbstractBars));
        Assert.Empty(bare.AbstractBars);
        Assert.Empty(root.AbstractBars);
        Assert.Empty(root.LastNode.AbstractBars);
        // Six bars: early, late, undated, the unsorted one, the manual outer group bar and the new
        // inner one.
        Assert.Equal(6, cmd.Document.ActivityBars.Count);
    }

    [Fact]
    public void DetachReattachAndDeleteCarryLinksAndResourceBars()
    {
        var cmd = NewCommand();
        var doc = cmd.Document;
        cmd.InsertNewResourceMaster("CR", "Crane");
        var a = cmd.CreateActivityBar();
        var b = cmd.CreateActivityBar();
        var c = cmd.CreateActivityBar();
        var ab = cmd.CreateConstraint(a, b);
        var bc = cmd.CreateConstraint(b, c);
        var crane = cmd.InsertResourceBar(b, -1, "CR");
        // The resource node and the chart node are kept so the test can check them after the
        // delete, when b no longer points to them.
        var craneNode = crane.GetTreeNode(TreeId.Resource);
        var chartNode = b.GetTreeNode(TreeId.Tree1);

        // Detaching takes b's links and resource bars out of the document and out of its
        // neighbours' link lists as well.
        cmd.DetachActivityBar(b);
        Assert.DoesNotContain(b, doc.ActivityBars);
        Assert.Empty(doc.Constraints);
        Assert.Empty(doc.ResourceBars);
        Assert.Empty(a.Constraints);
        Assert.Empty(c.Constraints);

        // Reattaching restores the links and the resource bar in their first order, so the array
        // comparisons below depend on ab coming before bc.
        cmd.ReattachActivityBar(b);
        Assert.Contains(b, doc.ActivityBars);
        Assert.Equal(new[] { ab, bc }, doc.Constraints);
        Assert.Equal(new[] { crane }, doc.ResourceBars);
        Assert.Equal(new[] { ab }, a.Constraints);
        Assert.Equal(new[] { bc }, c.Constraints);
        Assert.Equal(2, b.Constraints.Count);

        // Deleting a link drops it from the document and from the bars at both of its ends.
        cmd.DeleteConstraint(ab);
        Assert.Equal(new[] { bc }, doc.Constraints);
        Assert.Empty(a.Constraints);
        Assert.Equal(new[] { bc }, b.Constraints);

        // Deleting b also removes its remaining link, its resource bar and its entries on both
        // tree nodes saved above.
        cmd.DeleteActivityBar(b);
        Assert.DoesNotContain(b, doc.ActivityBars);
        Assert.Empty(doc.Constraints);
        Assert.Empty(c.Constraints);
        Assert.Empty(doc.ResourceBars);
        Assert.DoesNotContain(crane, craneNode.AbstractBars);
        Assert.DoesNotContain(b, chartNode.AbstractBars);

        // chart 6 takes no task bar, so none of its rows holds one
        Assert.All(doc.RootNodes[(int)TreeId.Tree6].EnumerateSelfAndDescendants(), n => Assert.Empty(n.AbstractBars));
    }

    [Fact]
    public void ResourceAssignmentsFollowTheResourceTree()
    {
        var cmd = NewCommand();
        var doc = cmd.Document;
        cmd.InsertNewResourceMaster("CR", "Crane");
        cmd.InsertNewResourceMaster("TR", "Truck");
        var resRoot = doc.GetRootNode(TreeId.Resource);
        var a = cmd.CreateActivityBar();
        // While an activity has no resource, it sits on the resource tree's unsorted leaf; this
        // reference is used to check when it leaves and comes back.
        var unsortedLeaf = a.GetTreeNode(TreeId.Resource);

        var crane = cmd.InsertResourceBar(a, -1, "CR");
        // The resource bar goes under the CR master, and the activity itself then leaves the
        // resource tree.
        Assert.Equal("CR", crane.GetTreeNode(TreeId.Resource).Parent.Code);
        Assert.Contains(crane, crane.GetTreeNode(TreeId.Resource).AbstractBars);
        Assert.Null(a.GetTreeNode(TreeId.Resource));
        Assert.DoesNotContain(a, unsortedLeaf.AbstractBars);
        // An unknown resource code throws KZCommandException.
        Assert.Throws<KZCommandException>(() => cmd.InsertResourceBar(a, -1, "NONE"));

        // Changing the resource moves the bar to the first child node of the TR master and updates
        // its code.
        cmd.UpdateResourceBar(crane, doc.GetResources().Single(r => r.ResourceCode == "TR"));
        Assert.Equal("TR", crane.ResourceCode);
        Assert.Same(resRoot.Nodes.Single(n => n.Code == "TR").Nodes[0], crane.GetTreeNode(TreeId.Resource));

        // Removing the only resource bar puts the activity back on the unsorted leaf.
        cmd.RemoveResourceBar(crane);
        Assert.Empty(a.ResourceBars);
        Assert.Empty(doc.ResourceBars);
        Assert.Contains(a, unsortedLeaf.AbstractBars);

        cmd.InsertResourceBar(a, -1, "CR");
        cmd.InsertResourceBar(a, -1, "TR");
        // Removes both assignments at once and returns the activity to the same unsorted leaf.
        cmd.RemoveAllResourcesFromActivityBar(a);
        Assert.Empty(doc.ResourceBars);
        Assert.Empty(resRoot.Nodes.SelectMany(n => n.Nodes).SelectMany(n => n.AbstractBars).OfType<ResourceBar>());
        Assert.Same(unsortedLeaf, a.GetTreeNode(TreeId.Resource));
    }

    [Fact]
    public void MoveBarPlacesBarsAndRejectsWrongDestinations()
    {
        var cmd = NewCommand();
        var doc = cmd.Document;
        cmd.InsertNewResourceMaster("CR", "Crane");
        cmd.InsertNewResourceMaster("TR", "Truck");
        var group = Group(cmd, doc.GetRootNode(TreeId.Tree1), "G1");
        var leaf = cmd.InsertLeafNode(group);
        var a = cmd.CreateActivityBar();
        var from = a.GetTreeNode(TreeId.Tree1);

        cmd.MoveBar(a, leaf);
        Assert.Same(leaf, a.GetTreeNode(TreeId.Tree1));
        Assert.Contains(a, leaf.AbstractBars);
        Assert.DoesNotContain(a, from.AbstractBars);
        // A group node is not a valid target for an activity bar.
        Assert.Throws<KZCommandException>(() => cmd.MoveBar(a, group));

        var crane = cmd.InsertResourceBar(a, -1, "CR");
        var truckMaster = doc.GetRootNode(TreeId.Resource).Nodes.Single(n => n.Code == "TR");
        // Moving a resource bar onto another master's first child reassigns it, so its
        // ResourceCode becomes TR.
        cmd.MoveBar(crane, truckMaster.Nodes[0]);
        Assert.Equal("TR", crane.ResourceCode);
        Assert.Same(truckMaster.Nodes[0], crane.GetTreeNode(TreeId.Resource));
        // A resource bar may not move onto a master node itself, nor onto a chart leaf.
        Assert.Throws<KZCommandException>(() => cmd.MoveBar(crane, truckMaster));
        Assert.Throws<KZCommandException>(() => cmd.MoveBar(crane, leaf));

        var groupBar = cmd.CreateGroupBar(group);
        var other = Group(cmd, doc.GetRootNode(TreeId.Tree1), "G2");
        // A group bar cannot move to a different group.
        Assert.Throws<KZCommandException>(() => cmd.MoveBar(groupBar, other));

        // Moving the resource bar under the resource tree's last top-level node removes the
        // assignment entirely, not just its placement.
        cmd.MoveBar(crane, doc.GetRootNode(TreeId.Resource).LastNode.Nodes[0]);
        Assert.Empty(a.ResourceBars);
        Assert.Empty(doc.ResourceBars);
    }

    [Fact]
    public void GroupBarsAndLinksRejectWrongNodesAndBars()
    {
        var cmd = NewCommand();
        var group = Group(cmd, cmd.Document.GetRootNode(TreeId.Tree1), "G1");
        var leaf = cmd.InsertLeafNode(group);
        // A group bar is placed on the group node's own tree and is added to the document's
        // activity bars.
        var groupBar = cmd.CreateGroupBar(group);
        Assert.Equal(TreeId.Tree1, groupBar.HomeTreeId);
        Assert.Contains(groupBar, cmd.Document.ActivityBars);

        // A second group bar on the same group raises the dedicated exception type.
        Assert.Throws<MultipleGroupBarsException>(() => cmd.CreateGroupBar(group));
        var leafError = Assert.Throws<KZCommandException>(() => cmd.CreateGroupBar(leaf));
        // On a leaf the failure is a plain KZCommandException, not the multiple-group-bar type.
        Assert.IsNotType<MultipleGroupBarsException>(leafError);
        // Group bars cannot take links, and the failed call leaves no constraint behind.
        Assert.Throws<KZCommandException>(() => cmd.CreateConstraint(groupBar, cmd.CreateActivityBar()));
        Assert.Empty(cmd.Document.Constraints);
    }
}
