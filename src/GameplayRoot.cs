using UnityEngine;

// The root of a mission scene's gameplay.
public class GameplayRoot : MonoBehaviour
{
    static GameplayRoot _instance;
    public static bool IsGameplayStarted;

    void Awake()
    {
        _instance = this;
    }

    public static bool Exists()
    {
        return _instance != null;
    }
}
