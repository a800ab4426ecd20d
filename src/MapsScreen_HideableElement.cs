/*
 * Slides a transform from where it stands to its hidden or visible point. Show and Hide set the
 * ends and reset the fraction done, and Update advances that fraction by deltaTime times Speed, so
 * a move of any length takes 1/Speed seconds (0.5 s at Speed 2).
 */
using UnityEngine;

// A panel that moves between its hidden and visible positions, Speed moves a second.
public class MapsScreen_HideableElement : MonoBehaviour
{
    public Vector3 HiddenPosition;
    public Vector3 VisiblePosition;
    public float Speed = 1f;
    Vector3 _from;
    Vector3 _to;
    float _done = 1f;

    public bool InMoving { get { return _done < 1f; } }
    public bool HalfWay { get { return _done >= 0.5f; } }

    public void Show()
    {
        MoveTo(VisiblePosition);
    }
    public void Hide()
    {
        MoveTo(HiddenPosition);
    }

    void MoveTo(Vector3 target)
    {
        _from = transform.position;
        _to = target;
        // A panel already at the target is done at once: InMoving is false and HalfWay is true.
        _done = (_from == _to) ? 1f : 0f;
    }

    void Update()
    {
        if (InMoving)
        {
            _done = Mathf.Min(1f, _done + Time.deltaTime * Speed);
            transform.position = Vector3.Lerp(_from, _to, _done);
        }
    }
}
