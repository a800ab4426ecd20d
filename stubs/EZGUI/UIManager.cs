// Stand-in for EZ GUI's pointer events, UIManager and EZScreenPlacement: a pointer event that the host
// gives the UIManager reaches each listener.
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, DRAG, RELEASE_OFF }

    public INPUT_EVENT evt;
}

public class UIManager : MonoBehaviour
{
    public delegate void PointerInfoDelegate(POINTER_INFO ptr);

    static UIManager _instance;
    PointerInfoDelegate _listeners;

    // One for the whole game, kept across scene loads.
    public static UIManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("UIManager").AddComponent<UIManager>();
                DontDestroyOnLoad(_instance);
            }
            return _instance;
        }
    }

    public void AddMouseTouchPtrListener(PointerInfoDelegate del)
    {
        _listeners += del;
    }

    public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
    {
        _listeners -= del;
    }

    public void DispatchPointer(POINTER_INFO ptr)
    {
        if (_listeners != null)
            _listeners(ptr);
    }
}

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;
}
