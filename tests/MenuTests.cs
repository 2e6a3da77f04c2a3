/*
 * Holds the Start helper that the other test classes import statically, and checks the mod's menu
 * page and its Optimize switch. Start wipes the preferences file, so each test begins from the
 * defaults unless it passes its own text.
 */
using System.IO;
using System.Linq;
using BoneLib;
using MelonLoader;
using UnityEngine;
using Xunit;

// Main keeps its state in statics, as a loaded mod does: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MenuTests
{
    // a new level, with the mod started afresh on a preferences file holding the given text.
    public static Level Start(string preferences = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
        // Deleting first means a file left by an earlier test never reaches this one.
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
        // The saved line uses the entry's identifier, not its menu name; Cap Particles starts on,
        // so one press saves False.
        Assert.Contains("CapParticles = False", File.ReadAllLines(MelonPreferences.FilePath));
        // Loading again reads the file back, so the page shows the saved False.
        Level.Load();
        Assert.Equal(false, Level.Page.Elements.Single(e => e.ElementName == "Cap Particles").Value);
    }

    [Fact]
    public void OptimizeOffPutsBackTheGamesOwnAndOnAppliesAgain()
    {
        var level = Start();
        Level.Run(2.6f, 11f);
        Assert.False(level.Far.enabled);
        // Turning Optimize off puts back at once the values the game had, listed below, and 3 s
        // more of play changes none of them.
        Level.Press("Optimize");
        Assert.Equal(1f, level.Asset.renderScale);
        Assert.Equal(50f, level.Asset.shadowDistance);
        Assert.Equal(8, level.Asset.maxAdditionalLightsCount);
        Assert.Equal(2f, QualitySettings.lodBias);
        Assert.Equal(1000f, level.Camera.farClipPlane);
        Assert.Equal(150f, level.HeadCamera.farClipPlane);
        Assert.True(level.Far.enabled);
        Assert.Equal(LightShadows.Soft, level.Near.shadows);
        Level.Run(3f, 11f);
        Assert.Equal(1f, level.Asset.renderScale);
        Assert.True(level.Far.enabled);

        Level.Press("Optimize");
        // Turning it on again brings the mod's values back within 0.6 s, without waiting for a new
        // level.
        Level.Run(.6f, 11f);
        Assert.Equal(.9f, level.Asset.renderScale, 3);
        Assert.Equal(0f, level.Asset.shadowDistance);
        Assert.Equal(250f, level.Camera.farClipPlane);
        Assert.Equal(LightShadows.None, level.Near.shadows);
        Assert.False(level.Far.enabled);
    }
}
