/*
 * Tests for resource masters in a document, driven through KZCommand. They cover inserting,
 * recoding, renaming, reordering, removing and updating masters, replacing availability periods,
 * the definition manager that holds edits until Commit, and ResourceProcessor rebuilding the
 * resource tree from the A_RDEF table. The helpers render document state as short strings, so each
 * assertion compares plain arrays. The tests show that codes are normalised by dropping spaces and
 * upper-casing ("crane a" becomes CRANEA), and that lookups ignore case. Every expected tree ends
 * with the unsorted master, whose code is empty. A few tests save to a temporary directory and
 * reopen the file to check persistence.
 */
using Privozo.DataType;
using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;
using ZalriTra.KzTools.Document;

namespace Tests;

public class ResourceTests
{
    /// <summary>
    /// Creates a command over a fresh, initialised document and appends one master per code, in the
    /// order given. Each is named "Name " + code, so later assertions expect names such as "Name
    /// A".
    /// </summary>
    private static KZCommand NewDoc(params string[] codes)
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        foreach (var code in codes)
            cmd.InsertNewResourceMaster(code, "Name " + code);
        return cmd;
    }

    // The resource tree's masters as "CODE:name"; the unsorted master shows as ":".
    private static string[] Masters(KZDocument doc) =>
        doc.GetRootNode(TreeId.Resource).Nodes.Select(n => n.Code + ":" + n.Name).ToArray();

    /// <summary>
    /// Codes in the order of the rows returned by GetResources, which the tests expect to follow
    /// master order.
    /// </summary>
    private static string[] Codes(KZDocument doc) => doc.GetResources().Select(r => r.ResourceCode).ToArray();

    // Each resource bar as "code@master node code/activity name".
    private static string[] Bars(KZDocument doc) => doc.ResourceBars
        .Select(b => b.ResourceCode + "@" + b.GetTreeNode(TreeId.Resource)?.Parent?.Code + "/" + b.ActivityBar.Name)
        .ToArray();

    /// <summary>
    /// Only month and day are printed; the year is dropped. Quantities use default double
    /// formatting, so 0.5 prints as "0.5" and 2 as "2".
    /// </summary>
    private static string[] Availability(KZCommand cmd) => cmd.GetResourceAvailabilities()
        .Select(a => $"{a.ResourceCode} {a.From:MM-dd}..{a.To:MM-dd} {a.Quantity}").ToArray();

    /// <summary>
    /// One calendar month of 2026 starting on the 1st. Month must be 1 to 11 because To uses month
    /// + 1. For example, Av("A", 3, 1) gives 03-01..04-01 with quantity 1, shown as "A 03-01..04-01
    /// 1".
    /// </summary>
    private static ResourceAvailability Av(string code, int month, double qty) => new ResourceAvailability
    {
        ResourceCode = code, From = new DateTime(2026, month, 1), To = new DateTime(2026, month + 1, 1), Quantity = qty,
    };

    [Fact]
    public void ResourcesAddedAssignedRecodedReorderedAndRemovedSurviveSaveAndOpen()
    {
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "site.kzd");
        var cmd = NewDoc();
        var doc = cmd.Document;
        // Arguments after the name are index, aggregation force and note, as the reopened rows
        // show. Index -1 appends, and "crane a" is stored as CRANEA.
        cmd.InsertNewResourceMaster("crane a", "Crane", -1, 2, "hired");
        cmd.InsertNewResourceMaster("Worker", "作業員");
        // Index 0 puts Pump ahead of the masters already added, which is why PUMP comes first in
        // the expected tree.
        cmd.InsertNewResourceMaster("pump", "Pump", 0);
        Assert.Equal(new[] { "PUMP:Pump", "CRANEA:Crane", "WORKER:作業員", ":Unsorted" }, Masters(doc));

        var pour = cmd.CreateActivityBar();
        pour.Name = "Pour";
        // Bars refer to masters by code without regard to case: "CraneA", "pump" and "worker" all
        // resolve.
        cmd.InsertResourceBar(pour, -1, "CraneA");
        cmd.InsertResourceBar(pour, -1, "pump");
        cmd.InsertResourceBar(pour, -1, "worker");
        // The periods are given out of date order; the reopened list comes back sorted by start.
        cmd.SetResourceAvailabilities(new[] { Av("cranea", 3, 1), Av("cranea", 1, 2) });

        // "cr 1" normalises to CR1, and the bars and availability of CRANEA follow it to the new
        // code.
        cmd.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["cranea"] = "cr 1" });
        cmd.RenameResource("CR1", "Big crane");
        // The reorder list must name every current code exactly once; case does not matter.
        cmd.ChangeResourceOrderOfResourceMaster(new[] { "worker", "CR1", "PUMP" });
        // Removing PUMP also drops its bar on Pour, so only two bars remain.
        cmd.RemoveResourceMaster("pump");

        var expectedBars = new[] { "CR1@CR1/Pour", "WORKER@WORKER/Pour" };
        Assert.Equal(new[] { "WORKER:作業員", "CR1:Big crane", ":Unsorted" }, Masters(doc));
        Assert.Equal(expectedBars, Bars(doc));

        cmd.SaveDocument(path);
        var opened = KzCommandExtensions.LoadDocumentFrom(path);
        Assert.Equal(new[] { "WORKER:作業員", "CR1:Big crane", ":Unsorted" }, Masters(opened.Document));
        // WORKER was inserted without aggregation force or note, so it reads 0 and an empty note,
        // which leaves a trailing space.
        Assert.Equal(new[] { "WORKER 作業員 0 ", "CR1 Big crane 2 hired" },
            opened.Document.GetResources().Select(r => $"{r.ResourceCode} {r.Name} {r.AggForce} {r.Note1}"));
        Assert.Equal(expectedBars, Bars(opened.Document));
        // Availability survives recoding and reopening and is listed by start date, January before
        // March.
        Assert.Equal(new[] { "CR1 01-01..02-01 2", "CR1 03-01..04-01 1" }, Availability(opened));
    }

    [Fact]
    public void InsertingPlacesTheRowAndNodeAtTheIndexAndRefusesAnExistingCode()
    {
        var cmd = NewDoc();
        var doc = cmd.Document;
        cmd.InsertNewResourceMaster("A", "Alpha", -1, 2, "note a");
        cmd.InsertNewResourceMaster("B", "Beta", -1, 3, "note b");
        cmd.InsertNewResourceMaster("C", "Gamma", 7);      // past the end: appended
        var act = cmd.CreateActivityBar();
        act.Name = "Act";
        cmd.InsertResourceBar(act, -1, "B");

        // Index 1 puts M between A and B. B's row and node shift down, but its bar stays under B.
        cmd.InsertNewResourceMaster("M", "Mid", 1, 9, "note m");

        Assert.Equal(new[] { "A Alpha 2 note a", "M Mid 9 note m", "B Beta 3 note b", "C Gamma 0 " },
            doc.GetResources().Select(r => $"{r.ResourceCode} {r.Name} {r.AggForce} {r.Note1}"));
        Assert.Equal(new[] { "A:Alpha", "M:Mid", "B:Beta", "C:Gamma", ":Unsorted" }, Masters(doc));
        Assert.Equal(new[] { "B@B/Act" }, Bars(doc));
        // The new master is a group node holding exactly one child node, like masters created by
        // other means.
        var master = doc.GetRootNode(TreeId.Resource).Nodes[1];
        Assert.True(master.IsGroupNode);
        Assert.Single(master.Nodes);

        // " m" normalises to M, which already exists. The insert is refused and leaves codes and
        // node count unchanged: four masters plus the unsorted one make five.
        var ex = Assert.Throws<KZCommandException>(() => cmd.InsertNewResourceMaster(" m", "Again", 0));
        Assert.Contains("already exists", ex.Message);
        Assert.Equal(new[] { "A", "M", "B", "C" }, Codes(doc));
        Assert.Equal(5, doc.GetRootNode(TreeId.Resource).NodesCount);
    }

    [Fact]
    public void RecodingMovesBarsAndAvailabilityAndRefusesUnknownOrTakenCodes()
    {
        var cmd = NewDoc("A", "B", "C");
        var doc = cmd.Document;
        var act = cmd.CreateActivityBar();
        act.Name = "Act";
        cmd.InsertResourceBar(act, -1, "A");
        cmd.InsertResourceBar(act, -1, "B");
        cmd.SetResourceAvailabilities(new[] { Av("A", 1, 1), Av("B", 2, 2) });

        // A swap passes, because the old codes are freed before the new ones are checked.
        cmd.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["a"] = "b", ["b"] = "a" });
        // Rows keep their positions and only their codes change, so the first row, still named
        // "Name A", now has code B.
        Assert.Equal(new[] { "B", "A", "C" }, Codes(doc));
        Assert.Equal(new[] { "B:Name A", "A:Name B", "C:Name C", ":Unsorted" }, Masters(doc));
        Assert.Equal(new[] { "B@B/Act", "A@A/Act" }, Bars(doc));
        // Availability moved with the codes. A now holds the February period of 2 that belonged to
        // B, and the list is ordered by code.
        Assert.Equal(new[] { "A 02-01..03-01 2", "B 01-01..02-01 1" }, Availability(cmd));

        // One unknown key (Z) rejects the whole map, so A is not recoded to D either, as the final
        // assertions confirm.
        var unknown = Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["A"] = "D", ["Z"] = "E" }));
        Assert.Contains("undefined resource code", unknown.Message);
        // C belongs to a master that is not being recoded, so it counts as taken.
        var taken = Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["A"] = "C" }));
        Assert.Contains("existing resource code", taken.Message);
        // Two masters mapped to the same new code are refused with the same message as a taken
        // code.
        var merged = Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["A"] = "D", ["B"] = "D" }));
        Assert.Contains("existing resource code", merged.Message);
        Assert.Equal(new[] { "B", "A", "C" }, Codes(doc));
        Assert.Equal(new[] { "B@B/Act", "A@A/Act" }, Bars(doc));
    }

    [Fact]
    public void ReorderingNeedsEveryCodeOnceAndKeepsTheRowsAndBars()
    {
        var cmd = NewDoc();
        var doc = cmd.Document;
        // A non-default aggregation force and note let the test check that reordering moves whole
        // rows.
        cmd.InsertNewResourceMaster("A", "Alpha", -1, 4, "na");
        cmd.InsertNewResourceMaster("B", "Beta");
        cmd.InsertNewResourceMaster("C", "Gamma");
        var act = cmd.CreateActivityBar();
        act.Name = "Act";
        cmd.InsertResourceBar(act, -1, "A");

        // An unknown code, a duplicate and a missing code are each refused, and none of them
        // changes the order.
        Assert.Contains("Unknown", Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceOrderOfResourceMaster(new[] { "C", "B", "Z" })).Message);
        Assert.Contains("Duplicate", Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceOrderOfResourceMaster(new[] { "C", "B", "B" })).Message);
        Assert.Contains("Lack", Assert.Throws<KZCommandException>(() =>
            cmd.ChangeResourceOrderOfResourceMaster(new[] { "C", "B" })).Message);
        Assert.Equal(new[] { "A", "B", "C" }, Codes(doc));

        // Lower-case codes are accepted; the new order is C, A, B.
        cmd.ChangeResourceOrderOfResourceMaster(new[] { "c", "a", "b" });
        Assert.Equal(new[] { "C:Gamma", "A:Alpha", "B:Beta", ":Unsorted" }, Masters(doc));
        // After reordering, index 1 is A, and its row still carries force 4 and note "na".
        var a = doc.GetResources()[1];
        Assert.Equal((4, "na"), (a.AggForce, a.Note1));
        Assert.Equal(new[] { "A@A/Act" }, Bars(doc));
    }

    [Fact]
    public void RemovingAMasterRemovesEveryBarAndAvailabilityOfItsCodeOnly()
    {
        var cmd = NewDoc("A", "B");
        var doc = cmd.Document;
        var first = cmd.CreateActivityBar();
        first.Name = "First";
        var second = cmd.CreateActivityBar();
        second.Name = "Second";
        // B gets two bars on First and one on Second, so its removal must clear bars from more
        // than one activity.
        cmd.InsertResourceBar(first, -1, "B");
        cmd.InsertResourceBar(first, -1, "B");
        cmd.InsertResourceBar(first, -1, "A");
        cmd.InsertResourceBar(second, -1, "B");
        cmd.SetResourceAvailabilities(new[] { Av("B", 1, 1), Av("A", 1, 2), Av("B", 2, 3) });

        // The lower-case code still matches B. All three B bars and both B periods go, and A's bar
        // and period stay.
        cmd.RemoveResourceMaster("b");

        Assert.Equal(new[] { "A" }, Codes(doc));
        Assert.Equal(new[] { "A:Name A", ":Unsorted" }, Masters(doc));
        Assert.Equal(new[] { "A@A/First" }, Bars(doc));
        // Each activity's own bar list also shrinks, not only the document's list.
        Assert.Single(first.ResourceBars);
        Assert.Empty(second.ResourceBars);
        Assert.Equal(new[] { "A 01-01..02-01 2" }, Availability(cmd));
    }

    [Fact]
    public void UpdateResourceWritesNameAggregationAndNoteAndRefusesAnUnknownCode()
    {
        var cmd = NewDoc("A", "B");
        var doc = cmd.Document;
        // The resource object read from the document is edited and then written back through
        // UpdateResource.
        var b = doc.GetResources()[1];
        b.Name = "Excavator";
        b.AggForce = 3;
        b.Note1 = "rented";

        cmd.UpdateResource(b);

        var stored = doc.GetResources()[1];
        Assert.Equal(("B", "Excavator", 3, "rented"), (stored.ResourceCode, stored.Name, stored.AggForce, stored.Note1));
        // The new name also reaches the master node in the resource tree.
        Assert.Equal(new[] { "A:Name A", "B:Excavator", ":Unsorted" }, Masters(doc));

        // The resource comes from another document, and its code Z is not defined here, so the
        // update is refused.
        var foreign = NewDoc("Z").Document.GetResources()[0];
        Assert.Throws<KZCommandException>(() => cmd.UpdateResource(foreign));
    }

    [Fact]
    public void AvailabilitiesAreReplacedAsAWholeAndListedByCodeThenStart()
    {
        var cmd = NewDoc("A", "B");
        cmd.SetResourceAvailabilities(new[] { Av("b", 5, 1) });
        cmd.SetResourceAvailabilities(new[] { Av("b", 3, 1.5), Av("a", 6, 2), Av("b", 1, 4), Av("a", 2, 0.5) });

        Assert.Equal(new[] { "A 02-01..03-01 0.5", "A 06-01..07-01 2", "B 01-01..02-01 4", "B 03-01..04-01 1.5" },
            Availability(cmd));

        cmd.SetResourceAvailabilities(Array.Empty<ResourceAvailability>());
        Assert.Empty(cmd.GetResourceAvailabilities());
    }

    // Builds the same document twice: A, B, C with bars on A, B and C and availability for B.
    private static KZCommand Twin()
    {
        // Bars are inserted in A, B, C order, so before any edit Bars lists them in that order.
        var cmd = NewDoc("A", "B", "C");
        var act = cmd.CreateActivityBar();
        act.Name = "Act";
        foreach (var code in new[] { "A", "B", "C" })
            cmd.InsertResourceBar(act, -1, code);
        cmd.SetResourceAvailabilities(new[] { Av("B", 1, 1) });
        return cmd;
    }

    [Fact]
    public void ManagerKeepsEditsPendingAndCommitsThemAsTheDirectCallsWould()
    {
        var viaManager = Twin();
        var manager = viaManager.GetResourceDefinitionManager();
        // "n ew" normalises to NEW. The trailing 1 is the index, matching the direct
        // InsertNewResourceMaster call made later.
        manager.Add("n ew", "New", 5, "fresh", 1);
        manager.Rename("c", "Renamed");
        manager.Remove("A");
        manager.ChangeCode("b", "A");         // takes the code that A freed
        // Reorder names the codes as they stand after the pending edits: A is now the former B,
        // and NEW is the added master.
        manager.Reorder(new[] { "C", "A", "NEW" });
        // Find reads the pending state: NEW exists, and B is gone because its master was recoded
        // to A.
        Assert.Equal("New", manager.Find("new").Name);
        Assert.Null(manager.Find("B"));

        // Until Commit, the document still shows the original three masters and their bars.
        var doc = viaManager.Document;
        Assert.Equal(new[] { "A", "B", "C" }, Codes(doc));
        Assert.Equal(new[] { "A@A/Act", "B@B/Act", "C@C/Act" }, Bars(doc));

        // Commit applies every pending edit to the document.
        manager.Commit();

        // The same edits as direct calls, in the same order, build the reference document.
        var direct = Twin();
        direct.InsertNewResourceMaster("NEW", "New", 1, 5, "fresh");
        direct.RenameResource("C", "Renamed");
        direct.RemoveResourceMaster("A");
        direct.ChangeResourceCodeOfResourceMaster(new Dictionary<string, string> { ["B"] = "A" });
        direct.ChangeResourceOrderOfResourceMaster(new[] { "C", "A", "NEW" });

        // "A:Name B" shows that the recoded master kept B's name while taking the code A gave up.
        Assert.Equal(new[] { "C:Renamed", "A:Name B", "NEW:New", ":Unsorted" }, Masters(doc));
        Assert.Equal(Masters(direct.Document), Masters(doc));
        Assert.Equal(direct.Document.GetResources().Select(r => $"{r.ResourceCode} {r.Name} {r.AggForce} {r.Note1}"),
            doc.GetResources().Select(r => $"{r.ResourceCode} {r.Name} {r.AggForce} {r.Note1}"));
        // A's original bar was removed with it, and B's bar now sits under code A.
        Assert.Equal(new[] { "A@A/Act", "C@C/Act" }, Bars(doc));
        // Bars are compared after sorting, so only the set of bars has to match the direct route.
        Assert.Equal(Bars(direct.Document).Order(), Bars(doc).Order());
        // B's availability moved with its master to code A.
        Assert.Equal(new[] { "A 01-01..02-01 1" }, Availability(viaManager));
        // After Commit, the manager's list follows the committed order.
        Assert.Equal(new[] { "C", "A", "NEW" }, manager.Resources.Select(r => r.ResourceCode));
    }

    // Each master in the resource tree as "CODE:activities of the bars on its rows".
    private static string[] Rows(KZDocument doc) => doc.GetRootNode(TreeId.Resource).Nodes
        .Select(n => n.Code + ":" + string.Join(",", n.Nodes.SelectMany(l => l.AbstractBars).Select(b => b.GetActivityBar().Name)))
        .ToArray();

    [Fact]
    public void ManagerGivesAFreedCodeToAnotherMasterInOneCommit()
    {
        var cmd = NewDoc("A", "B", "C");
        foreach (var code in new[] { "A", "B" })
        {
            var act = cmd.CreateActivityBar();
            act.Name = "on" + code;
            cmd.InsertResourceBar(act, -1, code);
        }
        var manager = cmd.GetResourceDefinitionManager();
        // Removing B frees its code, and the recode to B in the same commit takes it.
        manager.Remove("B");
        manager.ChangeCode("A", "B");
        manager.Commit();

        // A's bar stays on its row, now coded B. C has no bars. The bar that was on the removed B
        // ends up on the unsorted master with its empty code.
        var expected = new[] { "B:onA", "C:", ":onB" };
        Assert.Equal(expected, Rows(cmd.Document));
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "freed.kzd");
        cmd.SaveDocument(path);
        // The same layout is read back after saving and reopening.
        Assert.Equal(expected, Rows(KzCommandExtensions.LoadDocumentFrom(path).Document));
    }

    [Fact]
    public void ManagerRefusesUnknownEmptyAndDuplicateCodesWithoutChangingItsList()
    {
        var manager = NewDoc("A", "B").GetResourceDefinitionManager();

        // A code that is blank after normalising is refused.
        Assert.Throws<KZCommandException>(() => manager.Add(" ", "Blank"));
        // "b" matches the existing B, so the add is refused.
        Assert.Throws<KZCommandException>(() => manager.Add("b", "Twice"));
        Assert.Throws<KZCommandException>(() => manager.Rename("Z", "Nobody"));
        Assert.Throws<KZCommandException>(() => manager.ChangeCode("Z", "Y"));
        // An empty new code is refused, just like a code already taken by another master.
        Assert.Throws<KZCommandException>(() => manager.ChangeCode("A", ""));
        Assert.Throws<KZCommandException>(() => manager.ChangeCode("A", "b"));
        // Reorder is refused when a code is missing, unknown or repeated.
        Assert.Throws<KZCommandException>(() => manager.Reorder(new[] { "B" }));
        Assert.Throws<KZCommandException>(() => manager.Reorder(new[] { "B", "Z" }));
        Assert.Throws<KZCommandException>(() => manager.Reorder(new[] { "B", "B" }));
        // Remove reports an unknown code by returning false rather than throwing.
        Assert.False(manager.Remove("Z"));
        manager.ChangeCode("A", " a");        // the same code after normalising: no change

        // No refused call changed the manager's list.
        Assert.Equal(new[] { "A", "B" }, manager.Resources.Select(r => r.ResourceCode));
        Assert.Equal("Name A", manager.Find("a").Name);
    }

    [Fact]
    public void ProcessorRebuildsTheTreeFromTheTableAndReportsAddedAndRemovedMasters()
    {
        var cmd = NewDoc("A", "B");
        var doc = cmd.Document;
        var act = cmd.CreateActivityBar();
        act.Name = "Act";
        var bar = cmd.InsertResourceBar(act, -1, "B");
        // The node references are captured before the table is edited, so the test can check
        // whether the same objects survive.
        var nodeB = doc.GetRootNode(TreeId.Resource).Nodes[1];
        var nodeA = doc.GetRootNode(TreeId.Resource).Nodes[0];
        // The A_RDEF rows are edited directly, bypassing the command: A is removed and a row for x
        // is put in its place.
        var table = doc.KZDataSet.Tables["A_RDEF"];
        table.Rows.RemoveAt(0);
        var row = table.NewRow();
        row["CODE"] = new UPString("x");
        row["DES"] = "Ex";
        table.Rows.InsertAt(row, 0);

        var processor = new ResourceProcessor(doc);
        // Rebuilds the resource tree's masters from the current A_RDEF rows.
        processor.MergeTREE_RFromA_RDEF();

        Assert.Equal(new[] { "X:Ex", "B:Name B", ":Unsorted" }, Masters(doc));
        // B's existing node object is reused rather than replaced, and its bar still hangs under
        // it.
        Assert.Same(nodeB, doc.GetRootNode(TreeId.Resource).Nodes[1]);
        Assert.Same(nodeB, bar.GetTreeNode(TreeId.Resource).Parent);
        // The processor reports X as the only added master and A's old node as the only removed
        // one.
        Assert.Equal(new[] { "X" }, processor.AddedNodes.Select(n => n.Code));
        Assert.Equal(new[] { nodeA }, processor.RemovedNodes);
        var added = processor.AddedNodes[0];
        // A master added by the merge gets the same shape as an inserted one: a group node with a
        // single child.
        Assert.True(added.IsGroupNode);
        Assert.Single(added.Nodes);
    }
}
