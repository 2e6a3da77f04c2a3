// The loader's part, shared by the example and the tests: a small level built from the stand-ins in
// stubs/, the mod loaded as MelonLoader loads it, frames on the game's clock, and presses on its page.
using System;
using System.Linq;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

public class Level
{
    public static MelonMod Mod;
    public static Page Page;

    public readonly UniversalRenderPipelineAsset Asset;
    public readonly Camera Camera, HeadCamera;
    public readonly Light Near, Far, Sun;
    public readonly ReflectionProbe Probe;
    public readonly ParticleSystem Effect;
    public readonly SkinnedMeshRenderer OtherBody;

    // a new level in place of the last one. The render pipeline and the LOD bias are the game's,
    // set up once and kept from level to level; the headset starts at 72 Hz.
    public Level()
    {
        foreach (var old in Object.FindObjectsOfType<GameObject>()) Object.Destroy(old);
        if (GraphicsSettings.currentRenderPipeline == null)
        {
            GraphicsSettings.currentRenderPipeline = new UniversalRenderPipelineAsset { renderScale = 1f, shadowDistance = 50f, maxAdditionalLightsCount = 8 };
            QualitySettings.lodBias = 2f;
        }
        Asset = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
        OVRPlugin.systemDisplayFrequency = 72f;

        Camera.main = Camera = Add<Camera>("Main Camera", new Vector3(0f, 1.6f, 0f));
        Camera.farClipPlane = 1000f;
        Player.RigManager = Add<RigManager>("Local Rig", new Vector3(0f, 0f, 0f));
        HeadCamera = Add<Camera>("Head", new Vector3(0f, 1.6f, 0f), Player.RigManager.transform);
        HeadCamera.farClipPlane = 150f;
        Player.Head = HeadCamera.transform;

        Near = Add<Light>("Near Lamp", new Vector3(0f, 3f, 5f));
        Far = Add<Light>("Far Lamp", new Vector3(45f, 1.6f, 0f));
        Sun = Add<Light>("Sun", new Vector3(0f, 100f, 0f));
        Sun.type = LightType.Directional;
        Near.shadows = Far.shadows = Sun.shadows = LightShadows.Soft;
        Probe = Add<ReflectionProbe>("Reflections", new Vector3(0f, 2f, 3f));
        Probe.mode = ReflectionProbeMode.Realtime;
        Probe.refreshMode = ReflectionProbeRefreshMode.EveryFrame;
        Effect = Add<ParticleSystem>("Sparks", new Vector3(2f, 1f, 4f));
        var effect = Effect.main;
        effect.maxParticles = 1000;
        var other = Add<RigManager>("Other Rig", new Vector3(3f, 0f, 2f));
        OtherBody = Add<SkinnedMeshRenderer>("Body", other.transform.position, other.transform);
    }

    public static T Add<T>(string name, Vector3 at, Transform parent = null) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    // as MelonLoader does: the mod's class from its assembly's MelonInfo, created and started.
    public static void Load()
    {
        var info = Assembly.Load("QuestOptimizer").GetCustomAttribute<MelonInfoAttribute>();
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        Mod.OnInitializeMelon();
        Mod.OnLateInitializeMelon();
        Page = Page.Root.Pages.Last(p => p.Name == "Quest Optimizer");
    }

    // frames of ms milliseconds for the given seconds, the game's clock moving on with each.
    public static void Run(float seconds, float ms)
    {
        for (int i = (int)Math.Round(seconds * 1000f / ms); i > 0; i--)
        {
            Time.unscaledDeltaTime = ms / 1000f;
            Time.unscaledTime += ms / 1000f;
            Mod.OnUpdate();
        }
    }

    public static void Press(string name, bool up = true) => Page.Elements.First(e => e.ElementName == name).Press(up);
}
