/*
 * Checks the render scale that the resolution choices set. With Auto Resolution off, the scale
 * follows the menu value. With it on, the scale moves in steps of .05: down on slow frames, and
 * slowly back up on fast ones. It stays within the menu's bounds, and what counts as slow depends
 * on the headset's rate.
 */
using UnityEngine.Rendering.Universal;
using Xunit;
using static MenuTests;

public class ResolutionTests
{
    // fast frames (long enough for the mod to read the headset's rate again), then Auto Resolution off
    // and on: the scale starts from the top with no slow time counted, whatever an earlier test left.
    static UniversalRenderPipelineAsset AtTop(Level level)
    {
        Level.Run(5f, 11f);
        Level.Press("Auto Resolution");
        Level.Run(.011f, 11f);
        Level.Press("Auto Resolution");
        return level.Asset;
    }

    [Fact]
    public void FixedResolutionFollowsTheMenu()
    {
        var level = Start();
        Level.Press("Auto Resolution");
        Level.Run(.011f, 11f);
        Assert.Equal(.9f, level.Asset.renderScale, 3);
        // One press down moves the fixed scale by .05, from .9 to .85.
        Level.Press("Resolution", up: false);
        Level.Run(.011f, 11f);
        Assert.Equal(.85f, level.Asset.renderScale, 3);
    }

    [Fact]
    public void SlowFramesLowerTheScaleAndFastOnesRaiseItSlowly()
    {
        var asset = AtTop(Start());
        Level.Run(1.4f, 40f);
        Assert.Equal(.9f, asset.renderScale, 3);
        // 1.4 s of slow frames gives no drop, but 1.8 s does.
        Level.Run(.4f, 40f);
        Assert.Equal(.85f, asset.renderScale, 3);
        // Ten more seconds of slow frames take it five steps down, to .6.
        Level.Run(10f, 40f);
        Assert.Equal(.6f, asset.renderScale, 3);
        // 20 s of fast frames, but the last drop was under 30 s ago.
        Level.Run(20f, 11f);
        Assert.Equal(.6f, asset.renderScale, 3);
        // About 30 s after the last drop the first raise comes; the next one needs more than 7 s
        // but no more than 10.
        Level.Run(8.7f, 11f);
        Assert.Equal(.65f, asset.renderScale, 3);
        Level.Run(7f, 11f);
        Assert.Equal(.65f, asset.renderScale, 3);
        Level.Run(3f, 11f);
        Assert.Equal(.7f, asset.renderScale, 3);
        // Raises go on one step at a time up to .9, the default top.
        Level.Run(60f, 11f);
        Assert.Equal(.9f, asset.renderScale, 3);
    }

    [Fact]
    public void TheHeadsetsRateSetsTheFrameBudget()
    {
        var asset = AtTop(Start());
        // At the starting rate, 14 frames count as fast enough; after three presses the rate is
        // 90, and the same frames lower the scale.
        Level.Run(6f, 14f);
        Assert.Equal(.9f, asset.renderScale, 3);
        for (int i = 0; i < 3; i++) Level.Press("Refresh Rate");
        Level.Run(8f, 14f);
        Assert.True(asset.renderScale < .9f);
    }

    [Fact]
    public void HandEditedPreferencesAreHeldToTheMenusBounds()
    {
        // Resolution 3 is held to 1 and MinResolution 0.2 to .5, so 20 s of slow frames stop at
        // .5; LightsPerThing 20 comes out as 8, ViewDistance 10 as 20 m, and Foveation 9 as
        // Highest.
        var level = Start("[QuestOptimizer]\nResolution = 3\nMinResolution = 0.2\nLightsPerThing = 20\nFoveation = 9\nViewDistance = 10\n");
        var asset = AtTop(level);
        Assert.Equal(1f, asset.renderScale, 3);
        Level.Run(20f, 40f);
        Assert.Equal(.5f, asset.renderScale, 3);
        Assert.Equal(8, asset.maxAdditionalLightsCount);
        Assert.Equal(20f, level.Camera.farClipPlane);
        Assert.Equal(QuestOptimizer.Main.Foveation.Highest, Level.Page.Elements.Find(e => e.ElementName == "Foveation").Value);
        Assert.Equal(OVRManager.FixedFoveatedRenderingLevel.HighTop, OVRManager.fixedFoveatedRenderingLevel);
    }
}
