// Stand-in for the BepInEx mod loader's BepInEx assembly: the plug-in base with its config file in the config folder,
// the synchronizing object that runs file watcher events in a frame, and log sources that write their lines out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        /// <summary>
        /// BepInEx keeps Name and Version as properties, but this stub drops them.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected BaseUnityPlugin() {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }

    public static class Paths {
        public static string ConfigPath { get; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    // Lives on the loader's game object: calls handed to it from other threads run in its next Update.
    public class ThreadingHelper : MonoBehaviour, ISynchronizeInvoke {
        private readonly ConcurrentQueue<Action> m_queue = new();

        public static ISynchronizeInvoke SynchronizingObject { get; private set; }

        private void Awake() => SynchronizingObject = this;

        private void Update() {
            while (m_queue.TryDequeue(out var call)) call();
        }

        public bool InvokeRequired => true;

        public IAsyncResult BeginInvoke(Delegate method, object[] args) {
            m_queue.Enqueue(() => method.DynamicInvoke(args));
            return null;
        }

        public object EndInvoke(IAsyncResult result) => null;

        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile {
        private readonly List<ConfigEntryBase> m_entries = new();

        public ConfigFile(string configPath) => ConfigFilePath = configPath;

        public string ConfigFilePath { get; }

        /// <summary>
        /// Nothing reads this flag in this stub, unlike BepInEx, where setting an entry's value
        /// saves the file when it is true.
        /// </summary>
        public bool SaveOnConfigSet { get; set; }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, where BepInEx returns
        /// the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, BoxedValue = defaultValue };
            m_entries.Add(entry);
            if (File.Exists(ConfigFilePath)) Reload();
            Save();
            return entry;
        }

        // Reads every "key = value" line of the file into the entry bound under its section and key.
        public void Reload() {
            string section = "";
            foreach (var line in File.ReadAllLines(ConfigFilePath).Select(line => line.Trim())) {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                var pair = line.Split(new[] { '=' }, 2);
                var entry = m_entries.Find(e => e.Section == section && e.Key == pair[0].Trim());
                if (pair.Length == 2 && !line.StartsWith("#") && entry != null) entry.SetSerializedValue(pair[1].Trim());
            }
        }

        public void Save() {
            var text = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Section)) {
                text.AppendLine($"[{section.Key}]");
                foreach (var e in section) {
                    text.AppendLine().AppendLine($"## {e.Description}").AppendLine($"# Default value: {e.DefaultValue}").AppendLine($"{e.Key} = {e.BoxedValue}");
                }
                text.AppendLine();
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase {
        internal string Section, Key, Description;
        internal object DefaultValue, BoxedValue;

        // A value that can't be read as the entry's type throws, and the entry keeps its value.
        internal void SetSerializedValue(string value) =>
            BoxedValue = TypeDescriptor.GetConverter(DefaultValue.GetType()).ConvertFromInvariantString(value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        /// <summary>
        /// This stub's Value is read-only, while BepInEx's also has a setter that raises
        /// SettingChanged.
        /// </summary>
        public T Value => (T)BoxedValue;
    }
}

namespace BepInEx.Logging
{
    public static class Logger {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    public class ManualLogSource {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName) => m_sourceName = sourceName;

        public void LogDebug(object data) => Log("Debug", data);

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Writes straight to the console, where BepInEx passes the line to its log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{m_sourceName,10}] {data}");
    }
}
