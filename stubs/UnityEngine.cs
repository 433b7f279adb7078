// Stand-in for the Unity engine, which can't run here: plain objects, components and a child
// hierarchy, messages run the way the engine runs them, and an asset bundle read from the
// placeholder that lists the paths it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        // Runs the object's message method (Awake, Start) if its class declares one, as the engine does.
        internal void SendMessage(string message) => GetType()
            .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.SendMessage("Awake");
            component.SendMessage("Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // The stand-in has no inactive objects, so includeInactive changes nothing: the object's own
        // components come first, then its children's, depth first, in the order they were added.
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren().OfType<T>().ToArray();

        private IEnumerable<Component> ComponentsInChildren() =>
            components.Concat(transform.children.SelectMany(child => child.gameObject.ComponentsInChildren()));
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            instance.SendMessage("Awake");
            return instance;
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
            {
                shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class AssetBundle : Object
    {
        private readonly HashSet<string> paths = new HashSet<string>();
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // The placeholder bundle is a text file with the path of each asset it holds, one a line.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    bundle.paths.Add(line);
                }
            }
            return bundle;
        }

        // Null for a path that the bundle doesn't hold; the same object every time for one that it does.
        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!paths.Contains(name))
            {
                return null;
            }
            if (!loaded.TryGetValue(name, out var asset))
            {
                loaded[name] = asset = new T { name = Path.GetFileNameWithoutExtension(name.Replace('\\', '/')) };
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
