using System;
using UnityEngine;

public static class Singleton
{
    static OneTimePrizeInfo _currentSeason;

    public static float RealTimeDelta { get { return Time.unscaledDeltaTime; } }
    // Whether the seasonal content loaded is the event maps' (true) or the other maps' (false).
    public static bool EventMapContentLoaded { get; private set; }

    public static void SeasonalContentReload(bool eventMap)
    {
        EventMapContentLoaded = eventMap;
    }
    // The season in force, or null; the game's season schedule sets it.
    public static OneTimePrizeInfo GetCurrentSeasonInfo()
    {
        return _currentSeason;
    }
    public static void SetCurrentSeasonInfo(OneTimePrizeInfo season)
    {
        _currentSeason = season;
    }
    // Collects garbage, then calls back.
    public static void GC(Action callback)
    {
        System.GC.Collect();
        callback();
    }

    public static class SoundManager
    {
        // Every sound that plays stops, whatever the mode.
        public static void StopSounds(int mode)
        {
            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfTypeIncludingAssets(typeof(AudioSource)))
                source.Stop();
        }
    }

    public static class ShopData
    {
        static bool _bureauGroupUnlocked;

        public static bool IsBureauGroupUnlocked()
        {
            return _bureauGroupUnlocked;
        }
        // The shop's purchase of the bureau group; nothing here calls it but a test.
        public static void SetBureauGroupUnlocked(bool unlocked)
        {
            _bureauGroupUnlocked = unlocked;
        }
    }

    public static class UI
    {
        static Camera _uiCamera;

        // Orthographic, a unit a pixel, kept across scene loads.
        public static Camera UICamera
        {
            get
            {
                if (_uiCamera == null)
                {
                    _uiCamera = new GameObject("UICamera").AddComponent<Camera>();
                    _uiCamera.orthographicSize = Screen.height / 2f;
                    UnityEngine.Object.DontDestroyOnLoad(_uiCamera);
                }
                return _uiCamera;
            }
        }
    }
}
