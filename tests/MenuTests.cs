using System.IO;
using System.Linq;
using BoneLib;
using MelonLoader;
using Xunit;

// Main keeps its state in statics, as a loaded mod does: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    // a new level, with the mod started afresh on a preferences file holding the given text.
    public static Level Start(string preferences = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
        File.Delete(MelonPreferences.FilePath);
        if (preferences != null) File.WriteAllText(MelonPreferences.FilePath, preferences);
        var level = new Level();
        Level.Load();
        Hooking.LevelLoaded(new LevelInfo());
        return level;
    }

    [Fact]
    public void PageHoldsEveryChoiceAndAPressIsSaved()
    {
        Start();
        Assert.Equal(14, Level.Page.Elements.Count);
        Assert.Equal("Optimize", Level.Page.Elements[0].ElementName);
        Level.Press("Cap Particles");
        Assert.Contains("CapParticles = False", File.ReadAllLines(MelonPreferences.FilePath));
        Level.Load();
        Assert.Equal(false, Level.Page.Elements.Single(e => e.ElementName == "Cap Particles").Value);
    }
}
