/*
 * Tests document settings held in a KZDocument's DataSet tables and reached through KZDocument and
 * KZCommand. One test changes many settings, saves, reopens and reads them all back through both
 * the document and a new command over it. Others check how the AUTOROLLUP value is packed, how
 * TIMENOW is cut down to the calendar unit, what absent options read as, how dialog field titles
 * fall back to defaults, and which read-only fields and symbols new bars and nodes receive.
 * Several tests edit or clear table rows such as X_OPT, A_ANA, A_GLOBAL, A_DA and A_DC directly to
 * reach states the API alone would not produce.
 */
using System.Data;
using Privozo.DataType;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzTools.Document;
using ZalriTra.KzTools.Util;
using Xunit;

namespace Tests;

public class SettingsTests
{
    /// <summary>
    /// setReadOnlyFields is passed to the command, which then gives new bars and nodes the
    /// document's default read-only fields.
    /// </summary>
    static KZCommand NewDocument(bool setReadOnlyFields = false)
    {
        var cmd = new KZCommand(new KZDocument(), setReadOnlyFields);
        cmd.InitializeDocument();
        return cmd;
    }

    /// <summary>
    /// The file is loaded before the temporary directory is disposed, so the returned document no
    /// longer needs it.
    /// </summary>
    static KZDocument SaveAndOpen(KZCommand cmd)
    {
        using var dir = new TemporaryDirectory();
        var path = Path.Combine(dir.Path, "settings.kzd");
        cmd.SaveDocument(path);
        return KzCommandExtensions.LoadDocumentFrom(path).Document;
    }

