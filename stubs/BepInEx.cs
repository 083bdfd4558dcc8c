// Stand-in for the BepInEx mod loader, which no package registry here serves. The plugin base is
// plain; the config file does the loader's real work for string settings: it reads
// BepInEx/config/<plugin GUID>.cfg under the current folder and writes every bound setting back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Both are made with the plugin, so they are ready before its Awake runs.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info: {sourceName}] {data}");
        }

        public void LogError(object data)
        {
            Console.WriteLine($"[Error: {sourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> fileValues = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly string path;

        public ConfigFile(string configPath)
        {
            path = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }

            string section = "";
            foreach (string line in File.ReadAllLines(configPath).Select(text => text.Trim()))
            {
                int separator = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && separator > 0)
                {
                    fileValues[(section, line.Substring(0, separator).Trim())] = line.Substring(separator + 1).Trim();
                }
            }
        }

        // A setting bound again gives its first entry; a new one takes the file's value where the
        // file has one, and the file is written again so that it lists every bound setting.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntryBase bound = entries.Find(entry => entry.Section == section && entry.Key == key);
            if (bound != null)
            {
                return (ConfigEntry<T>)bound;
            }

            string fileValue;
            // Text from the file is cast straight to T, so only string settings can take a file
            // value here, unlike BepInEx, which converts the text to the setting's type.
            ConfigEntry<T> created = new ConfigEntry<T>(section, key, description)
            {
                Value = fileValues.TryGetValue((section, key), out fileValue) ? (T)(object)fileValue : defaultValue
            };
            entries.Add(created);
            Save();
            return created;
        }

        private void Save()
        {
            List<string> lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("");
                    lines.Add("# " + entry.Description);
                    lines.Add($"{entry.Key} = {entry.BoxedValue}");
                }

                lines.Add("");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public ConfigEntry(string section, string key, string description) : base(section, key, description)
        {
        }

        /// <summary>
        /// Setting Value here neither saves the file nor raises a change event, unlike BepInEx,
        /// whose entries by default save their file when set.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue => Value;
    }
}
