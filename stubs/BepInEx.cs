// Stand-in for the mod loader (BepInEx for IL2CPP games): the plug-in's attribute and base class, the config
// folder, a log source writing to the console, and a small working .cfg reader and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // The loader's config folder; the host points it where it wants.
        public static string ConfigPath = "";
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        protected BasePlugin()
        {
            var about = (BepInPlugin) Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Log = new ManualLogSource(about?.Name ?? GetType().Name);
        }
        public abstract void Load();
        // One GameObject of its own holding the component, which the engine then updates every frame.
        public T AddComponent<T>() where T : UnityEngine.Component => new UnityEngine.GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string _name;
        public ManualLogSource(string name) => _name = name;
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; }
        internal abstract void Load(string text);
        internal static string Text(object value) =>
            value is bool on ? (on ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value;
        public override object BoxedValue => Value;
        internal override void Load(string text) => Value = (T) Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    // Sections in [brackets], each entry as "Key = value" under its "## description" and default.
    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> _read = new();
        readonly List<ConfigEntryBase> _entries = new();
        public string ConfigFilePath { get; }

        public ConfigFile(string path, bool saveOnInit, BepInPlugin owner)
        {
            ConfigFilePath = path;
            if (File.Exists(path)) Reload();
            else if (saveOnInit) Save();
        }

        // The entry already bound under that section and key, or a new one holding the file's value; an entry
        // the file lacks is written to it with its default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.Find(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, Value = defaultValue };
            _entries.Add(entry);
            if (_read.TryGetValue((section, key), out var text)) entry.Load(text);
            else Save();
            return entry;
        }

        public void Reload()
        {
            _read.Clear();
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && equals > 0) _read[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
            foreach (var entry in _entries)
                if (_read.TryGetValue((entry.Section, entry.Key), out var text)) entry.Load(text);
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (var e in section)
                    text.Append($"## {e.Description}\n# Setting type: {e.DefaultValue.GetType().Name}\n" +
                                $"# Default value: {ConfigEntryBase.Text(e.DefaultValue)}\n{e.Key} = {ConfigEntryBase.Text(e.BoxedValue)}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
