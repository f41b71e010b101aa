// Stand-in for UnityEngine.Application and AsyncOperation: level loads (a loaded scene is empty), URLs, platform, data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
        }
    }

    public static class Application
    {
        private sealed class PendingLoad
        {
            public string levelName;
            public bool additive;
            public AsyncOperation operation;
        }

        private static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();
        private static string s_LoadedLevelName = "";

        // Every URL passed to OpenURL, in order (the host reads it; nothing is opened).
        public static readonly List<string> openedUrls = new List<string>();

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string loadedLevelName
        {
            get { return s_LoadedLevelName; }
        }

        public static int targetFrameRate { get; set; }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        // EVSARIA_DATA_DIR, else <LocalApplicationData>/Evsaria.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("EVSARIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evsaria");
                }
                return dir;
            }
        }

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
        }

        // The level changes at the start of the next frame.
        public static void LoadLevel(string name)
        {
            Queue(name, false);
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return Queue(levelName, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return Queue(levelName, true);
        }

        private static AsyncOperation Queue(string levelName, bool additive)
        {
            PendingLoad load = new PendingLoad();
            load.levelName = levelName;
            load.additive = additive;
            load.operation = new AsyncOperation();
            s_PendingLoads.Add(load);
            return load.operation;
        }

        // Called by the frame loop: a single load destroys what DontDestroyOnLoad does not keep.
        internal static void CompletePendingLoads()
        {
            while (s_PendingLoads.Count > 0)
            {
                PendingLoad load = s_PendingLoads[0];
                s_PendingLoads.RemoveAt(0);
                if (!load.additive)
                {
                    EngineHost.DestroySceneObjects();
                    s_LoadedLevelName = load.levelName;
                }
                load.operation.m_IsDone = true;
                // The player's log line for a scene load (the scene itself is empty here).
                Debug.Log("Application: loaded level '" + load.levelName + "'" + (load.additive ? " (additive)" : ""));
            }
        }

        internal static void Reset()
        {
            s_PendingLoads.Clear();
            s_LoadedLevelName = "";
            openedUrls.Clear();
        }
    }
}
