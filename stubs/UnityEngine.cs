// Plain stand-in for the Unity engine, which no package registry here serves. It holds only the
// members that the plug-in, the example and the tests call, behaving as the engine does for them;
// nothing is rendered. AssetBundle reads the blank placeholder bundle described on that class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        private bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.destroyed;
        }

        public static void Destroy(Object target)
        {
            if (!ReferenceEquals(target, null))
            {
                target.destroyed = true;
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        // Lookups by type also find interfaces, as the engine's do.
        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            // Every object here is active, so the new component wakes at once, as in the engine.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        // The object itself comes first, then its children in hierarchy order.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, List<T> found)
        {
            found.AddRange(node.gameObject.components.OfType<T>());
            foreach (Transform child in node.children)
            {
                Collect(child, found);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform node = transform; node != null; node = node.parent)
            {
                T found = node.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
    }

    public class Collider : Component
    {
    }

    public class Renderer : Component
    {
        private bool instanced;

        public Material[] sharedMaterials { get; set; } = new Material[0];

        // The first read gives this renderer its own copies, so the shared materials keep their look.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterials = sharedMaterials.Select(shared => shared == null ? null : new Material(shared)).ToArray();
                    instanced = true;
                }

                return sharedMaterials;
            }
        }
    }

    public class Material : Object
    {
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source) : this(source.name + " (Instance)")
        {
            keywords.UnionWith(source.keywords);
            foreach (KeyValuePair<string, Color> color in source.colors)
            {
                colors[color.Key] = color.Value;
            }
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }

        public void SetColor(string property, Color color)
        {
            colors[property] = color;
        }

        public Color GetColor(string property)
        {
            Color color;
            return colors.TryGetValue(property, out color) ? color : default(Color);
        }
    }

    public class Sprite : Object
    {
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color black => new Color(0f, 0f, 0f);

        public static Color operator *(Color color, float factor)
        {
            return new Color(color.r * factor, color.g * factor, color.b * factor) { a = color.a * factor };
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    // Reads the blank placeholder that stands in for a real bundle, whose art can't be had. It is
    // text: the first line is the signature below, lines starting with '#' are comments, and every
    // other line is one game object, by its path from the prefab's root, followed by its
    // components, each after a '|': "Renderer <material names>", "Collider" or "Light". Materials
    // of one name are one asset, shared by every renderer that names it.
    public class AssetBundle : Object
    {
        private const string Signature = "PlaceholderAssetBundle";

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Material> materialAssets = new Dictionary<string, Material>();

        // Bytes that are not a placeholder bundle give null, as the engine gives for bytes it can't read.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] lines = Encoding.UTF8.GetString(binary ?? new byte[0]).Split('\n');
            if (lines[0].Trim() != Signature)
            {
                return null;
            }

            AssetBundle bundle = new AssetBundle();
            foreach (string line in lines.Skip(1).Select(text => text.Trim()).Where(text => text.Length > 0 && !text.StartsWith("#")))
            {
                string[] parts = line.Split('|');
                GameObject target = bundle.FindOrCreate(parts[0].Trim());
                foreach (string part in parts.Skip(1))
                {
                    string[] words = part.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (words.FirstOrDefault())
                    {
                        case "Renderer":
                            target.AddComponent<Renderer>().sharedMaterials = words.Skip(1).Select(bundle.MaterialAsset).ToArray();
                            break;
                        case "Collider":
                            target.AddComponent<Collider>();
                            break;
                        case "Light":
                            target.AddComponent<Light>();
                            break;
                        default:
                            return null;
                    }
                }
            }

            return bundle;
        }

        // Assets are loaded once, so every load of a name gives the same object.
        public T LoadAsset<T>(string name) where T : Object
        {
            GameObject prefab;
            return prefabs.TryGetValue(name, out prefab) ? prefab as T : null;
        }

        private Material MaterialAsset(string materialName)
        {
            Material material;
            if (!materialAssets.TryGetValue(materialName, out material))
            {
                material = materialAssets[materialName] = new Material(materialName);
            }

            return material;
        }

        private GameObject FindOrCreate(string path)
        {
            Transform node = null;
            foreach (string objectName in path.Split('/'))
            {
                GameObject root;
                Transform next = node == null
                    ? (prefabs.TryGetValue(objectName, out root) ? root.transform : null)
                    : node.children.FirstOrDefault(child => child.name == objectName);
                if (next == null)
                {
                    next = new GameObject(objectName).transform;
                    if (node == null)
                    {
                        prefabs[objectName] = next.gameObject;
                    }

                    next.parent = node;
                }

                node = next;
            }

            return node.gameObject;
        }
    }
}
