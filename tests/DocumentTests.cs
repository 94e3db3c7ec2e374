/*
 * Checks that documents keep their content through every storage form, and checks the storage
 * layer's own rules. MakeDocument builds one plan with a group, a leaf, two activities, a
 * milestone, links and a resource. Describe turns it into text free of stored ids, so a saved and
 * reopened document can be compared by a single string. The round trips cover .kzd files, CSV
 * folders and XML, loading by LoadDocumentFrom and by LoadDocument on a fresh command, and id
 * renumbering with prefixes. The remaining tests cover the CSV field format, how StorageIOFactory
 * chooses a StorageIO, and the messages for empty or missing input.
 */
using System.Data;
using System.Text;
using Privozo.DataType;
using Privozo.IO;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.Foundation;
using ZalriTra.KzTools.Util;
using Xunit;

namespace Tests;

public class DocumentTests
{
    static readonly DateTime Start = new(2027, 4, 5, 8, 30, 0);

    // A document as a user makes it: a group node with a leaf in chart 1 holding two activities,
    // a milestone, two links, a resource with an assignment; names in Japanese and English, a note
    // of two lines.
    static KZCommand MakeDocument()
    {
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        var group = cmd.InsertGroupNode(cmd.Document.RootNodes[(int)TreeId.Tree1], 0);
        group.Name = "第1工区 Area";
        // Commas, quotes and a newline in notes have to survive CSV and XML storage.
        group.Note1 = "区画, \"A\"";
        var leaf = cmd.InsertLeafNode(group);
        leaf.Name = "行 Row";

        var first = cmd.CreateActivityBar();
        first.Name = "基礎工事";
        first.Code = "F1";
        first.Note1 = "コンクリート打設, \"早朝\"\n二層目";
        // Runs from 08:30 to 17:47, nine hours and 17 minutes later.
        first.Schedule = new DateTimeRange(Start, Start.AddHours(9).AddMinutes(17));
        cmd.MoveBar(first, leaf);
        var second = cmd.CreateActivityBar();
        second.Name = "Framing";
        second.Schedule = new DateTimeRange(Start.AddDays(1), Start.AddDays(2).AddMinutes(45));
        cmd.MoveBar(second, leaf);
        var done = cmd.CreateMilestone();
        done.Name = "完了 Done";
        done.Schedule = new DateTimeRange(Start.AddDays(3), Start.AddDays(3));
        cmd.CreateConstraint(first, second);
        cmd.CreateConstraint(second, done);

        cmd.InsertNewResourceMaster("CRANE", "クレーン Crane");
        cmd.InsertResourceBar(first, -1, "CRANE");
        return cmd;
    }

    // Everything the round trip must keep, in a form that does not depend on stored ids.
    static string Describe(KZDocument doc)
    {
        var sb = new StringBuilder();
        // Bars are sorted ordinally by name, so the text does not depend on load order; only
        // outgoing links are listed, so each link appears once.
        foreach (var a in doc.ActivityBars.OrderBy(a => a.Name, StringComparer.Ordinal))
        {
            var node = a.GetTreeNode(TreeId.Tree1);
            sb.AppendLine($"{a.Name}|{a.Code}|{a.Note1}|{a.IsMilestone}|{a.StartDate:yyyy-MM-dd HH:mm}|{a.FinishDate:yyyy-MM-dd HH:mm}|" +
                $"{node?.Parent?.Name}/{node?.Name}/{node?.Parent?.Note1}|{a.GetTreeNode(TreeId.Milestone) != null}|" +
                string.Join(",", a.ResourceBars.Select(r => $"{r.ResourceCode}@{r.GetTreeNode(TreeId.Resource)?.Parent?.Name}")) + "|" +
                string.Join(",", a.Constraints.Where(c => c.Precedence == a).Select(c => c.Subsequent.Name)));
        }
        sb.Append($"links={doc.Constraints.Count} bars={doc.ResourceBars.Count}");
        return sb.ToString();
    }

