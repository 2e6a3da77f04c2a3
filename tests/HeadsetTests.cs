/*
 * Checks the headset side of the mod through OVRManager and OVRPlugin. A fresh start forces High
 * foveation with the dynamic kind off and a 72 Hz rate. Menu presses step both choices, and a
 * chosen rate comes back one frame after a new level loads.
 */
using BoneLib;
using Xunit;
using static MenuTests;

public class HeadsetTests
{
    [Fact]
    public void FoveationAndRefreshRateAreSetAndSetAgainAfterALevelLoads()
    {
        Start();
        OVRManager.fixedFoveatedRenderingLevel = OVRManager.FixedFoveatedRenderingLevel.Off;
        OVRManager.useDynamicFixedFoveatedRendering = true;
        Level.Run(.011f, 11f);
        Assert.Equal(OVRManager.FixedFoveatedRenderingLevel.High, OVRManager.fixedFoveatedRenderingLevel);
        Assert.False(OVRManager.useDynamicFixedFoveatedRendering);
        Assert.Equal(72f, OVRPlugin.systemDisplayFrequency);

        // High, then Highest, then Keep: the level is left as the game has it.
        Level.Press("Foveation");
        Level.Press("Foveation");
        OVRManager.fixedFoveatedRenderingLevel = OVRManager.FixedFoveatedRenderingLevel.Low;
        // From the start, three presses take the rate to 90, the value asserted below.
        for (int i = 0; i < 3; i++) Level.Press("Refresh Rate");
        Level.Run(.011f, 11f);
        Assert.Equal(OVRManager.FixedFoveatedRenderingLevel.Low, OVRManager.fixedFoveatedRenderingLevel);
        Assert.Equal(90f, OVRPlugin.systemDisplayFrequency);

        // Right after the new level loads, the rate reads 72 again; the chosen 90 returns on the
        // next frame.
        new Level();
        Hooking.LevelLoaded(new LevelInfo());
        Assert.Equal(72f, OVRPlugin.systemDisplayFrequency);
        Level.Run(.011f, 11f);
        Assert.Equal(90f, OVRPlugin.systemDisplayFrequency);
    }
}
