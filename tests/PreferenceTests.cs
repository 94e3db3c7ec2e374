/*
 * Checks the helpers behind the UI language, preferences, default display options of group nodes,
 * the private PRIMARYLANGID helper, the swap away from the Japanese calendar, DateTime truncation
 * and temporary directories. Tests that change the current culture or UI culture put back the
 * saved value in a finally block, so later tests see the original culture.
 */
using System.Globalization;
using System.Reflection;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzTools.Util;
using Xunit;

namespace Tests;

public class PreferenceTests
{
    [Fact]
    public void NewGroupNodesTakeThePreferredOptionsAndTheUiCultureIsTheCurrentOne()
    {
        var saved = CultureInfo.CurrentUICulture;
        try
        {
            // Changed only inside the try; the finally restores it even if an assert fails.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal("fr-FR", UranUtil.GetUICulture().Name);
            UranUtil.SetUICulture();
            Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
        }
        finally { CultureInfo.CurrentUICulture = saved; }
        // With nothing stored, the test expects the given default back, 0 when no default is
        // passed, and an empty string for text.
        Assert.Equal(5, UranUtil.GetPreference("DEFAULT_TTL_SHOW_CODE", 5));
        Assert.Equal(0, UranUtil.GetPreference("UI_LANGID"));
        Assert.Equal("x", UranUtil.GetTextPreference("ANY", "x"));
        Assert.Equal("", UranUtil.GetTextPreference("ANY"));

        using var dir = new TemporaryDirectory();
        var path = Path.Combine(dir.Path, "groups.kzd");
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        var group = cmd.InsertGroupNode(cmd.Document.GetRootNode(TreeId.Tree1));
        var leaf = cmd.InsertLeafNode(group);
        group.S_CODE = new Privozo.DataType.UPString("G1");
        // The group code is set after the leaf is inserted and is used to find the group again in
        // the reloaded file.
        cmd.SaveDocument(path);
        var loaded = KzCommandExtensions.LoadDocumentFrom(path).Document;
        var back = loaded.GetRootNode(TreeId.Tree1).Nodes.Single(n => n.S_CODE == group.S_CODE);

        // The group node's display options are checked both as created and after the round trip
        // through the file.
        foreach (var node in new[] { group, back })
        {
            // Group nodes show code, description and notes with value 1; the leaf keeps 0 and its
            // S_DES_DIRECTION is 0.
            Assert.Equal((1, 1, 1), (node.SHOW_CODE, node.SHOW_DES, node.S_DES_DIRECTION));
            Assert.All(node.SHOW_NOTE, n => Assert.Equal(1, n));
            Assert.Equal(NODESTATUS.WBSINFO_GROUPNODE, node.S_STATUS);
        }
        Assert.Equal((0, 0), (leaf.SHOW_CODE, leaf.S_DES_DIRECTION));
        Assert.All(leaf.SHOW_NOTE, n => Assert.Equal(0, n));
        // The unsorted node is named "Unsorted" both for the resource tree and when no tree is
        // passed.
        Assert.Equal("Unsorted", UranUtil.GetUnsortedNodeName(TreeId.Resource));
        Assert.Equal("Unsorted", UranUtil.GetUnsortedNodeName());
    }

    [Fact]
    public void PrimaryLanguageIdKeepsTheLowTenBitsOfTheLowWord()
    {
        // Reached by reflection because the method is non-public and static.
        var primary = typeof(UranUtil).GetMethod("PRIMARYLANGID", BindingFlags.NonPublic | BindingFlags.Static);
        int Of(int lcid) => (int)primary.Invoke(null, new object[] { lcid });
        // The result is the low ten bits of the low word: 0x0809 keeps 0x009, and 0x20411 drops
        // the high word and keeps 0x011.
        Assert.Equal(0x11, Of(0x0411));
        Assert.Equal(0x09, Of(0x0809));
        Assert.Equal(0x09, Of(0x0409));
        Assert.Equal(0x11, Of(0x20411));
    }

