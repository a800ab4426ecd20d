/*
 * Helpers over the scene tree: loading a prefab from Resources and instantiating it, and finding a
 * transform or component by name below a root. FindComponent relies on FindTransform's depth-first
 * search, which returns the first match and never the root itself.
 */
using UnityEngine;

public static class Utils
{
    // "Assets/Resources/X.prefab" is the resource "X"; null when there is none.
    public static GameObject LoadAndInstantiateAssetByPath(string path)
    {
        // "Assets/Resources/UI/Bar.prefab" becomes "UI/Bar": the prefix is removed, and
        // ChangeExtension with null drops the extension.
        Object asset = Resources.Load(System.IO.Path.ChangeExtension(path.Replace("Assets/Resources/", ""), null));
        return asset != null ? (GameObject)Object.Instantiate(asset) : null;
    }

    // Searches every descendant of root, depth first.
    public static Transform FindTransform(Transform root, string name)
    {
        foreach (Transform child in root)
        {
            if (child.name == name)
                return child;
            Transform found = FindTransform(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static T FindComponent<T>(Transform root, string name) where T : Component
    {
        Transform found = FindTransform(root, name);
        return found != null ? found.GetComponent<T>() : null;
    }
}
