/*
 * Drives a fresh level from Start through timed runs and checks what the mod does to it. It puts
 * its settings back every two seconds and scans the map once, two seconds after loading. It also
 * switches lights by their distance from the head and makes other players' bodies cheaper to draw.
 * Each test reads the objects the level exposes after Level.Run, and presses menu choices to see
 * them take effect.
 */
using System;
using System.IO;
using BoneLib;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using static MenuTests;

public class LevelTests
{
    [Fact]
    public void SettingsAreSettledEveryTwoSeconds()
    {
        var level = Start();
        // About two seconds in, the defaults show: no shadow distance, two extra lights, a .7
        // detail bias and 250 m for the main camera, while the head camera keeps its 150.
        Level.Run(2.1f, 11f);
        Assert.Equal(0f, level.Asset.shadowDistance);
        Assert.Equal(2, level.Asset.maxAdditionalLightsCount);
        Assert.Equal(.7f, QualitySettings.lodBias, 3);
        Assert.Equal(250f, level.Camera.farClipPlane);
        Assert.Equal(150f, level.HeadCamera.farClipPlane);
        // the game sets its own again; the next pass puts ours back.
        level.Camera.farClipPlane = 1000f;
        QualitySettings.lodBias = 2f;
        Level.Run(2.1f, 11f);
        Assert.Equal(250f, level.Camera.farClipPlane);
        Assert.Equal(.7f, QualitySettings.lodBias, 3);

        Level.Press("Realtime Shadows");
        Level.Press("Lights Per Thing");
        Level.Press("Detail");
        // Ten presses down bring the view distance to 0, which leaves the camera's own 1000 m.
        for (int i = 0; i < 10; i++) Level.Press("View Distance (m, 0 = map's)", up: false);
        // One short frame is enough for the presses to show; they do not wait for the two-second
        // pass.
        Level.Run(.011f, 11f);
        Assert.Equal(50f, level.Asset.shadowDistance);
        Assert.Equal(3, level.Asset.maxAdditionalLightsCount);
        Assert.Equal(.8f, QualitySettings.lodBias, 3);
        Assert.Equal(1000f, level.Camera.farClipPlane);
    }

    [Fact]
    public void TheMapIsScannedTwoSecondsAfterItLoads()
    {
        var level = Start();
        var spot = Level.Add<Light>("Spot", new Vector3(0f, 3f, 2f));
        spot.type = LightType.Spot;
        spot.shadows = LightShadows.Hard;
        // main is a view of the system, so small writes to and later reads from the Dust system
        // itself.
        var small = Level.Add<ParticleSystem>("Dust", new Vector3(1f, 0f, 1f)).main;
        small.maxParticles = 150;
        var wiggles = Level.Add<Light>("Lamp", new Vector3(0f, 2f, 0f), new GameObject("WigglesBW Lamps").transform);
        var dayNight = Level.Add<Light>("Moon", new Vector3(0f, 90f, 0f), new GameObject("QuestDayNight").transform);
        wiggles.shadows = dayNight.shadows = LightShadows.Soft;
        // The scan's summary goes to the console, so it is caught here; finally puts the old
        // writer back even when an assert fails.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            // At 1.9 s nothing is touched yet; 0.2 s more passes the two-second mark and the scan
            // runs.
            Level.Run(1.9f, 11f);
            Assert.Equal(LightShadows.Soft, level.Near.shadows);
            Assert.Equal(ReflectionProbeRefreshMode.EveryFrame, level.Probe.refreshMode);
            Level.Run(.2f, 11f);
        }
        finally { Console.SetOut(console); }
        Assert.Equal(LightShadows.None, level.Near.shadows);
        Assert.Equal(LightShadows.None, spot.shadows);
        // Lights under objects named WigglesBW Lamps and QuestDayNight keep their own shadows.
        Assert.Equal(LightShadows.Soft, wiggles.shadows);
        Assert.Equal(LightShadows.Soft, dayNight.shadows);
        Assert.Equal(ReflectionProbeRefreshMode.ViaScripting, level.Probe.refreshMode);
        Assert.Equal(1, level.Probe.renders);
        Assert.Equal(400, level.Effect.main.maxParticles);
        // 150 is already under the cap, so only the level's own effect comes down, from 1000 to
        // 400.
        Assert.Equal(150, small.maxParticles);
        Assert.Contains("Map tuned: 1 reflection probes frozen, 1 effects capped, 3 lights watched", log.ToString());

