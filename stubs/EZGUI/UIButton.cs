// Stand-in for EZ GUI's UIButton control: a coloured button whose input reaches the delegate set on it.
using UnityEngine;

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public class UIButton : MonoBehaviour
{
    EZInputDelegate _inputDelegate;
    public Color Color;

    public void SetInputDelegate(EZInputDelegate del)
    {
        _inputDelegate = del;
    }

    // The input that the host gives the button.
    public void OnInput(POINTER_INFO ptr)
    {
        if (_inputDelegate != null)
            _inputDelegate(ref ptr);
    }
}