    [Fact]
    public void OnlyAJapaneseCalendarCultureGetsTheDateFormatSwapped()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            var plain = new CultureInfo("ja-JP");
            CultureInfo.CurrentCulture = plain;
            // A culture that keeps its default calendar is left as the same instance.
            UranUtil.AvoidJapaneseCalendar();
            Assert.Same(plain, CultureInfo.CurrentCulture);

            var era = new CultureInfo("ja-JP");
            // The custom separator shows that the replacement culture carries over the other
            // format settings.
            era.DateTimeFormat.Calendar = new JapaneseCalendar();
            era.NumberFormat.NumberDecimalSeparator = "_";
            CultureInfo.CurrentCulture = era;
            UranUtil.AvoidJapaneseCalendar();
            var now = CultureInfo.CurrentCulture;
            // The current culture is replaced by a new object that uses GregorianCalendar, with
            // the same name and separator; the original object still has its Japanese calendar.
            Assert.NotSame(era, now);
            Assert.IsType<GregorianCalendar>(now.DateTimeFormat.Calendar);
            Assert.Equal(("ja-JP", "_"), (now.Name, now.NumberFormat.NumberDecimalSeparator));
            Assert.IsType<JapaneseCalendar>(era.DateTimeFormat.Calendar);
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }

    [Fact]
    public void TruncateCutsToTheUnitAndKeepsTheKind()
    {
        // 10:37:59.500 cut to a 15-minute unit gives 10:30:00, and the Utc kind survives.
        var utc = new DateTime(2030, 1, 2, 10, 37, 59, 500, DateTimeKind.Utc).Truncate(TimeSpan.FromMinutes(15));
        // DateTime equality compares ticks only, so the kind needs its own assertion on the next
        // line.
        Assert.Equal(new DateTime(2030, 1, 2, 10, 30, 0), utc);
        Assert.Equal(DateTimeKind.Utc, utc.Kind);
        // A time already on a unit boundary comes back unchanged, and it stays Local.
        var local = new DateTime(2030, 1, 2, 10, 45, 0, DateTimeKind.Local).Truncate(TimeSpan.FromMinutes(15));
        Assert.Equal((new DateTime(2030, 1, 2, 10, 45, 0), DateTimeKind.Local), (local, local.Kind));
        // A one-day unit drops the whole time of day.
        Assert.Equal(new DateTime(2030, 1, 2), new DateTime(2030, 1, 2, 23, 59, 0).Truncate(TimeSpan.FromDays(1)));
        // A zero-length unit gives DivideByZeroException.
        Assert.Throws<DivideByZeroException>(() => DateTime.Now.Truncate(TimeSpan.Zero));
    }

    [Fact]
    public void TemporaryDirectoryIsUniqueAndGoesWithItsContents()
    {
        // Not in a using block, so the test can dispose it by hand and check that the folder is
        // removed.
        var first = new TemporaryDirectory();
        using var second = new TemporaryDirectory();
        Assert.NotEqual(first.Path, second.Path);
        Assert.StartsWith(Path.Combine(Path.GetTempPath(), "kztools_"), first.Path);
        Directory.CreateDirectory(Path.Combine(first.Path, "sub"));
        File.WriteAllText(Path.Combine(first.Path, "sub", "a.txt"), "a");
        first.Dispose();
        // A second Dispose must not throw.
        first.Dispose();
        Assert.False(Directory.Exists(first.Path));
        Assert.True(Directory.Exists(second.Path));

        // The parent-path constructor with a null prefix makes a 32-character folder name inside
        // the given directory.
        using var inner = new TemporaryDirectory(second.Path, null);
        Assert.Equal(32, Path.GetFileName(inner.Path).Length);
        Assert.True(Directory.Exists(inner.Path));
        // A null parent path throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => new TemporaryDirectory(null, "p"));
    }
}