    [Fact]
    public void SavedDocumentOpensWithItsActivitiesAndLink()
    {
        using var dir = new TemporaryDirectory();
        var path = Path.Combine(dir.Path, "plan.kzd");
        var cmd = MakeDocument();
        var before = Describe(cmd.Document);
        // The first line as traced: 08:30 plus 9 h 17 min finishes at 17:47. The leaf's parent is
        // the group, the bar is not in the milestone tree, CRANE is grouped under its description,
        // and there is one link to Framing.
        Assert.Contains("基礎工事|F1|コンクリート打設, \"早朝\"\n二層目|False|2027-04-05 08:30|2027-04-05 17:47|第1工区 Area/行 Row/区画, \"A\"|False|CRANE@クレーン Crane|Framing", before);

        cmd.SaveDocument(path);
        var loaded = KzCommandExtensions.LoadDocumentFrom(path).Document;
        Assert.Equal(before, Describe(loaded));
        // The loaded resource bar points to the same object as the loaded activity.
        Assert.Same(loaded.ActivityBars.Single(a => a.Name == "基礎工事"), Assert.Single(loaded.ResourceBars).ActivityBar);

        var opened = new KZCommand(new KZDocument());
        opened.LoadDocument(path);
        Assert.Equal(before, Describe(opened.Document));
    }

    [Fact]
    public void EveryStorageFormKeepsTheDocument()
    {
        using var dir = new TemporaryDirectory();
        var cmd = MakeDocument();
        var before = Describe(cmd.Document);
        foreach (var name in new[] { "a.kzd", "folder", "c.xml" })
        {
            var path = Path.Combine(dir.Path, name);
            var path2 = Path.Combine(dir.Path, "2" + name);
            // The folder form needs existing directories, because for an existing folder the
            // factory picks CSV storage, while a missing path without an extension goes to a .kzd
            // file.
            if (name == "folder") { Directory.CreateDirectory(path); Directory.CreateDirectory(path2); }

            cmd.SaveDocumentTo(path);
            Assert.Equal(before, Describe(KzCommandExtensions.LoadDocumentFrom(path).Document));

            // SaveDocument2 and LoadDocument2 take the storage explicitly; the save also passes
            // the default encoding.
            cmd.SaveDocument2(StorageIOFactory.GetStorageIO(path2, StorageIOFactory.GetDefaultEncoding()), path2);
            var opened = new KZCommand(new KZDocument());
            opened.LoadDocument2(StorageIOFactory.GetStorageIO(path2), path2);
            Assert.Equal(before, Describe(opened.Document));
        }
        // A folder save writes one CSV per table, and SaveFolder packs it into a .kzd.
        Assert.Equal(Privozo.KZDataSet.KZDataSet.TableNames.Order(),
            Directory.GetFiles(Path.Combine(dir.Path, "folder")).Select(Path.GetFileNameWithoutExtension).Order());
        var packed = Path.Combine(dir.Path, "packed.kzd");
        KzStorage.SaveFolder(packed, Path.Combine(dir.Path, "folder"));
        Assert.Equal(before, Describe(KzCommandExtensions.LoadDocumentFrom(packed).Document));
    }

