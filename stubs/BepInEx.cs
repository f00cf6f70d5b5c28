// Stand-in for the BepInEx plug-in loader: only the members this plug-in calls. A plug-in's config
// file is BepInEx/config/<GUID>.cfg under the working directory: "[Section]" then "Key = value" lines.
namespace BepInEx
{
    using System;
    using System.IO;
    using System.Reflection;
    using BepInEx.Configuration;

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;

        public BepInPlugin(string guid, string name, string version) => GUID = guid;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.GetFullPath($"BepInEx/config/{GetType().GetCustomAttribute<BepInPlugin>().GUID}.cfg"));
    }
}

namespace BepInEx.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class ConfigDescription
    {
        /// <summary>
        /// The description is dropped here, while BepInEx keeps it on the ConfigDescription.
        /// </summary>
        public ConfigDescription(string description) { }
    }

    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string Section, string Key), string> values = new();

        /// <summary>
        /// This starts as false here, so Value changes stay in memory until it is set; BepInEx's
        /// ConfigFile starts it as true and writes the file on each change.
        /// </summary>
        public bool SaveOnConfigSet { get; set; }

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                string[] pair = line.Split('=', 2, StringSplitOptions.TrimEntries);
                if (line.StartsWith('[')) section = line.Trim().Trim('[', ']');
                else if (pair.Length == 2) values[(section, pair[0])] = pair[1];
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) =>
            new ConfigEntry<T>(saved =>
            {
                values[(section, key)] = saved;
                if (!SaveOnConfigSet) return;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, values.GroupBy(pair => pair.Key.Section).SelectMany(group =>
                    group.Select(pair => $"{pair.Key.Key} = {pair.Value}").Prepend($"[{group.Key}]")));
            })
            {
                Value = values.TryGetValue((section, key), out string text)
                    ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue
            };
    }

    public class ConfigEntry<T>(Action<string> save)
    {
        T value;

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                save(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
