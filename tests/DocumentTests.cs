using Privozo.Network;
using Privozo.NetworkCommand;
using Xunit;

namespace Tests;

public class DocumentTests
{
    [Fact]
    public void SavedDocumentOpensWithItsActivitiesAndLink()
    {
        using var dir = new ZalriTra.KzTools.Util.TemporaryDirectory();
        var path = Path.Combine(dir.Path, "plan.kzd");
        var cmd = new KZCommand(new KZDocument());
        cmd.InitializeDocument();
        var first = cmd.CreateActivityBar();
        first.Name = "基礎工事";
        var second = cmd.CreateActivityBar();
        second.Name = "Framing";
        cmd.CreateConstraint(first, second);

        cmd.SaveDocument(path);
        var loaded = KzCommandExtensions.LoadDocumentFrom(path).Document;

        Assert.Equal(new[] { "Framing", "基礎工事" }, loaded.ActivityBars.Select(a => a.Name).Order());
        var link = Assert.Single(loaded.Constraints);
        Assert.Equal("基礎工事", link.Precedence.Name);
        Assert.Equal("Framing", link.Subsequent.Name);
    }
}
