// Stand-in for BepInEx, the plug-in loader the game runs under. It holds what the plug-in calls: the plug-in
// attributes and BaseUnityPlugin with its config file, named after the plug-in's GUID in the config folder, whose
// entries come back with their saved value and are saved again when set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        // Where the plug-ins' config files are kept; the host may point it elsewhere.
        public static string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        // Section, then key, then the value as text, in file order.
        private readonly Dictionary<string, Dictionary<string, string>> values = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Contains('=') && !line.StartsWith("#"))
                    Set(section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
            }
        }

        // A key already bound gives the same entry; else the saved value, or the default where none is saved.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out object bound)) return (ConfigEntry<T>)bound;
            T value = values.TryGetValue(section, out var keys) && keys.TryGetValue(key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, value);
            entries[(section, key)] = entry;
            Save(section, key, value);
            return entry;
        }

        internal void Save(string section, string key, object value)
        {
            Set(section, key, Convert.ToString(value));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, values.SelectMany(s => new[] { $"[{s.Key}]" }.Concat(s.Value.Select(kv => $"{kv.Key} = {kv.Value}")).Append("")));
        }

        private void Set(string section, string key, string text)
        {
            if (!values.ContainsKey(section)) values[section] = new Dictionary<string, string>();
            values[section][key] = text;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly string section, key;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value)
        {
            this.file = file;
            this.section = section;
            this.key = key;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Save(section, key, value);
            }
        }
    }
}
