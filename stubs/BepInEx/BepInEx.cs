// Stand-in for the BepInEx plug-in loader's API (BepInEx.dll), written from the mod's calls: the plug-in
// attribute and base class, a configuration file whose entries are saved when set, and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The path is built from the current directory here, while BepInEx uses its own
            // configured config folder whatever the current directory is.
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        void Write(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Lines "[Section]" then "Key = value", with "## description" above each key.</summary>
    public class ConfigFile
    {
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<(string section, string key, string description, Func<string> value)> entries = new List<(string, string, string, Func<string>)>();

        readonly string path;

        public ConfigFile(string configPath)
        {
            path = configPath;
            string section = "";
            if (File.Exists(configPath))
                foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains("="))
                        saved[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, so the key is written
        /// twice; BepInEx returns the existing entry instead.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text;
            T value = saved.TryGetValue(section + "." + key, out text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            var entry = new ConfigEntry<T>(this, value);
            entries.Add((section, key, description, () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        /// <summary>
        /// Only keys that were bound get written, so saved keys that are never bound are dropped;
        /// BepInEx keeps such orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group) lines.AddRange(new[] { "", "## " + e.description, e.key + " = " + e.value(), "" });
            }
            File.WriteAllLines(path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        /// <summary>Saved to the file when set.</summary>
        public T Value
        {
            get { return value; }
            set { this.value = value; file.Save(); }
        }
    }
}