    [Fact]
    public void ResetIdsRenumberWithThePrefixesAndAdjustSpanCoversTheBars()
    {
        using var dir = new TemporaryDirectory();
        var path = Path.Combine(dir.Path, "plan.kzd");
        var cmd = MakeDocument();
        var doc = cmd.Document;
        // The edit span before any change; a plain save must leave it as it is.
        var (from, until) = (doc.ProjectEditFrom, doc.ProjectEditUntil);
        // Moves the first start back to 2001 and the second finish on to 2099, both outside the
        // edit span.
        doc.ActivityBars.Single(a => a.Name == "基礎工事").StartDate = new DateTime(2001, 2, 3, 4, 5, 0);
        doc.ActivityBars.Single(a => a.Name == "Framing").FinishDate = new DateTime(2099, 6, 7, 10, 11, 0);
        var before = Describe(doc);

        cmd.SaveDocument(path);
        var first = KzCommandExtensions.LoadDocumentFrom(path).Document;
        Assert.Equal((from, until), (first.ProjectEditFrom, first.ProjectEditUntil));
        // Stored ids after a plain save carry the default prefixes OBJID_ and NODEID_.
        var objIds = first.ActivityBars.Select(a => a.StoredObjId).Concat(first.ResourceBars.Select(r => r.StoredObjId)).ToList();
        var nodeIds = Nodes(first).Select(n => n.StoredNodeId).ToList();
        Assert.All(objIds, id => Assert.StartsWith("OBJID_", id));
        Assert.All(nodeIds, id => Assert.StartsWith("NODEID_", id));

        // New prefixes given in lower case; they are read back as OB_ and ND_.
        doc.DefaultStoredObjIdPrefix = new UPString("ob_");
        doc.DefaultStoredNodeIdPrefix = new UPString("nd_");
        doc.ProjectEditFrom = new DateTime(1970, 1, 1); // the lower limit stands for unset
        // adjustEditSpan widens the span to the bars' earliest start and latest finish, 2001 and
        // 2099, and the reset flags renumber both kinds of id.
        cmd.SaveDocument(path, adjustEditSpan: true, resetObjId: true, resetNodeId: true);
        var loaded = KzCommandExtensions.LoadDocumentFrom(path).Document;

        Assert.Equal(before, Describe(loaded));
        var newObjIds = loaded.ActivityBars.Select(a => a.StoredObjId).Concat(loaded.ResourceBars.Select(r => r.StoredObjId)).ToList();
        // Four distinct ids: three activity bars and one resource bar.
        Assert.Equal(4, newObjIds.Distinct().Count());
        Assert.All(newObjIds, id => Assert.StartsWith("OB_", id));
        Assert.All(Nodes(loaded), n => Assert.StartsWith("ND_", n.StoredNodeId));
        Assert.Equal(nodeIds.Count, Nodes(loaded).Count());
        Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 0), loaded.ProjectEditFrom);
        Assert.Equal(new DateTime(2099, 6, 7, 10, 11, 0), loaded.ProjectEditUntil);
    }

    static IEnumerable<KzTreeNode> Nodes(KZDocument doc)
    {
        // One position is shared by all roots; FirstNode begins the walk of each root and NextNode
        // returns null at its end.
        var pos = new KZCommand.NODEPOSITION();
        foreach (var root in doc.RootNodes)
            for (var n = KZCommand.FirstNode(root, -1, ref pos); n != null; n = KZCommand.NextNode(ref pos))
                yield return n;
    }

    [Fact]
    public void CsvFieldsKeepQuotesCommasEmptiesAndTypes()
    {
        using var dir = new TemporaryDirectory();
        var ds = new DataSet();
        var t = ds.Tables.Add("T");
        foreach (var type in new[] { typeof(string), typeof(int), typeof(double), typeof(DateTime), typeof(UPString), typeof(ulong), typeof(byte), typeof(bool), typeof(TimeSpan) })
            t.Columns.Add(type.Name, type);
        // Row one holds quotes, a comma, Japanese text and the ulong maximum; row two holds
        // leading blanks and nulls; row three holds an empty string, a comma inside a UPString and
        // a negative TimeSpan.
        t.Rows.Add("say \"x\", 日本", -12, 1.5, new DateTime(2027, 4, 5, 8, 30, 59), new UPString("ab c"), 18446744073709551615UL, (byte)7, true, new TimeSpan(1, 2, 3, 4));
        t.Rows.Add("  lead", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
        t.Rows.Add("", 0, 0.25, DBNull.Value, new UPString("x,y"), 0UL, DBNull.Value, false, TimeSpan.FromMinutes(-90));
        var csv = new StorageIOCsv(Encoding.UTF8);
        csv.SaveDataSet(dir.Path, ds);

        // Strings are quoted with doubled inner quotes. Dates are written as dd-MMM-yyyy HH:mm,
        // dropping the seconds. The UPString is written upper case without its blank. A bool
        // becomes 1 or 0, and nulls and the empty string leave the field empty.
        Assert.Equal(new[] {
            "\"say \"\"x\"\", 日本\",-12,1.5,05-Apr-2027 08:30,\"ABC\",18446744073709551615,7,1,1.02:03:04",
            "\"  lead\",,,,,,,,",
            ",0,0.25,,\"X,Y\",0,,0,-01:30:00" }, File.ReadAllLines(Path.Combine(dir.Path, "T.csv")));

        // Reading back loses only what the format dropped: the seconds, and the empty string,
        // which returns as DBNull.
        csv.LoadDataSet(dir.Path, ds);
        Assert.Equal(new object[] { "say \"x\", 日本", -12, 1.5, new DateTime(2027, 4, 5, 8, 30, 0), new UPString("ABC"), 18446744073709551615UL, (byte)7, true, new TimeSpan(1, 2, 3, 4) }, t.Rows[0].ItemArray);
        Assert.Equal(new object[] { "  lead", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, t.Rows[1].ItemArray);
        Assert.Equal(new object[] { DBNull.Value, 0, 0.25, DBNull.Value, new UPString("X,Y"), 0UL, DBNull.Value, false, TimeSpan.FromMinutes(-90) }, t.Rows[2].ItemArray);

        // Read as written by hand: blanks before fields are skipped, an unquoted field runs to the
        // comma, a short line leaves the rest unset, and a missing closing quote keeps the rest.
        File.WriteAllLines(Path.Combine(dir.Path, "T.csv"), new[] { " \t\"a\"\"b\" ,\t3 , 2", "plain text", "\"open, end" });
        // The second load replaces the rows: "3 " reads as 3 and " 2" as 2.0.
        csv.LoadDataSet(dir.Path, ds);
        Assert.Equal(new object[] { "a\"b", 3, 2.0 }, t.Rows[0].ItemArray.Take(3));
        Assert.Equal(new object[] { "plain text", DBNull.Value }, t.Rows[1].ItemArray.Take(2));
        Assert.Equal("open, end", t.Rows[2][0]);
    }

    /// <summary>
    /// A StorageIO that does nothing, registered only to see the factory return it.
    /// </summary>
    sealed class NullStorage : StorageIO
    {
        public void SaveDataSet(string name, DataSet ds) { }
        public void LoadDataSet(string name, DataSet ds) { }
        public void SaveFolder(string destination, string sourceFolder) { }
    }

    [Fact]
    public void FactoryPicksStorageByFolderExtensionAndRegistration()
    {
        using var dir = new TemporaryDirectory();
        var folder = Directory.CreateDirectory(Path.Combine(dir.Path, "tables.zzq")).FullName;
        // An existing folder gives CSV. The extension picks XML regardless of case, and .kzd gives
        // Kzd, and a missing path without an extension falls back to Kzd.
        Assert.IsType<StorageIOCsv>(StorageIOFactory.GetStorageIO(dir.Path));
        Assert.Equal("StorageIOXml", StorageIOFactory.GetStorageIO("plan.XML").GetType().Name);
        Assert.IsType<StorageIOKzd>(StorageIOFactory.GetStorageIO("plan.kzd"));
        Assert.IsType<StorageIOKzd>(StorageIOFactory.GetStorageIO(Path.Combine(dir.Path, "missing")));

        var mine = new NullStorage();
        // Registration is held by the static factory, so finally removes it even if an assertion
        // fails, leaving other tests the built-in choices.
        StorageIOFactory.Register(".zzq", () => mine);
        try
        {
            Assert.Contains(".zzq", StorageIOFactory.RegisteredExtensions);
            // Extensions match without regard to case, and a folder whose name ends in a
            // registered extension uses that storage ahead of CSV.
            Assert.Same(mine, StorageIOFactory.GetStorageIO("plan.ZZQ"));
            Assert.Same(mine, StorageIOFactory.GetStorageIO(folder));
        }
        finally
        {
            Assert.True(StorageIOFactory.Unregister(".zzq"));
        }
        // A second Unregister finds nothing, and the folder falls back to CSV. Register demands an
        // extension that begins with a dot and has more after it.
        Assert.False(StorageIOFactory.Unregister(".zzq"));
        Assert.DoesNotContain(".zzq", StorageIOFactory.RegisteredExtensions);
        Assert.IsType<StorageIOCsv>(StorageIOFactory.GetStorageIO(folder));
        Assert.Throws<ArgumentException>(() => StorageIOFactory.Register("zzq", () => mine));
        Assert.Throws<ArgumentException>(() => StorageIOFactory.Register(".", () => mine));
    }

    [Fact]
    public void EmptyKzdAndMissingFolderGiveTheResourceText()
    {
        using var dir = new TemporaryDirectory();
        var empty = Path.Combine(dir.Path, "empty.kzd");
        // A zero-byte .kzd fails with a StorageIOException naming the file, and so does a CSV load
        // of a missing folder.
        File.WriteAllBytes(empty, []);
        var ex = Assert.Throws<StorageIOException>(() => KzCommandExtensions.LoadDocumentFrom(empty));
        Assert.Equal($"The file is empty: {empty}", ex.Message);

        var missing = Path.Combine(dir.Path, "no-such-folder");
        var cmd = new KZCommand(new KZDocument());
        ex = Assert.Throws<StorageIOException>(() => cmd.LoadDocument2(new StorageIOCsv(Encoding.UTF8), missing));
        Assert.Equal($"The file does not exist: {missing}", ex.Message);
    }
}
