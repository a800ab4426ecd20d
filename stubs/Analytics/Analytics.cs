// Stand-ins for the analytics services GameAnalytics and GameAnalyticsKontagent: each records and
// prints the tutorial steps it gets, and sends nothing.
using System;
using System.Collections.Generic;

public static class GameAnalytics
{
    public static readonly List<string> Events = new List<string>();

    public static void TutorialStepT(string step, string level = null)
    {
        Events.Add(level == null ? step : step + " " + level);
        Console.WriteLine("GameAnalytics: " + Events[^1]);
    }
}

public static class GameAnalyticsKontagent
{
    public static readonly List<string> Events = new List<string>();

    public static void ToutorialStepCompleted(string step)
    {
        Events.Add(step);
        Console.WriteLine("GameAnalyticsKontagent: " + step);
    }
}
