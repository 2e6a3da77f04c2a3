/*
 * Tunes rendering cost at runtime for a standalone headset, through MelonLoader prefs and a
 * BoneMenu page. OnUpdate drives everything from timers. It applies the headset settings once per
 * level or change, adjusts render scale every frame, and re-asserts asset, LOD and far-plane
 * values every 2 s. It rescans lights, probes and particles every 15 s, toggles far lights every
 * half second and cheapens other rigs every 4 s. Each game value is memorised the first time it is
 * overwritten, and Restore writes those memories back when Optimize is turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppInterop.Runtime;
using Il2CppSLZ.Marrow;

[assembly: MelonInfo(typeof(QuestOptimizer.Main), "Quest Optimizer", QuestOptimizer.Main.Version, null)]

namespace QuestOptimizer
{
    /// <summary>
    /// The mod entry point; MelonLoader creates it through the assembly attribute above, and all of
    /// its state is static.
    /// </summary>
    public class Main : MelonMod
    {
        internal const string Version = "1.0.0";

        static MelonPreferences_Category _prefs;
        /// <summary>
        /// Preference entries, created in OnInitializeMelon; every other member reads them, so
        /// nothing may run before initialisation.
        /// </summary>
        static MelonPreferences_Entry<bool> On, AutoRes, Shadows, Probes, Particles, Players;
        static MelonPreferences_Entry<float> Resolution, MinResolution, ViewDistance, Detail, LightDistance;
        /// <summary>
        /// Fov and Hz hold the integer values of the Foveation and Refresh enums below, clamped
        /// wherever they are read.
        /// </summary>
        static MelonPreferences_Entry<int> LightsPerThing, Fov, Hz;

        /// <summary>
        /// Keep is 0 and leaves foveation alone; the other members map to headset levels 0 through
        /// 4 in Headset.
        /// </summary>
        public enum Foveation { Keep, Off, Low, Medium, High, Highest }
        public enum Refresh { Keep, Hz72, Hz80, Hz90, Hz120 }

        internal static MelonLogger.Instance Log;

        /// <summary>
        /// Timestamps in unscaled seconds; at 0 each timed job in OnUpdate runs on the first frame,
        /// and Changed zeroes two of them to force a rerun.
        /// </summary>
        static float _scanAt, _lightsAt, _playersAt, _settleAt, _slowFor, _fastFor, _noRaiseUntil, _nextError;
        static bool _headsetDone;
        // the frame time, averaged (dynres).
        static float _frame = 1f / 72f;

        // resolution, as the game has it set up - every piece is memorised before it's touched, so
        // turning this off puts back what was there.
        static float _scale = -1f, _origScale = -1f;
        static float _origShadow = -1f, _origLod = -1f;
        // the game's own limit on additional lights per object.
        static int _origLights = -1;
        /// <summary>
        /// The render scale last written to the asset, so SetScale skips a redundant write; -1
        /// means nothing is written yet.
        /// </summary>
        static float _applied = -1f;

        /// <summary>
        /// The far clip plane each camera had before it was first shortened, keyed by instance ID,
        /// so a shorter view distance is always measured against the map's own value.
        /// </summary>
        static readonly Dictionary<int, float> _farPlanes = new Dictionary<int, float>();
        // and the lights already known about, rescanned with the other finds - plus the ones
        // switched off by distance, remembered so returning puts them back.
        static readonly List<Light> _lights = new List<Light>();
        /// <summary>
        /// Instance IDs of lights that FarLights disabled; only these are ever re-enabled, so
        /// lights switched off by the game stay off.
        /// </summary>
        static readonly HashSet<int> _switchedOff = new HashSet<int>();

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // The entries are persisted under this category name; Save writes them to file after
            // each menu change.
            _prefs = MelonPreferences.CreateCategory("QuestOptimizer");
            On = _prefs.CreateEntry("On", true, "Optimize");
            AutoRes = _prefs.CreateEntry("AutoResolution", true, "Lower the resolution when the game can't keep up, raise it when it can");
            Resolution = _prefs.CreateEntry("Resolution", 0.9f, "Resolution (the most, with auto resolution)");
            MinResolution = _prefs.CreateEntry("MinResolution", 0.6f, "The least resolution auto resolution goes to");
            ViewDistance = _prefs.CreateEntry("ViewDistance", 250f, "Nothing past this is drawn, in metres (0 = the map's own)");
            Detail = _prefs.CreateEntry("Detail", 0.7f, "Level of detail (lower = simpler models sooner; 1 = normal)");
            // Shadows cost a render of the world per realtime light, so they're off by default.
            Shadows = _prefs.CreateEntry("RealtimeShadows", false, "Realtime shadows");
            LightsPerThing = _prefs.CreateEntry("LightsPerThing", 2, "The most realtime lights on any one thing");
            LightDistance = _prefs.CreateEntry("LightDistance", 30f, "Lights further than this are switched off, in metres (0 = never)");
            Probes = _prefs.CreateEntry("FreezeReflections", true, "Reflection probes drawn once, not every frame");
            Particles = _prefs.CreateEntry("CapParticles", true, "No effect makes more than 400 particles");
            Players = _prefs.CreateEntry("CheaperPlayers", true, "Other players' bodies (Fusion) cost less to draw");
            Fov = _prefs.CreateEntry("Foveation", (int)Foveation.High, "Fixed foveation (Quest): sharp in the middle, softer at the edges");
            Hz = _prefs.CreateEntry("RefreshRate", (int)Refresh.Keep, "Headset refresh rate (Quest)");

            // a new level brings new objects - scan them shortly after it loads, and apply the
            // headset settings again.
            Hooking.OnLevelLoaded += _ =>
            {
                _scanAt = Time.unscaledTime + 2f;
                _headsetDone = false;
            };
        }

        public override void OnLateInitializeMelon()
        {
            var page = Page.Root.CreatePage("Quest Optimizer", new Color(0.4f, 1f, 0.6f), 0, true);
            // Every control writes its pref and calls Changed, so the new value applies on the
            // next update rather than inside the menu callback.
            page.CreateBool("Optimize", Color.white, On.Value, v => { On.Value = v; Changed(); });
            page.CreateBool("Auto Resolution", Color.white, AutoRes.Value, v => { AutoRes.Value = v; Changed(); });
            page.CreateFloat("Resolution", Color.white, Resolution.Value, 0.05f, 0.5f, 1f,
                v => { Resolution.Value = v; Changed(); });
            page.CreateFloat("Lowest Auto Resolution", Color.white, MinResolution.Value, 0.05f, 0.5f, 1f,
                v => { MinResolution.Value = v; Changed(); });
            page.CreateFloat("View Distance (m, 0 = map's)", Color.white, ViewDistance.Value, 25f, 0f, 1000f,
                v => { ViewDistance.Value = v; Changed(); });
            page.CreateFloat("Detail", Color.white, Detail.Value, 0.1f, 0.2f, 2f,
                v => { Detail.Value = v; Changed(); });
            page.CreateBool("Realtime Shadows", Color.white, Shadows.Value, v => { Shadows.Value = v; Changed(); });
            page.CreateInt("Lights Per Thing", Color.white, LightsPerThing.Value, 1, 0, 8,
                v => { LightsPerThing.Value = v; Changed(); });
            page.CreateFloat("Lights Off Past (m, 0 = never)", Color.white, LightDistance.Value, 5f, 0f, 150f,
                v => { LightDistance.Value = v; Changed(); });
            page.CreateBool("Freeze Reflections", Color.white, Probes.Value, v => { Probes.Value = v; Changed(); });
            page.CreateBool("Cap Particles", Color.white, Particles.Value, v => { Particles.Value = v; Changed(); });
            page.CreateBool("Cheaper Players (Fusion)", Color.white, Players.Value, v => { Players.Value = v; Changed(); });
            // The clamp keeps an out-of-range value from the file from becoming an undefined enum
            // member. Foveation and refresh rate only clear _headsetDone and save, since they
            // touch neither the asset nor the scene.
            page.CreateEnum("Foveation", Color.white, (Foveation)Math.Clamp(Fov.Value, 0, 5),
                v => { Fov.Value = Convert.ToInt32(v); _headsetDone = false; Save(); });
            page.CreateEnum("Refresh Rate", Color.white, (Refresh)Math.Clamp(Hz.Value, 0, 4),
                v => { Hz.Value = Convert.ToInt32(v); _headsetDone = false; Save(); });
        }

        static void Save() => _prefs.SaveToFile(false);

        static void Changed()
        {
            Save();
            // OnUpdate returns early while Optimize is off, so the scene must be restored here, at
            // the moment of switching off.
            if (!On.Value)
            {
                Restore();
            }
            // pick up the new numbers on the next pass
            _scanAt = 0f;
            _settleAt = 0f;
        }

        public override void OnUpdate()
        {
            // While off, no timer runs, so nothing is re-applied and Restore's values stay.
            if (!On.Value) return;
            try
            {
                float now = Time.unscaledTime;
                // The flag is set before the call, so a Headset that fails is not retried each
                // frame.
                if (!_headsetDone) { _headsetDone = true; Headset(); }
                Resolve(now);
                if (now >= _settleAt) { _settleAt = now + 2f; Settle(); }
                if (now >= _scanAt) { _scanAt = now + 15f; Scan(); }
                if (now >= _lightsAt) { _lightsAt = now + .5f; FarLights(); }
                if (Players.Value && now >= _playersAt) { _playersAt = now + 4f; CheapPlayers(); }
            }
            catch (Exception e)
            {
                // An exception skips the rest of that frame's jobs. Warnings are rate-limited to
                // one per 10 s, so a fault that repeats every frame cannot flood the log.
                if (Time.unscaledTime < _nextError) return;
                _nextError = Time.unscaledTime + 10f;
                Log.Warning(e.Message);
            }
        }

        static UniversalRenderPipelineAsset _asset;
        static UniversalRenderPipelineAsset Asset()
        {
            // Only a found asset is cached; while none is found, each call asks GraphicsSettings
            // again.
            if (_asset != null) return _asset;
            var p = GraphicsSettings.currentRenderPipeline;
            _asset = p != null ? p.TryCast<UniversalRenderPipelineAsset>() : null;
            return _asset;
        }

        static void Resolve(float now)
        {
            // Both limits are clamped to 0.5–1, and the floor can never exceed the top. For
            // example, a top of 0.7 with a minimum of 0.8 leaves a floor of 0.7, so auto
            // resolution has no room to move.
            float top = Math.Clamp(Resolution.Value, .5f, 1f);
            float floor = Math.Min(Math.Clamp(MinResolution.Value, .5f, 1f), top);
            // A negative scale means none is chosen yet. Restore sets it back to -1, so the next
            // start begins at the top, written to the asset.
            if (_scale < 0f) SetScale(top);

            // With auto resolution off, the scale is pinned to the top; SetScale writes to the
            // asset only when the value differs.
            if (!AutoRes.Value) { SetScale(top); return; }

            float dt = Time.unscaledDeltaTime;
            _frame += (dt - _frame) * .05f;                        // about 20 frames, steady
            // The budget is one refresh interval, but never longer than 1/60 s. At 72 Hz it is
            // about 13.9 ms, so a smoothed frame above about 16.4 ms counts as slow and one below
            // about 14.7 ms counts as fast. In between, neither timer moves.
            float budget = 1f / Math.Max(Rate(), 60f);
            if (_frame > budget * 1.18f) { _slowFor += dt; _fastFor = 0f; }
            else if (_frame < budget * 1.06f) { _fastFor += dt; _slowFor = 0f; }
            // The slow time must build up to 1.5 s with no fast frame in between, since a fast
            // frame zeroes it. Each step lowers the scale by 0.05, so going from 0.9 to 0.6 takes
            // six steps.
            if (_slowFor > 1.5f && _scale > floor + .001f)
            {
                SetScale(Math.Max(floor, _scale - .05f));
                _slowFor = 0f;
                _noRaiseUntil = now + 30f;      // don't go straight back up
            }
            else if (_fastFor > 10f && now >= _noRaiseUntil && _scale < top - .001f)
            {
                SetScale(Math.Min(top, _scale + .05f));
                _fastFor = 0f;
            }
            // A lowered Resolution pref pulls a higher current scale straight down.
            if (_scale > top) SetScale(top);
        }

        static void SetScale(float scale)
        {
            _scale = scale;
            // _scale always takes the request, even when the asset is missing or unchanged, so
            // Resolve keeps stepping from it.
            if (Math.Abs(_applied - scale) < .001f) return;
            var asset = Asset();
            if (asset == null) return;
            // The game's scale is captured only once, before the first write, so later writes
            // never overwrite the memory.
            if (_origScale < 0f) _origScale = asset.renderScale;
            asset.renderScale = scale;
            _applied = scale;
        }

        // things the game and its maps reset even while we're turned on.
        static void Settle()
        {
            var asset = Asset();
            if (asset != null)
            {
                // The originals are read only while their sentinels are negative, that is, the
                // first time the asset is found.
                if (_origShadow < 0f) _origShadow = asset.shadowDistance;
                if (_origLights < 0) _origLights = asset.maxAdditionalLightsCount;
                // A shadow distance of 0 turns realtime shadows off pipeline-wide; with shadows
                // on, the game's own distance is put back.
                float d = Shadows.Value ? _origShadow : 0f;
                if (Math.Abs(asset.shadowDistance - d) > .01f) asset.shadowDistance = d;
                // The clamp matches the menu's 0–8 range even if the file holds something else.
                int max = Math.Clamp(LightsPerThing.Value, 0, 8);
                if (asset.maxAdditionalLightsCount != max) asset.maxAdditionalLightsCount = max;
            }
            if (_origLod < 0f) _origLod = QualitySettings.lodBias;
            float lod = Math.Clamp(Detail.Value, .2f, 2f);
            // Each value is written only when it differs, so this pass, repeated every 2 s, costs
            // little once values hold.
            if (Math.Abs(QualitySettings.lodBias - lod) > .001f) QualitySettings.lodBias = lod;
            foreach (var cam in Cameras())
            {
                int id = cam.GetInstanceID();
                if (!_farPlanes.TryGetValue(id, out float orig)) _farPlanes[id] = orig = cam.farClipPlane;
                // The view distance can only shorten a camera's own far plane, and never below 20
                // m. With a 1000 m plane, 250 gives 250 and 10 gives 20. A pref of 1 or less keeps
                // the original.
                float far = ViewDistance.Value > 1f ? Math.Min(orig, Math.Max(ViewDistance.Value, 20f)) : orig;
                if (Math.Abs(cam.farClipPlane - far) > .01f) cam.farClipPlane = far;
            }
        }

        // the main camera, and the head camera when it is a different object - both get the far
        // plane set and restored.
        static IEnumerable<Camera> Cameras()
        {
            // Camera.main can be null between levels, and Player.Head can be null before a rig
            // exists, so each camera is yielded only when present.
            var main = Camera.main;
            if (main != null) yield return main;
            var head = Player.Head;
            var headCam = head != null ? head.GetComponent<Camera>() : null;
            // The instance ID comparison keeps one camera from being yielded twice.
            if (headCam != null && (main == null || headCam.GetInstanceID() != main.GetInstanceID()))
                yield return headCam;
        }

        // the things the scene brought with it - done after a level has loaded, then every 15s.
        static void Scan()
        {
            // The watch list is rebuilt from scratch, so lights destroyed or added since the last
            // scan are dropped or picked up.
            _lights.Clear();
            int probes = 0, effects = 0;
            foreach (var light in UnityEngine.Object.FindObjectsOfType<Light>())
            {
                // Lights under a root named by IsOurs are skipped entirely, neither watched nor
                // shadow-stripped.
                if (light == null || IsOurs(light.transform)) continue;
                // the directional sun stays on - it lights the whole map, not one spot.
                if (light.type != LightType.Directional) _lights.Add(light);
                // Directional lights still pass through the shadow handling below; they are only
                // kept out of the distance list.
                int id = light.GetInstanceID();
                // The light's own shadow type is stored by ID before being cleared. With shadows
                // back on, the stored type is restored and the entry dropped, so each light is put
                // back once.
                if (!Shadows.Value && light.shadows != LightShadows.None)
                {
                    _shadowsOff[id] = light.shadows;
                    _shadowed.Add(light);
                    light.shadows = LightShadows.None;
                }
                else if (Shadows.Value && _shadowsOff.TryGetValue(id, out var was))
                {
                    light.shadows = was;
                    _shadowsOff.Remove(id);
                }
            }
            if (Probes.Value)
                foreach (var probe in UnityEngine.Object.FindObjectsOfType<ReflectionProbe>())
                {
                    if (probe == null) continue;
                    // the ones that redraw the world every frame, drawn once more and then left.
                    if (probe.mode == ReflectionProbeMode.Realtime && probe.refreshMode == ReflectionProbeRefreshMode.EveryFrame)
                    {
                        // ViaScripting stops automatic redraws, and RenderProbe draws it one last
                        // time so the reflection matches the current scene. Other probes are left
                        // alone, so a later scan finds nothing new to freeze.
                        probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
                        probe.RenderProbe();
                        probes++;
                    }
                }
            if (Particles.Value)
                foreach (var ps in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
                {
                    if (ps == null) continue;
                    // ps.main returns a module struct that writes through to the system, so
                    // assigning maxParticles changes the effect itself.
                    var main = ps.main;
                    if (main.maxParticles > 400)     // only ever trims - never asks for more
                    {
                        main.maxParticles = 400;
                        effects++;
                    }
                }
            // Lights alone never trigger the log line; only a frozen probe or capped effect does.
            if (probes + effects > 0)
                Log.Msg($"Map tuned: {probes} reflection probes frozen, {effects} effects capped, {_lights.Count} lights watched");
        }

        // anything whose root wears one of our names is ours
        static bool IsOurs(Transform t)
        {
            // Only the root's name is tested, so every child of a matching hierarchy counts.
            var name = t.root.name;
            return name.StartsWith("WigglesBW") || name.StartsWith("QuestDayNight");
        }

        // switched off past the distance (0 = never), on again coming back - so nothing too far
        // off is still lighting a wall. Every .5s.
        static void FarLights()
        {
            // With no head yet, lights are left exactly as they are.
            var head = Player.Head;
            if (head == null) return;
            var at = head.position;
            float far = LightDistance.Value;
            // The loop runs backwards so RemoveAt on a destroyed light does not skip the next
            // entry.
            for (int i = _lights.Count - 1; i >= 0; i--)
            {
                var light = _lights[i];
                if (light == null) { _lights.RemoveAt(i); continue; }
                int id = light.GetInstanceID();
                // The light's range is added to the limit, so it turns off only once its reach
                // cannot touch the player. With a 30 m limit and a 10 m range, a light 50 m away
                // goes off, and one 35 m away stays on.
                bool off = far > 1f && ((light.transform.position - at).magnitude > far + light.range);
                if (off && light.enabled) { light.enabled = false; _switchedOff.Add(id); }
                else if (!off && !light.enabled && _switchedOff.Remove(id)) light.enabled = true;
            }
        }

        // everyone else's bodies at the cheap level: fewer bones per vertex, no shadows, no
        // offscreen updates and no motion vectors.
        static void CheapPlayers()
        {
            // The local rig is skipped by instance ID; others are found by a full scene search
            // every 4 s.
            var mine = Player.RigManager;
            int mineId = mine != null ? mine.GetInstanceID() : 0;
            foreach (var rig in UnityEngine.Object.FindObjectsOfType<RigManager>())
            {
                if (rig == null || rig.GetInstanceID() == mineId) continue;   // ours is ours
                // The true argument includes inactive children, so a body part that appears later
                // is already cheap.
                foreach (var smr in rig.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    if (smr.quality != SkinQuality.Bone2) smr.quality = SkinQuality.Bone2;
                    if (smr.shadowCastingMode != ShadowCastingMode.Off) smr.shadowCastingMode = ShadowCastingMode.Off;
                    if (smr.updateWhenOffscreen) smr.updateWhenOffscreen = false;
                    if (smr.skinnedMotionVectors) smr.skinnedMotionVectors = false;
                }
            }
        }

        // ---- reflecting on the Quest's own settings ---------------------------------------

        static float _hz = 72f;
        /// <summary>
        /// The next time the refresh rate may be read again; until then Rate returns the cached
        /// _hz.
        /// </summary>
        static float _hzAt;
        /// <summary>
        /// Type lookups by short name, caching misses as null, so a missing SDK costs one assembly
        /// scan per name, not one per call.
        /// </summary>
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        /// <summary>
        /// Cached property info for OVRPlugin.systemDisplayFrequency; a null lookup is retried on
        /// each 5 s read.
        /// </summary>
        static PropertyInfo _rate;
        // the headset's refresh rate, asked for every 5 seconds (72 when it can't be read).
        static float Rate()
        {
            if (Time.unscaledTime < _hzAt) return _hz;
            _hzAt = Time.unscaledTime + 5f;
            try
            {
                if (_rate == null) _rate = Find("OVRPlugin")?.GetProperty("systemDisplayFrequency", BindingFlags.Public | BindingFlags.Static);
                // A non-float or implausible value, or an exception, falls back to 72, which keeps
                // Resolve's budget defined.
                _hz = _rate != null && _rate.GetValue(null) is float f && f > 1f ? f : 72f;
            }
            catch { _hz = 72f; }
            return _hz;
        }

        // fixed foveation sharpest in the middle and softer out at the edges, and the chosen
        // headset refresh rate.
        static void Headset()
        {
            try
            {
                // Keep is 0 and skips foveation. Off through Highest become levels 0 through 4,
                // converted to the property's enum type, so Off sets level 0.
                int f = Math.Clamp(Fov.Value, 0, 5);
                if (f > 0)
                {
                    // The level is set on OVRManager when it exposes the property, otherwise on
                    // OVRPlugin; if neither does, nothing is written.
                    var p = Find("OVRManager")?.GetProperty("fixedFoveatedRenderingLevel", BindingFlags.Public | BindingFlags.Static)
                        ?? Find("OVRPlugin")?.GetProperty("fixedFoveatedRenderingLevel", BindingFlags.Public | BindingFlags.Static);
                    p?.SetValue(null, Enum.ToObject(p.PropertyType, f - 1));
                    // Dynamic foveation is switched off so the fixed level set above stays put.
                    Find("OVRManager")?.GetProperty("useDynamicFixedFoveatedRendering", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, false);
                }
                float[] rates = { 0f, 72f, 80f, 90f, 120f };
                // Index 0 (Keep) maps to 0 Hz, which skips the write; the others map to the
                // Refresh members in order.
                float r = rates[Math.Clamp(Hz.Value, 0, 4)];
                if (r > 0f)
                    Find("OVRPlugin")?.GetProperty("systemDisplayFrequency", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, r);
            }
            catch (Exception e) { Log.Msg($"Headset settings not available here: {e.Message}"); }
        }

        static Type Find(string name)
        {
            if (_types.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only assemblies whose name contains "Oculus" are searched, which keeps GetTypes
                // off the rest of the domain.
                if (!asm.GetName().Name.Contains("Oculus")) continue;
                try { t = asm.GetTypes().FirstOrDefault(x => x.Name == name); }
                catch { t = null; }   // e.g. ReflectionTypeLoadException - no type to read
                if (t != null) break;
            }
            // The result is cached even when null, so a failed lookup is never repeated.
            _types[name] = t;
            return t;
        }

        // back to what the game set up - called when switched off (Changed above).
        static readonly List<Light> _shadowed = new List<Light>();
        /// <summary>
        /// A light's original shadow type, keyed by instance ID, written by Scan and read back by
        /// Scan and Restore.
        /// </summary>
        static readonly Dictionary<int, LightShadows> _shadowsOff = new Dictionary<int, LightShadows>();

        static void Restore()
        {
            var asset = Asset();
            if (asset != null)
            {
                // Only values that were actually memorised are written back; a negative sentinel
                // means that setting was never changed.
                if (_origScale >= 0f) asset.renderScale = _origScale;
                if (_origShadow >= 0f) asset.shadowDistance = _origShadow;
                if (_origLights >= 0) asset.maxAdditionalLightsCount = _origLights;
            }
            // Clearing both makes the next Resolve treat the scale as unset, and forces a write
            // even if the value matches the earlier one.
            _applied = -1f;   // and back to the memorised scale
            _scale = -1f;
            if (_origLod >= 0f) QualitySettings.lodBias = _origLod;
            foreach (var cam in Cameras())
                if (_farPlanes.TryGetValue(cam.GetInstanceID(), out var far)) cam.farClipPlane = far;
            // Only lights recorded as switched off by distance are re-enabled, and each is removed
            // from the set as it is.
            foreach (var light in _lights)
                if (light != null && _switchedOff.Remove(light.GetInstanceID())) light.enabled = true;
            foreach (var light in _shadowed)
                if (light != null && _shadowsOff.TryGetValue(light.GetInstanceID(), out var was)) light.shadows = was;
            // Both stores are emptied, so a later run starts clean and captures the shadow types
            // afresh.
            _shadowsOff.Clear();
            _shadowed.Clear();
        }
    }
}
