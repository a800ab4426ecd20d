/*
 * Reads Unity's scaled time, and sets Time.timeScale directly, so a slow-motion scale applies at
 * once.
 */
using UnityEngine;

public static class TimeManager
{
    public static float TimeScale { get { return Time.timeScale; } }
    public static float DeltaTimeScaled { get { return Time.deltaTime; } }

    public static void RunSlomoEffectImmediately(float scale)
    {
        Time.timeScale = scale;
    }
}