    [Fact]
    public void ChangedSettingsSurviveSaveAndOpen()
    {
        var cmd = NewDocument();
        var doc = cmd.Document;
        var from = new DateTime(2030, 4, 1);
        doc.ProjectTitle = "New hall";
        doc.ProjectEditFrom = from;
        doc.ProjectEditUntil = from.AddMonths(6);
        doc.DefaultStoredObjIdPrefix = new UPString("OB_");
        doc.DefaultStoredNodeIdPrefix = new UPString("ND_");
        cmd.CalendarUnit = 20;
        cmd.DurationDisplayUnit = 30;
        cmd.SetResourceUnit(60);
        cmd.SetBackgroundCalendarNumber(2);
        cmd.SetVisibleDateFrom(from.AddDays(3));
        doc.SetTimeNow(new DateTime(2030, 4, 2, 10, 47, 0));
        doc.EnableGroupBarAutoRollUp(TreeId.Tree2, true);
        cmd.SetExtraOption("TOTAL_RESOURCE_ENABLED", 1);
        cmd.SetResourceDurationEnabled(true);
        cmd.SetProjectAttribute(3, "Client", "City");
        cmd.SetGlobalOption("LEVEL", 7);
        cmd.SetGlobalOption("PATH", "c:/x:y");
        cmd.SetViewName(TreeId.Tree3, "By floor");
        // No UrlType is set, and the reopened entry reads Ourl.GENERAL.
        doc.SetOurls(new[] { new Ourl { DisplayName = "Site", Url = "http://example.org/a", Status = 5 } });
        doc.SetDefaultReadOnlyFields(ActivityType.TaskBar, FieldTypeA.CODE | FieldTypeA.ES1);
        doc.SetDefaultReadOnlyFields(TreeId.Tree4, FieldTypeA.DES);
        doc.SetDefaultTrdefReadOnlyFields(TreeId.Tree5, (FieldTypeWBSINFO)0x30);
        doc.SetBbodyOption("DEFAULT_A_CSYM_1", 33);
        doc.SetBbodyOption("DEFAULT_MS_CSYM_1", 7);
        // TextType holds values 1 to 9, so the round trip checks a full array and not just a
        // single value.
        var layout = new BarLayout
        {
            PercentHeight = 80, DateFormat = "MM/dd", BarType = BarType.PlannedBar,
            TextType = Enumerable.Range(1, 9).Select(i => (TextType)i).ToArray(),
            DelimiterType = 2, LogFont = new LogFont { Height = -12, Weight = 700, FaceName = "Sans" },
        };
        doc.SetBarLayout(TreeId.Tree1, new[] { layout });
        // Rows are added with three values in column order, and only key and value come back
        // through GetOhides.
        var hide = doc.KZDataSet.Tables["A_OHIDE"];
        hide.Rows.Add(1, "A", "first");
        hide.Rows.Add(2, "B", "second");

        var loaded = SaveAndOpen(cmd);
        // A second command over the reopened document reads the settings that are exposed only
        // through KZCommand.
        var back = new KZCommand(loaded);

        Assert.Equal("New hall", loaded.ProjectTitle);
        Assert.Equal(from, loaded.ProjectEditFrom);
        Assert.Equal(from.AddMonths(6), loaded.ProjectEditUntil);
        Assert.Equal(new UPString("OB_"), loaded.DefaultStoredObjIdPrefix);
        Assert.Equal(new UPString("ND_"), loaded.DefaultStoredNodeIdPrefix);
        Assert.Equal(30, loaded.CalendarUnit);
        Assert.Equal(30, back.CalendarUnit);
        Assert.Equal(60, loaded.DurationUnit);
        Assert.Equal(60, back.DurationDisplayUnit);
        Assert.Equal(60, loaded.ResourceUnit);
        Assert.Equal(2, loaded.BackgroundCalendarNumber);
        Assert.Equal(from.AddDays(3), loaded.VisibleDateFrom);
        // TIMENOW is stored cut down to a whole calendar unit: 10:47 reads back as 10:30 with the
        // reopened 30-minute unit.
        Assert.Equal(new DateTime(2030, 4, 2, 10, 30, 0), loaded.TimeNow);
        Assert.Equal(new DateTime(2030, 4, 2, 10, 30, 0), loaded.GetTimeNow());
        Assert.True(loaded.IsEnabledGroupBarAutoRollUp(TreeId.Tree2));
        Assert.False(loaded.IsEnabledGroupBarAutoRollUp(TreeId.Tree1));
        Assert.True(loaded.IsTotalResourceEnabled);
        Assert.True(loaded.IsResourceDurationEnabled);
        var attribute = back.GetProjectAttribute(3);
        Assert.Equal(("Client", "City"), (attribute.Name, attribute.Value));
        Assert.Equal(7, back.GetGlobalIntegerOption("LEVEL"));
        Assert.Equal("c:/x:y", back.GetGlobalStringOption("PATH"));
        Assert.Equal("By floor", loaded.GetViewName(TreeId.Tree3));
        Assert.Equal("By floor", loaded.GetViewNameMap()[TreeId.Tree3]);
        var url = Assert.Single(loaded.GetOurls());
        Assert.Equal((Ourl.GENERAL, "Site", "http://example.org/a", 5u), (url.UrlType, url.DisplayName, url.Url, url.Status));
        Assert.Equal(FieldTypeA.CODE | FieldTypeA.ES1, loaded.GetDefaultReadOnlyFields(ActivityType.TaskBar));
        Assert.Equal(FieldTypeA.DES, loaded.GetDefaultReadOnlyFields(TreeId.Tree4));
        Assert.Equal((FieldTypeWBSINFO)0x30, loaded.GetDefaultTrdefReadOnlyFields(TreeId.Tree5));
        // The stored default symbols show both in the symbol lookup and on bars and milestones
        // created afterwards.
        Assert.Equal(33, loaded.GetDefaultBarSymbol(ActivityType.TaskBar, BarType.LatestBar).Csym);
        Assert.Equal(33, back.CreateActivityBar().S_CSYM[0]);
        Assert.Equal(18, back.CreateGroupBar(back.InsertGroupNode(loaded.GetRootNode(TreeId.Tree1))).S_LSYM[0]);
        Assert.Equal(7, back.CreateMilestone().S_CSYM[0]);
        var readLayout = Assert.Single(loaded.GetBarLayout(TreeId.Tree1));
        Assert.Equal((80, "MM/dd", BarType.PlannedBar, 2), (readLayout.PercentHeight, readLayout.DateFormat, readLayout.BarType, readLayout.DelimiterType));
        Assert.Equal(layout.TextType, readLayout.TextType);
        Assert.Equal((-12, 700, "Sans"), (readLayout.LogFont.Height, readLayout.LogFont.Weight, readLayout.LogFont.FaceName));
        Assert.Equal(new[] { new Privozo.Network.Ohide { Key = "A", Value = "first" }, new Privozo.Network.Ohide { Key = "B", Value = "second" } },
            loaded.GetOhides());
    }

