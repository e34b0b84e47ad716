// Stand-in for the Unity engine (UnityEngine, with its SceneManagement, Tilemaps and UI namespaces): a plain
// replacement, not a rebuild, holding only the members that the scripts, examples/Host and the tests call.
// Its own addition is PlayerLoop, which runs the frames that Unity runs: Awake and OnEnable when a component is
// added, Start the frame after, Update each frame, OnDisable, due Invokes and delayed Destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal virtual bool dead => destroyed;

        // Como en Unity, un objeto destruido es igual a null
        public static bool operator ==(Object a, Object b) => a is null || a.dead ? b is null || b.dead : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity removes a destroyed object at the end of the frame and calls OnDestroy. Here a
        /// GameObject goes at once with only OnDisable, and destroying a component does nothing.
        /// </summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (t > 0)
                PlayerLoop.Later(t, () => Destroy(obj));
            else if (obj is GameObject go && !go.destroyed)
            {
                go.SetActive(false);
                go.destroyed = true;
                PlayerLoop.objects.Remove(go);
            }
        }

        // Copia el objeto con sus componentes y sus campos serializados; lo que apunta al original apunta a la copia
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // Unity also clones children and keeps the original's rotation and active state. Here
            // children are not copied, rotation is ignored and the copy is always active.
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            var own = original.components.Skip(1).ToList();
            var copies = new Dictionary<object, object> { [original] = copy, [original.transform] = copy.transform };
            foreach (var c in own)
                copies[c] = Activator.CreateInstance(c.GetType());
            foreach (var c in own)
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        object value = f.GetValue(c);
                        f.SetValue(copies[c], value != null && copies.TryGetValue(value, out var mapped) ? mapped : value);
                    }
            foreach (var c in own)
                copy.Add((Component)copies[c]);
            return copy;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) =>
            PlayerLoop.objects.Where(go => includeInactive || go.activeSelf).SelectMany(go => go.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool asset;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            PlayerLoop.objects.Add(this);
            transform = (Transform)Add(new Transform());
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (!asset && activeSelf)
            {
                PlayerLoop.Call(component, "Awake");
                PlayerLoop.Call(component, "OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Where(_ => includeInactive || activeSelf)
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            // Unity also calls OnEnable or OnDisable on the components of active children. Here
            // only this object's own components are called.
            activeSelf = value;
            if (!asset)
                foreach (var c in components.ToList())
                    PlayerLoop.Call(c, value ? "OnEnable" : "OnDisable");
        }

        public static GameObject Find(string name) => PlayerLoop.objects.Find(go => go.activeSelf && go.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            PlayerLoop.objects.Where(go => go.activeSelf && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal bool started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name => gameObject.name;
        internal override bool dead => gameObject.dead;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component
    {
        public void Invoke(string methodName, float time) =>
            PlayerLoop.Later(time, () => { if (this != null) PlayerLoop.Call(this, methodName); });
    }

    public class Transform : Component
    {
        /// <summary>
        /// Unity's position is in world space and follows the parent. Here it is a plain field that
        /// setting a parent leaves unchanged.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new(1, 1, 1);
        internal readonly List<Transform> children = new();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class Animator : Component
    {
        readonly Dictionary<string, bool> parameters = new();
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>
        /// Unity resets a trigger once a transition uses it. Here there are no states, so the
        /// parameter stays true until SetBool clears it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.GetValueOrDefault(name);
    }

    public class Collider2D : Component { }

    public static class Physics2D
    {
        /// <summary>
        /// Unity tests each collider's shape, but here an object matches when its position is
        /// within the radius, whatever the collider.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            PlayerLoop.objects.Where(go => go.activeSelf && Vector3.Distance(go.transform.position, point) <= radius)
                .SelectMany(go => go.components.OfType<Collider2D>()).ToArray();
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 left => new(-1, 0);
        public static Vector2 right => new(1, 0);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public void Normalize()
        {
            float magnitude = MathF.Sqrt(x * x + y * y);
            this = magnitude > 1e-5f ? new(x / magnitude, y / magnitude) : zero;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(float d, Vector2 a) => new(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z = 0)
    {
        public static Vector3 zero => new(0, 0, 0);
        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(float d, Vector3 a) => new(a.x * d, a.y * d, a.z * d);
    }

    public record struct Vector3Int(int x, int y, int z);

    public record struct BoundsInt(int x, int y, Vector3Int size);

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    // Un System.Random con semilla: una semilla da siempre el mismo mapa
    public static class Random
    {
        static System.Random random = new();
        /// <summary>
        /// A seed gives a different sequence from Unity's. The float Range never reaches its
        /// maximum, which Unity includes.
        /// </summary>
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static float value => (float)random.NextDouble();
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory only and Save does nothing, unlike Unity, which stores them on
        /// disk.
        /// </summary>
        static readonly Dictionary<string, string> prefs = new();
        public static string GetString(string key, string defaultValue = "") => prefs.GetValueOrDefault(key, defaultValue);
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void Save() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static string dataPath => Environment.CurrentDirectory;
        public static bool isPlaying { get; private set; } = true;
        public static void Quit() => isPlaying = false;
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public class SerializeField : Attribute { }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<(float time, Action run)> pending = new();

        // Un asset, como un prefab: fuera de la escena, no recibe llamadas
        public static GameObject Asset(string name)
        {
            var go = new GameObject(name) { asset = true };
            objects.Remove(go);
            return go;
        }

        public static void RunFrame()
        {
            var components = objects.Where(go => go.activeSelf).SelectMany(go => go.components).ToList();
            foreach (var c in components)
                if (!c.started && c.gameObject.activeSelf)
                {
                    c.started = true;
                    Call(c, "Start");
                }
            foreach (var c in components)
                if (c.started && c.gameObject.activeSelf)
                    Call(c, "Update");
            Time.time += Time.deltaTime;
            var due = pending.FindAll(p => p.time <= Time.time);
            pending.RemoveAll(p => p.time <= Time.time);
            due.ForEach(p => p.run());
        }

        internal static void Later(float delay, Action run) => pending.Add((Time.time + delay, run));

        // Unity llama por su nombre a los métodos privados de los scripts, y registra sus excepciones sin detenerse
        internal static void Call(Component component, string method)
        {
            try
            {
                component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public record struct Scene(string name);

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        // Las escenas no se escriben como archivos: el ejemplo o un test registra lo que crea cada una
        public static readonly Dictionary<string, Action> scenesInBuild = new();
        static Scene activeScene;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => activeScene;

        /// <summary>
        /// Unity completes the load in the next frame and logs an error for an unknown scene. Here
        /// it loads at once, and an unregistered name throws KeyNotFoundException.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in PlayerLoop.objects.ToList())
                Object.Destroy(go);
            activeScene = new Scene(sceneName);
            scenesInBuild[sceneName]();
            sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    // Tiles en blanco: el arte no es parte del proyecto
    public class TileBase : Object { }

    public class TilemapCollider2D : Collider2D { }

    // Celdas de tamaño 1 desde el origen
    public class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new();
        Vector3Int min, max;

        public BoundsInt cellBounds => tiles.Count == 0 ? default : new(min.x, min.y, new(max.x - min.x + 1, max.y - min.y + 1, 1));

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
                return;
            }
            if (tiles.Count == 0)
                min = max = position;
            min = new(Math.Min(min.x, position.x), Math.Min(min.y, position.y), 0);
            max = new(Math.Max(max.x, position.x), Math.Max(max.y, position.y), 0);
            tiles[position] = tile;
        }

        public void ClearAllTiles() => tiles.Clear();
        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);
        public Vector3Int WorldToCell(Vector3 position) => new((int)MathF.Floor(position.x), (int)MathF.Floor(position.y), 0);
        public Vector3 GetCellCenterWorld(Vector3Int position) => new(position.x + 0.5f, position.y + 0.5f, 0);
    }
}

// Solo para que resuelva el using de NetFix: un namespace existe en otro ensamblado si tiene un tipo
namespace UnityEngine.UI
{
    class Button { }
}
