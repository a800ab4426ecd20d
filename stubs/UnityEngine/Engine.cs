// Stand-in for the Unity engine's player: time, screen, input, level loading and the frame loop.
// EngineLoop is this stand-in's own: the host runs each frame with RunFrame, and tests start anew with Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class Input
    {
        public static bool multiTouchEnabled;
    }

    public class AsyncOperation
    {
        internal string _level;
        internal float _step;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        // The project's Assets folder: the nearest one above the running program.
        public static readonly string dataPath = FindAssets();

        public static string loadedLevelName { get; internal set; } = string.Empty;
        public static bool isLoadingLevel { get { return EngineLoop._load != null; } }

        // Scenes are not written: a load swaps the scene on a later frame, destroying every object
        // not kept by DontDestroyOnLoad. LoadLevel swaps on the next frame, LoadLevelAsync over four.
        public static void LoadLevel(string name)
        {
            EngineLoop._load = new AsyncOperation { _level = name, _step = 1f };
        }
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            EngineLoop._load = new AsyncOperation { _level = levelName, _step = 0.25f };
            return EngineLoop._load;
        }

        static string FindAssets()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets")))
                    return Path.Combine(dir.FullName, "Assets");
            }
            return Path.GetFullPath("Assets");
        }
    }

    public static class EngineLoop
    {
        internal static AsyncOperation _load;
        internal static List<(MonoBehaviour owner, IEnumerator routine)> _coroutines = new List<(MonoBehaviour, IEnumerator)>();

        // One frame of realSeconds: the level load, Start and Update of each active script,
        // coroutines, then the objects destroyed during the frame.
        public static void RunFrame(float realSeconds = 1f / 30f)
        {
            Time.unscaledDeltaTime = realSeconds;
            Time.deltaTime = realSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            AsyncOperation load = _load;
            if (load != null)
            {
                load.progress = Mathf.Min(1f, load.progress + load._step);
                if (load.progress >= 1f)
                {
                    _load = null;
                    foreach (GameObject go in Object._live.OfType<GameObject>().Where(g => g.transform.parent == null && !g._keepOnLoad).ToList())
                        Object.DestroyNow(go);
                    Application.loadedLevelName = load._level;
                    load.isDone = true;
                }
            }
            foreach (MonoBehaviour behaviour in Object._live.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.gameObject.activeInHierarchy)
                    continue;
                if (!behaviour._started)
                {
                    behaviour._started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (var coroutine in _coroutines.ToList())
            {
                if (coroutine.owner == null || !coroutine.routine.MoveNext())
                    _coroutines.Remove(coroutine);
            }
            while (Object._toDestroy.Count > 0)
            {
                Object obj = Object._toDestroy[0];
                Object._toDestroy.RemoveAt(0);
                Object.DestroyNow(obj);
            }
        }

        // Forgets every object, load and coroutine, and sets time back to zero.
        public static void Reset()
        {
            foreach (Object obj in Object._live.ToList())
                obj.Forget();
            Object._toDestroy.Clear();
            _coroutines.Clear();
            _load = null;
            Time.time = 0f;
            Time.timeScale = 1f;
            Application.loadedLevelName = string.Empty;
        }
    }
}
