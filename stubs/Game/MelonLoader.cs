// Stand-in for MelonLoader, the mod loader: the mod's base class, its logger, and the preferences
// that are saved to UserData/MelonPreferences.cfg in the working folder, one [Category] a section
// with an `Identifier = value` line an entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public readonly Type SystemType;
        public readonly string Name, Version, Author;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }

        protected MelonMod() =>
            LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name);

        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            readonly string _name;
            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{_name}] [Warning] {text}");
        }
    }

    public static class MelonPreferences
    {
        public static readonly string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");

        /// <summary>
        /// Each call builds a new category read fresh from the file in this stub, whereas
        /// MelonLoader returns the category already registered under the same identifier.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier) => new MelonPreferences_Category(identifier);

        // every section of the file, by category, each entry's text by its identifier.
        internal static Dictionary<string, Dictionary<string, string>> Read()
        {
            var file = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;
            if (!File.Exists(FilePath)) return file;
            foreach (var line in File.ReadAllLines(FilePath).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) file[line[1..^1]] = section = new Dictionary<string, string>();
                else if (section != null && eq > 0) section[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
            return file;
        }
    }

    public class MelonPreferences_Category
    {
        public readonly string Identifier;
        readonly Dictionary<string, string> _saved;
        readonly Dictionary<string, Func<object>> _entries = new Dictionary<string, Func<object>>();

        public MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
            _saved = MelonPreferences.Read().GetValueOrDefault(identifier) ?? new Dictionary<string, string>();
        }

        // the saved value when the file has one, else the default.
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name)
        {
            var entry = new MelonPreferences_Entry<T> { Value = default_value };
            if (_saved.TryGetValue(identifier, out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            _entries[identifier] = () => entry.Value;
            return entry;
        }

        // writes this category's section; the file's other sections stay as they are.
        public void SaveToFile(bool printmsg)
        {
            var file = MelonPreferences.Read();
            file[Identifier] = _entries.ToDictionary(e => e.Key, e => Convert.ToString(e.Value(), CultureInfo.InvariantCulture));
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllLines(MelonPreferences.FilePath,
                file.SelectMany(s => s.Value.Select(e => $"{e.Key} = {e.Value}").Prepend($"[{s.Key}]").Append("")));
            if (printmsg) Console.WriteLine($"Preferences saved to {MelonPreferences.FilePath}");
        }
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