        Level.Press("Realtime Shadows");
        Level.Run(.011f, 11f);
        // Turning realtime shadows back on gives each light the kind it had before the scan, Soft
        // and Hard.
        Assert.Equal(LightShadows.Soft, level.Near.shadows);
        Assert.Equal(LightShadows.Hard, spot.shadows);

        level = Start();
        Level.Press("Freeze Reflections");
        Level.Press("Cap Particles");
        // With both choices turned off before the scan, the probe and the effect stay as the game
        // made them.
        Level.Run(2.1f, 11f);
        Assert.Equal(ReflectionProbeRefreshMode.EveryFrame, level.Probe.refreshMode);
        Assert.Equal(1000, level.Effect.main.maxParticles);
    }

    [Fact]
    public void LightsFarFromTheHeadAreSwitchedOff()
    {
        var level = Start();
        var nearer = Level.Add<Light>("Nearer", new Vector3(35f, 1.6f, 0f));
        var dark = Level.Add<Light>("Dark", new Vector3(0f, 2f, 1f));
        dark.enabled = false;
        Level.Run(2.6f, 11f);
        // The level's far light goes off, while a light at x 35 stays on with the head where the
        // level put it.
        Assert.False(level.Far.enabled);
        Assert.True(nearer.enabled);
        Player.Head.position = new Vector3(40f, 1.6f, 0f);
        // With the head at x 40 the far light is on again within 0.6 s, but a light the game
        // turned off stays off.
        Level.Run(.6f, 11f);
        Assert.True(level.Far.enabled);
        Assert.False(dark.enabled);
        Player.Head.position = new Vector3(0f, 1.6f, 0f);
        Level.Run(.6f, 11f);
        Assert.False(level.Far.enabled);
        // Six presses down reach 0, which means never, so every light the game left on is on
        // again.
        for (int i = 0; i < 6; i++) Level.Press("Lights Off Past (m, 0 = never)", up: false);
        Level.Run(.6f, 11f);
        Assert.True(level.Far.enabled);
        Assert.False(dark.enabled);
    }

    [Fact]
    public void OtherPlayersAreCheaperToDraw()
    {
        var level = Start();
        // An inactive arm under the other player's body and a body under the local rig show which
        // renderers count: both others are made cheaper, the local one is not.
        var hidden = Level.Add<SkinnedMeshRenderer>("Arm", new Vector3(3f, 1f, 2f), level.OtherBody.transform.parent);
        hidden.gameObject.SetActive(false);
        var mine = Level.Add<SkinnedMeshRenderer>("Body", new Vector3(0f, 1f, 0f), Player.RigManager.transform);
        Level.Run(4.1f, 11f);
        foreach (var body in new[] { level.OtherBody, hidden })
        {
            Assert.Equal(SkinQuality.Bone2, body.quality);
            Assert.Equal(ShadowCastingMode.Off, body.shadowCastingMode);
            Assert.False(body.updateWhenOffscreen);
            Assert.False(body.skinnedMotionVectors);
        }
        Assert.Equal(SkinQuality.Auto, mine.quality);
        Assert.True(mine.skinnedMotionVectors);

        level = Start();
        Level.Press("Cheaper Players (Fusion)");
        Level.Run(4.1f, 11f);
        Assert.Equal(SkinQuality.Auto, level.OtherBody.quality);
    }
}
