// Stand-in for EZ GUI's SpriteText control: a text with a colour, shown or hidden.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public string Text = string.Empty;
    public Color Color = new Color(1, 1, 1, 1);

    public bool Hidden { get; private set; }

    public void Hide(bool hide)
    {
        Hidden = hide;
    }
}
