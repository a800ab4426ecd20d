using System.IO;

public static class LevelBuilderUtility
{
    public class LevelDescription
    {
        public string levelName;
        public string scenePath;
    }

    // A mission is named after its scene: "Assets/Scenes/mapEndless.unity" and "mapEndless" give "mapEndless".
    public static string GetMissionNameFromSceneName(string sceneName)
    {
        return Path.GetFileNameWithoutExtension(sceneName);
    }
}