    [Fact]
    public void AutoRollUpKeepsAllChartsAsOneAndExpandsItToClearOne()
    {
        var doc = NewDocument().Document;
        var charts = new[] { TreeId.Tree1, TreeId.Tree2, TreeId.Tree3, TreeId.Tree4, TreeId.Tree5, TreeId.Tree6 };
        // Reads the raw AUTOROLLUP integer from the first X_OPT row.
        int Stored() => (int)doc.KZDataSet.Tables["X_OPT"].Rows[0]["AUTOROLLUP"];

        Assert.All(KZDocument.TreeIds, t => Assert.False(doc.IsEnabledGroupBarAutoRollUp(t)));
        // Disabling a chart when nothing is enabled leaves the column null rather than writing 0.
        doc.EnableGroupBarAutoRollUp(TreeId.Tree1, false);
        Assert.True(doc.KZDataSet.Tables["X_OPT"].Rows[0].IsNull("AUTOROLLUP"));

        // With all six charts enabled, the value collapses to 0x01, which makes every tree id read
        // as enabled.
        foreach (var t in charts) doc.EnableGroupBarAutoRollUp(t, true);
        Assert.Equal(0x01, Stored());
        Assert.All(KZDocument.TreeIds, t => Assert.True(doc.IsEnabledGroupBarAutoRollUp(t)));
        // Enabling a chart that is already covered leaves 0x01 in place.
        doc.EnableGroupBarAutoRollUp(TreeId.Tree4, true);
        Assert.Equal(0x01, Stored());

        // Clearing one chart expands 0x01 into per-chart bits. 0x76 is 0x02 + 0x04 + 0x10 + 0x20 +
        // 0x40, which fits one bit per chart with Tree3's 0x08 left out.
        doc.EnableGroupBarAutoRollUp(TreeId.Tree3, false);
        Assert.Equal(0x76, Stored());
        Assert.Equal(new[] { true, true, false, true, true, true }, charts.Select(doc.IsEnabledGroupBarAutoRollUp));
        // The resource and milestone trees never read as enabled, even when the value is 0x01.
        Assert.False(doc.IsEnabledGroupBarAutoRollUp(TreeId.Resource));
        Assert.False(doc.IsEnabledGroupBarAutoRollUp(TreeId.Milestone));

        // Only the six chart trees can be set; other tree ids are out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => doc.EnableGroupBarAutoRollUp(TreeId.Resource, true));
        Assert.Throws<ArgumentOutOfRangeException>(() => doc.EnableGroupBarAutoRollUp(TreeId.Milestone, true));

        // Without an X_OPT row, reads give false, and enabling Tree2 writes only its own bit,
        // 0x04.
        doc.KZDataSet.Tables["X_OPT"].Rows.Clear();
        Assert.False(doc.IsEnabledGroupBarAutoRollUp(TreeId.Tree2));
        doc.EnableGroupBarAutoRollUp(TreeId.Tree2, true);
        Assert.Equal(0x04, Stored());
    }

