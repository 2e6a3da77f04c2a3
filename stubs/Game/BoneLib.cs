// Stand-in for BoneLib, the game's modding library: the level-loaded hook, the local player, and the
// BoneMenu pages that a player opens in game. Press() on an element does what a player's press does.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
    // what the game tells of the loaded level; the mod reads none of it.
    public class LevelInfo { }

    public static class Hooking
    {
        public static event Action<LevelInfo> OnLevelLoaded;

        // the game says a level has loaded.
        public static void LevelLoaded(LevelInfo level) => OnLevelLoaded?.Invoke(level);
    }

    // the local player, set by the game when its rig is in the level.
    public static class Player
    {
        public static Transform Head;
        public static RigManager RigManager;
    }
}

namespace BoneLib.BoneMenu
{
    public class Page
    {
        public static readonly Page Root = new Page("Root");

        public readonly string Name;
        public readonly List<Page> Pages = new List<Page>();
        public readonly List<Element> Elements = new List<Element>();

        Page(string name) => Name = name;

        // the game splits a page past maxElements; here every element stays on the one page.
        public Page CreatePage(string name, Color color, int maxElements, bool createLink)
        {
            var page = new Page(name);
            if (createLink) Pages.Add(page);
            return page;
        }

        public Element CreateBool(string name, Color color, bool value, Action<bool> callback) =>
            Add(name, value, (v, up) => !(bool)v, v => callback((bool)v));

        public Element CreateFloat(string name, Color color, float value, float increment, float min, float max, Action<float> callback) =>
            Add(name, value, (v, up) => Math.Clamp((float)v + (up ? increment : -increment), min, max), v => callback((float)v));

        public Element CreateInt(string name, Color color, int value, int increment, int min, int max, Action<int> callback) =>
            Add(name, value, (v, up) => Math.Clamp((int)v + (up ? increment : -increment), min, max), v => callback((int)v));

        // the next value of the enum's type, from the last back to the first.
        public Element CreateEnum(string name, Color color, Enum value, Action<Enum> callback) =>
            Add(name, value, (v, up) =>
            {
                var all = Enum.GetValues(v.GetType());
                return all.GetValue((Array.IndexOf(all, v) + 1) % all.Length);
            }, v => callback((Enum)v));

        Element Add(string name, object value, Func<object, bool, object> step, Action<object> callback)
        {
            var element = new Element(name, value, step, callback);
            Elements.Add(element);
            return element;
        }
    }

    public class Element
    {
        public readonly string ElementName;
        public object Value { get; private set; }
        readonly Func<object, bool, object> _step;
        readonly Action<object> _callback;

        internal Element(string name, object value, Func<object, bool, object> step, Action<object> callback)
        {
            ElementName = name;
            Value = value;
            _step = step;
            _callback = callback;
        }

        // a bool flips, a number moves one step up or down within its bounds, an enum moves on.
        public void Press(bool up = true)
        {
            Value = _step(Value, up);
            _callback(Value);
        }
    }
}
