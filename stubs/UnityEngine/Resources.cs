// Stand-in for the Unity engine's Resources: Load reads a prefab from Assets/Resources in Unity's text
// (YAML) form, and Instantiate builds its objects; each script is found by the guid of its .cs.meta file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        // Only prefabs are loaded; null when there is none at that path.
        public static Object Load(string path)
        {
            // Only the folder Assets/Resources is searched, whereas Unity loads from every folder
            // named Resources under Assets.
            string file = Path.Combine(Application.dataPath, "Resources", path + ".prefab");
            return File.Exists(file) ? new GameObject(Path.GetFileName(path)) { _prefab = File.ReadAllLines(file) } : null;
        }
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload != null)
                assetToUnload.Forget();
        }
    }

    // Reads the prefab's documents in their order, each one after those it refers to; the first GameObject is the root.
    // A document is "--- !u!<class> &<id>", its type's name, then "key: value" lines.
    internal static class Prefab
    {
        static Dictionary<string, string> _scripts;

        internal static GameObject Build(string[] lines)
        {
            var docs = new List<(string id, string type, Dictionary<string, string> fields)>();
            string key = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                string item = line.TrimStart('-', ' ');
                int colon = item.IndexOf(':');
                if (line.StartsWith("--- "))
                    docs.Add((line.Substring(line.IndexOf('&') + 1), lines[++i].Trim().TrimEnd(':'), new Dictionary<string, string>()));
                else if (docs.Count > 0 && item.StartsWith("{"))
                    docs[^1].fields[key] = item;
                else if (docs.Count > 0 && colon >= 0)
                {
                    key = item.Substring(0, colon);
                    docs[^1].fields[key] = item.Substring(colon + 1).Trim();
                }
            }

            var objects = new Dictionary<string, Object>();
            var built = new List<Component>();
            foreach (var (id, type, fields) in docs)
            {
                GameObject go = fields.ContainsKey("m_GameObject") ? (GameObject)Ref(objects, fields["m_GameObject"]) : null;
                Object obj;
                switch (type)
                {
                    case "GameObject":
                        obj = new GameObject(null);
                        break;
                    case "Texture2D":
                        obj = new Texture2D();
                        break;
                    case "Material":
                        obj = new Material { mainTexture = (Texture2D)Ref(objects, fields["m_Texture"]) };
                        break;
                    case "Transform":
                        obj = go.transform;
                        go.transform.parent = (Transform)Ref(objects, fields["m_Father"]);
                        Dictionary<string, string> p = Flow(fields["m_LocalPosition"]);
                        go.transform.localPosition = new Vector3(Number(p["x"]), Number(p["y"]), Number(p["z"]));
                        break;
                    case "MeshRenderer":
                        obj = go.AddComponent(typeof(Renderer), false);
                        ((Renderer)obj).material = (Material)Ref(objects, fields["m_Materials"]);
                        break;
                    default:
                        Type script = Script(Flow(fields["m_Script"])["guid"]);
                        obj = go.AddComponent(script, false);
                        foreach (var field in fields.Where(f => !f.Key.StartsWith("m_")))
                        {
                            // GetField without binding flags finds public fields only, so unlike
                            // Unity's deserializer, which also fills private fields marked
                            // SerializeField, a value for a private field fails here.
                            FieldInfo info = script.GetField(field.Key);
                            info.SetValue(obj, Convert.ChangeType(field.Value, info.FieldType, CultureInfo.InvariantCulture));
                        }
                        built.Add((Component)obj);
                        break;
                }
                if (fields.ContainsKey("m_Name"))
                    obj.name = fields["m_Name"];
                objects[id] = obj;
            }
            foreach (Component c in built)
                c.Call("Awake");
            return (GameObject)objects[docs.First(d => d.type == "GameObject").id];
        }

        static Dictionary<string, string> Flow(string value)
        {
            return value.Trim('{', '}').Split(',').Select(pair => pair.Split(':')).ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
        }
        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
        static Object Ref(Dictionary<string, Object> objects, string value)
        {
            return objects.GetValueOrDefault(Flow(value)["fileID"]);
        }
        static Type Script(string guid)
        {
            if (_scripts == null)
            {
                _scripts = new Dictionary<string, string>();
                foreach (string meta in Directory.EnumerateFiles(Path.GetDirectoryName(Application.dataPath), "*.cs.meta", SearchOption.AllDirectories))
                    _scripts[File.ReadLines(meta).First(l => l.StartsWith("guid:")).Substring(5).Trim()] = Path.GetFileName(meta).Replace(".cs.meta", "");
            }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(_scripts[guid])).First(t => t != null);
        }
    }
}