    [Fact]
    public void TimeNowIsCutToTheCalendarUnitAndDefaultsToNow()
    {
        var cmd = NewDocument();
        var doc = cmd.Document;
        // A unit of 15 minutes cuts 10:37:59 down to 10:30.
        cmd.CalendarUnit = 15;
        doc.SetTimeNow(new DateTime(2031, 5, 6, 10, 37, 59));
        Assert.Equal(new DateTime(2031, 5, 6, 10, 30, 0), doc.TimeNow);

        // Setting null clears the TIMENOW column of the A_ANA row.
        doc.TimeNow = null;
        Assert.True(doc.KZDataSet.Tables["A_ANA"].Rows[0].IsNull("TIMENOW"));
        // 1440 minutes is one day, so the default time now is today at midnight, and GetTimeNow
        // falls back to it.
        cmd.CalendarUnit = 1440;
        Assert.Equal(DateTime.Today, doc.GetDefaultTimeNow());
        Assert.Equal(DateTime.Today, doc.GetTimeNow());

        // With no A_ANA row, TimeNow reads null, and SetTimeNow still stores a value: 23:59 cut to
        // whole days gives midnight.
        doc.KZDataSet.Tables["A_ANA"].Rows.Clear();
        Assert.Null(doc.TimeNow);
        doc.SetTimeNow(new DateTime(2031, 5, 6, 23, 59, 0));
        Assert.Equal(new DateTime(2031, 5, 6), doc.TimeNow);
    }

    [Fact]
    public void AbsentOptionsReadAsNothing()
    {
        var cmd = NewDocument();
        var doc = cmd.Document;
        Assert.Null(cmd.GetGlobalIntegerOption("LEVEL"));
        Assert.Null(cmd.GetGlobalStringOption("PATH"));
        cmd.SetGlobalOption("LEVEL", 3);
        // An option stored as an integer does not read as a string.
        Assert.Null(cmd.GetGlobalStringOption("LEVEL"));
        cmd.SetGlobalOption("PATH", "one");
        // Setting PATH a second time replaces its value, so the table holds one row per option,
        // two in all.
        cmd.SetGlobalOption("PATH", "two");
        Assert.Equal("two", cmd.GetGlobalStringOption("PATH"));
        // An option stored as a string does not read as an integer.
        Assert.Null(cmd.GetGlobalIntegerOption("PATH"));
        Assert.Equal(2, doc.KZDataSet.Tables["A_GLOBAL"].Rows.Count);

        Assert.Null(cmd.GetProjectAttribute(1));
        Assert.Null(doc.GetViewName(TreeId.Tree2));
        var names = doc.GetViewNameMap();
        // The map has a key for every tree id, each with a null name.
        Assert.Equal(KZDocument.TreeIds, names.Keys);
        Assert.All(names.Values, Assert.Null);
        Assert.Equal(FieldTypeWBSINFO.NONE, doc.GetDefaultTrdefReadOnlyFields(TreeId.Tree2));
        Assert.Equal(FieldTypeA.NONE, doc.GetDefaultReadOnlyFields(ActivityType.Milestone));
        Assert.Equal(FieldTypeA.NONE, doc.GetDefaultReadOnlyFields(TreeId.Tree6));
        // Group bars take no default read-only fields, and neither does the resource tree, so both
        // throw.
        Assert.Throws<ArgumentException>(() => doc.GetDefaultReadOnlyFields(ActivityType.GroupBar));
        Assert.Throws<ArgumentException>(() => doc.SetDefaultReadOnlyFields(TreeId.Resource, FieldTypeA.CODE));
        Assert.False(doc.IsTotalResourceEnabled);
        Assert.False(doc.IsResourceDurationEnabled);
        Assert.Empty(doc.GetOhides());
        Assert.Empty(doc.GetOurls());
        // Unset, VisibleDateFrom reads the same as ProjectEditFrom.
        Assert.Equal(doc.ProjectEditFrom, doc.VisibleDateFrom);
        Assert.Null(doc.ProjectStart);

        // With the X_OPT row removed, the flag reads false, and setting it still succeeds.
        doc.KZDataSet.Tables["X_OPT"].Rows.Clear();
        Assert.False(doc.IsResourceDurationEnabled);
        cmd.SetResourceDurationEnabled(true);
        Assert.True(doc.IsResourceDurationEnabled);
    }

