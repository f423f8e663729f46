// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): a small
// working replacement for the plug-in attribute and base class, the plug-in's settings file and
// its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;
        public readonly string Name;

        /// <summary>
        /// The version argument is dropped in this stub, while BepInEx parses it and keeps it as
        /// the attribute's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The loader keeps each plug-in's settings in BepInEx/config/<guid>.cfg under the
            // working folder.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        // Reads the values saved in the file, [Section] and Key = value lines, if there is one.
        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    saved[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        // The bound entry, or null when there is none.
        public ConfigEntryBase this[string section, string key]
        {
            // A section and key that were never bound give null in this stub, while BepInEx looks
            // the entry up in a dictionary and throws KeyNotFoundException.
            get { return entries.Find(e => e.Section == section && e.Key == key); }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        // Takes the saved value when there is one, else the default, and writes the file.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key twice adds a second entry in this stub, while
            // BepInEx hands back the entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            entries.Add(entry);
            string text;
            // Through Value, so a saved value outside the range is clamped too; Value saves the file.
            if (saved.TryGetValue(section + "." + key, out text)) entry.SetSerializedValue(text);
            else Save();
            return entry;
        }

        internal void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string section in entries.Select(e => e.Section).Distinct())
            {
                sb.AppendLine("[" + section + "]").AppendLine();
                foreach (ConfigEntryBase e in entries.Where(e => e.Section == section))
                {
                    sb.AppendLine("## " + e.Description.Description);
                    sb.AppendLine("# Default value: " + ConfigEntryBase.Serialize(e.DefaultValue));
                    if (e.Description.AcceptableValues != null)
                        sb.AppendLine("# Acceptable values: " + e.Description.AcceptableValues.ToDescriptionString());
                    sb.AppendLine(e.Key + " = " + ConfigEntryBase.Serialize(e.BoxedValue)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public readonly ConfigFile ConfigFile;
        public readonly string Section;
        public readonly string Key;
        public readonly object DefaultValue;
        public readonly ConfigDescription Description;

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public abstract object BoxedValue { get; set; }

        // Reads text as written in the settings file and sets it through Value.
        public void SetSerializedValue(string value)
        {
            // Text that does not parse throws FormatException or OverflowException here, while
            // BepInEx catches the failure, logs a warning and keeps the old value.
            BoxedValue = Convert.ChangeType(value, DefaultValue.GetType(), CultureInfo.InvariantCulture);
        }

        internal static string Serialize(object value) { return Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T current;

        public ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, defaultValue, description)
        {
            current = defaultValue;
        }

        public event EventHandler SettingChanged;

        // Clamped to the entry's range and saved; SettingChanged only when the value changed.
        public T Value
        {
            get { return current; }
            set
            {
                if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                bool changed = !EqualityComparer<T>.Default.Equals(current, value);
                current = value;
                // The file is written even when the value did not change, while BepInEx returns
                // early on an equal value and saves only after a change.
                ConfigFile.Save();
                if (changed && SettingChanged != null) SettingChanged(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public class ConfigDescription
    {
        public readonly string Description;
        public readonly AcceptableValueBase AcceptableValues;

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public readonly T MinValue;
        public readonly T MaxValue;

        /// <summary>
        /// No check on the bounds here, while BepInEx throws ArgumentException unless the minimum
        /// is lower than the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return "From " + ConfigEntryBase.Serialize(MinValue) + " to " + ConfigEntryBase.Serialize(MaxValue);
        }
    }
}

namespace BepInEx.Logging
{
    // Writes one line a call on the console, naming the level and the source.
    public class ManualLogSource
    {
        public readonly string SourceName;

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + SourceName + "] " + data); }

        public void LogWarning(object data) { Console.WriteLine("[Warning:" + SourceName + "] " + data); }
    }
}
