// Stand-in for UnityEngine.PlayerPrefs: a key-value store saved to <persistentDataPath>/playerprefs.json (thread-safe: Parse's tasks use it).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, string> s_Strings;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
        }

        private static Dictionary<string, string> Strings
        {
            get
            {
                if (s_Strings == null)
                {
                    ReloadLocked();
                }
                return s_Strings;
            }
        }

        // Missing keys read as "".
        public static string GetString(string key)
        {
            // Any thread may call in here; Unity allows PlayerPrefs calls only on the main thread.
            lock (s_Lock)
            {
                string value;
                return Strings.TryGetValue(key, out value) ? value : "";
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Lock)
            {
                Strings[key] = value ?? "";
            }
        }

        /// <summary>
        /// Only this call writes the file; Unity also writes preferences to disk when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            lock (s_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Strings));
            }
        }

        // Removes every key, on disk too.
        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Strings.Clear();
                Save();
            }
        }

        // Drops unsaved changes and reads the file again (EngineHost.Reset).
        internal static void Reload()
        {
            lock (s_Lock)
            {
                ReloadLocked();
            }
        }

        private static void ReloadLocked()
        {
            s_Strings = null;
            Dictionary<string, string> loaded = null;
            if (File.Exists(FilePath))
            {
                try
                {
                    loaded = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                }
                catch (JsonException e)
                {
                    Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message);
                }
            }
            s_Strings = loaded ?? new Dictionary<string, string>();
        }
    }
}
