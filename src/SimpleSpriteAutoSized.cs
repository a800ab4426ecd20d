/*
 * Holds a sprite's width and height as plain fields, with no behaviour.
 */
using UnityEngine;

public class SimpleSpriteAutoSized : MonoBehaviour
{
    public float width;
    public float height;
}
