// Stand-in for the Unity engine's renderer, camera, sound source and assets (Material, Shader, Texture2D).
// Textures are blank: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material material;
    }

    // Orthographic only: orthographicSize is half the view's height in world units.
    public class Camera : Component
    {
        public float orthographicSize = 5f;

        public int pixelWidth { get { return Screen.width; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            return transform.position + new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
        }
    }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
        public void Stop()
        {
            isPlaying = false;
        }
    }

    // Every shader here has a main texture.
    public class Material : Object
    {
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Shader shader;
        public Texture2D mainTexture;

        public bool HasProperty(string propertyName)
        {
            return propertyName == "_MainTex" || _floats.ContainsKey(propertyName);
        }
        public void SetFloat(string propertyName, float value)
        {
            _floats[propertyName] = value;
        }
        public float GetFloat(string propertyName)
        {
            _floats.TryGetValue(propertyName, out float value);
            return value;
        }
    }

    public class Shader : Object
    {
    }

    public class Texture2D : Object
    {
    }
}
