using UnityEngine;

// The mission brief, shown until the loading screen covers it.
public class BriefView : MonoBehaviour
{
}
