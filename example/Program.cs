// The start: MelonLoader's part for the mod, on a small level made of the stand-ins in stubs/. Runs
// frames for a while (arguments: seconds and frame time in ms), prints what the mod made of the
// level, then turns Optimize off on its page and prints it again.
using System;
using System.Globalization;
using BoneLib;

float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
float ms = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 25f;

var level = new Level();
Level.Load();
Hooking.LevelLoaded(new LevelInfo());
Level.Run(seconds, ms);
Print($"After {seconds} s of {ms} ms frames:");
Level.Press("Optimize");
Level.Run(ms / 1000f, ms);
Print("With Optimize off:");
// and on again, so that the saved preferences are as they were.
Level.Press("Optimize");

void Print(string title)
{
    Console.WriteLine(title);
    Console.WriteLine($"  render scale {level.Asset.renderScale}, shadow distance {level.Asset.shadowDistance}, " +
        $"lights a thing {level.Asset.maxAdditionalLightsCount}, LOD bias {UnityEngine.QualitySettings.lodBias}");
    Console.WriteLine($"  far planes: main camera {level.Camera.farClipPlane} m, head camera {level.HeadCamera.farClipPlane} m");
    foreach (var light in new[] { level.Near, level.Far, level.Sun })
        Console.WriteLine($"  {light.name}: {(light.enabled ? "on" : "off")}, shadows {light.shadows}");
    Console.WriteLine($"  reflection probe {level.Probe.refreshMode}, particles at most {level.Effect.main.maxParticles}, " +
        $"other player's skin {level.OtherBody.quality}");
    Console.WriteLine($"  foveation {OVRManager.fixedFoveatedRenderingLevel} (dynamic {OVRManager.useDynamicFixedFoveatedRendering}), " +
        $"refresh rate {OVRPlugin.systemDisplayFrequency} Hz");
}
