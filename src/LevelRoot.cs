// The root of a mission scene: the level it loaded and how far its initialization has come (0 to 1).
public static class LevelRoot
{
    public static LevelBuilderUtility.LevelDescription LoadedLevelDescription;
    public static float InitializationProgress;
}
