// Stand-in for the mod loader (BepInEx): plug-in base class and attributes, logging kept in memory, in-memory configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        public static string ConfigPath => Path.Combine(AppContext.BaseDirectory, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location, Instance = this };
            Logger = new ManualLogSource(meta?.Name ?? GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().Name) + ".cfg"), false);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    // A named log; every message is kept (level and text) for the host to read.
    public class ManualLogSource
    {
        public string SourceName { get; }
        public readonly List<(LogLevel level, string message)> messages = new List<(LogLevel, string)>();
        public static event Action<ManualLogSource, LogLevel, object> LogEvent;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// This stub keeps every message in a list. BepInEx's ManualLogSource keeps no history and
        /// only passes each message to its listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            messages.Add((level, data?.ToString()));
            LogEvent?.Invoke(this, level, data);
        }
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public override bool Equals(object obj) => obj is ConfigDefinition d && d.Section == Section && d.Key == Key;
        public override int GetHashCode() => (Section, Key).GetHashCode();
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description; AcceptableValues = acceptableValues; Tags = tags; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        { ConfigFile = file; Definition = definition; SettingType = type; DefaultValue = defaultValue; Description = description ?? ConfigDescription.Empty; }
    }

    // A setting: holds its default until set; a range clamps what is set.
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        public event EventHandler SettingChanged;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { value = defaultValue; }
        public T Value
        {
            get => value;
            // Setting a value here raises the events but saves nothing. BepInEx writes the file on
            // each set when SaveOnConfigSet is on.
            set
            {
                var v = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (Equals(this.value, v)) return;
                this.value = v;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    }

    // The plug-in's settings, kept in memory.
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        public string ConfigFilePath { get; }
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        /// <summary>
        /// This stub only stores the path and ignores saveOnInit. BepInEx's ConfigFile loads the
        /// saved values from the .cfg file and can write it back.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit) { ConfigFilePath = configPath; }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // Entries always start at their default here, because nothing is read from disk.
            // BepInEx would take a value saved in the file instead.
            if (entries.TryGetValue(configDefinition, out var e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            return entry;
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }

    // A key with modifiers, read from the engine's input.
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] keys;
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            keys = new KeyCode[(modifiers?.Length ?? 0) + 1];
            keys[0] = mainKey;
            if (modifiers != null) Array.Copy(modifiers, 0, keys, 1, modifiers.Length);
        }
        public KeyCode MainKey => keys != null && keys.Length > 0 ? keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers { get { if (keys != null) for (int i = 1; i < keys.Length; i++) yield return keys[i]; } }
        private bool ModifiersHeld() { foreach (var m in Modifiers) if (!Input.GetKey(m)) return false; return true; }
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", Array.ConvertAll(keys, k => k.ToString()));
    }
}
