using BepInEx;
using Xunit;

namespace Modlist.Tests;

[BepInPlugin("test.sample", "Sybero's Sample", "1.2.3")]
public sealed class SampleAddon : BaseUnityPlugin {
    public string SyberoCommand => "sample";
}

public class PanelTests {
    [Fact]
    public void ModlistCommandTogglesThePanelListingSuiteAddons() {
        World.Load(typeof(SampleAddon));
        World.Say("/modlist");
        var screen = World.Screen();
        Assert.Contains("|Sample|1.2.3|/sample|", screen);
        Assert.Contains("Sybero's Modlist", screen);
        World.Say("/modlist");
        Assert.DoesNotContain("Sample", World.Screen());
    }
}
