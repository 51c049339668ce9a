// Stand-in for BepInEx, the plug-in loader (namespaces BepInEx, BepInEx.Configuration), not BepInEx: the
// paths the host sets, the plug-in base class, and a config file of "Key = Value" lines under [Section]s.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub ignores Name and Version; BepInEx keeps them in the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
        public static string GameRootPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        [NonSerialized] private ConfigFile config;

        /// <summary>ConfigPath/GUID.cfg</summary>
        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg")));
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string section, key, description;
        internal Type settingType;
        internal object defaultValue;
        internal abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>Reads the user's values once; each Bind writes the file anew with the bound entries.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> written = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
            {
                var equals = line.IndexOf('=');
                if (line[0] == '[' && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (equals > 0)
                    written[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key again adds a second entry in this stub, whereas BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { section = section, key = key, description = description, settingType = typeof(T), defaultValue = defaultValue, Value = defaultValue };
            if (written.TryGetValue((section, key), out var text))
            {
                try
                {
                    entry.BoxedValue = TomlTypeConverter.ConvertToValue(text, typeof(T));
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"Config {section}.{key}: '{text}' is not a {typeof(T).Name} ({e.Message}); the default is used.");
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written, so lines in the file that no Bind asked for are dropped
        /// here; BepInEx keeps them.
        /// </summary>
        private void Save()
        {
            var text = new StringBuilder();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                text.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var entry in group)
                {
                    text.AppendLine($"## {entry.description}").AppendLine($"# Setting type: {entry.settingType.Name}");
                    text.AppendLine($"# Default value: {TomlTypeConverter.ConvertToString(entry.defaultValue, entry.settingType)}");
                    text.AppendLine($"{entry.key} = {TomlTypeConverter.ConvertToString(entry.BoxedValue, entry.settingType)}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public class TypeConverter
    {
        public Func<object, Type, string> ConvertToString { get; set; }
        public Func<string, Type, object> ConvertToObject { get; set; }
    }

    public static class TomlTypeConverter
    {
        /// <summary>
        /// Only these four types convert in this stub, and any other unregistered type throws;
        /// BepInEx also converts enums and more types.
        /// </summary>
        private static readonly Dictionary<Type, TypeConverter> converters = new Dictionary<Type, TypeConverter>
        {
            [typeof(string)] = new TypeConverter { ConvertToString = (o, t) => (string)o, ConvertToObject = (s, t) => s },
            [typeof(bool)] = new TypeConverter { ConvertToString = (o, t) => (bool)o ? "true" : "false", ConvertToObject = (s, t) => bool.Parse(s) },
            [typeof(int)] = new TypeConverter { ConvertToString = (o, t) => ((int)o).ToString(CultureInfo.InvariantCulture), ConvertToObject = (s, t) => int.Parse(s, CultureInfo.InvariantCulture) },
            [typeof(float)] = new TypeConverter { ConvertToString = (o, t) => ((float)o).ToString(CultureInfo.InvariantCulture), ConvertToObject = (s, t) => float.Parse(s, CultureInfo.InvariantCulture) }
        };

        public static void AddConverter(Type type, TypeConverter converter) => converters[type] = converter;

        internal static string ConvertToString(object value, Type type) => converters[type].ConvertToString(value, type);

        internal static object ConvertToValue(string value, Type type) => converters[type].ConvertToObject(value, type);
    }
}