    [Fact]
    public void DialogFieldTitlesFallBackToTheirDefaults()
    {
        var doc = NewDocument().Document;
        // With no A_DA row, the given default is returned; a missing default argument gives null.
        Assert.Equal("Code", doc.GetActivityBarDialogFieldTitle("CODE", "Code"));
        Assert.Null(doc.GetConstraintDialogFieldTitle("LEADC"));

        // Each added row sets only one title column, so every other field of that row stays null.
        doc.KZDataSet.Tables["A_DA"].Rows.Add().SetField("DES", "Work");
        doc.KZDataSet.Tables["A_DC"].Rows.Add().SetField("LEADC", "Lag");
        Assert.Equal("Work", doc.GetActivityBarDialogFieldTitle("DES", "Name"));
        // CODE is null in the new row, so its default is still used.
        Assert.Equal("Code", doc.GetActivityBarDialogFieldTitle("CODE", "Code"));
        Assert.Equal("Lag", doc.GetConstraintDialogFieldTitle("LEADC", "Lead"));
        // NOTE1 is null in the A_DC row and falls back to "Note".
        Assert.Equal("Note", doc.GetConstraintDialogFieldTitle("NOTE1", "Note"));
    }

    [Fact]
    public void CommandWithReadOnlyFieldsGivesNewBarsAndNodesTheDefaults()
    {
        var plain = NewDocument();
        // A second command over the same document, this one with read-only defaults enabled; plain
        // keeps them off.
        var cmd = new KZCommand(plain.Document, setReadOnlyFields: true);
        var doc = cmd.Document;
        doc.SetDefaultReadOnlyFields(ActivityType.TaskBar, FieldTypeA.CODE);
        doc.SetDefaultReadOnlyFields(ActivityType.Milestone, FieldTypeA.DES);
        doc.SetDefaultReadOnlyFields(TreeId.Tree2, FieldTypeA.ES1);
        // Tree-level fields go to the new group node, while the FieldTypeA value for Tree2 goes to
        // group bars in that tree.
        doc.SetDefaultTrdefReadOnlyFields(TreeId.Tree2, (FieldTypeWBSINFO)0x06);

        Assert.Equal((ulong)FieldTypeA.CODE, cmd.CreateActivityBar().READONLY_FIELDS);
        Assert.Equal((ulong)FieldTypeA.DES, cmd.CreateMilestone().READONLY_FIELDS);
        var group = cmd.InsertGroupNode(doc.GetRootNode(TreeId.Tree2));
        Assert.Equal(0x06ul, group.READONLY_FIELDS);
        Assert.Equal((ulong)FieldTypeA.ES1, cmd.CreateGroupBar(group).READONLY_FIELDS);

        // The command created without the flag leaves READONLY_FIELDS at 0 on new bars and nodes,
        // whatever the document defaults are.
        Assert.Equal(0ul, plain.CreateActivityBar().READONLY_FIELDS);
        Assert.Equal(0ul, plain.InsertGroupNode(doc.GetRootNode(TreeId.Tree2)).READONLY_FIELDS);

        // new bars of a new document take its own default symbols
        var symbol = doc.GetDefaultBarSymbol(ActivityType.TaskBar, BarType.LatestBar);
        var bar = plain.CreateActivityBar();
        // The left, centre and right symbols of the new bar must match the task bar's default
        // latest-bar symbol.
        Assert.Equal((symbol.Lsym, symbol.Csym, symbol.Rsym), (bar.S_LSYM[0], bar.S_CSYM[0], bar.S_RSYM[0]));
    }
}
