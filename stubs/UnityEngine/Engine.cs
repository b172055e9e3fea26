// A stand-in for the Unity engine; Engine holds the host's side: scenes, prefabs and frames.
using System.Collections;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
    public static readonly Dictionary<string, Action> Scenes = new();
    public static readonly Dictionary<string, Func<GameObject>> Prefabs = new();
    internal static readonly List<GameObject> Objects = new();
    internal static int s_Frame;
    private static readonly List<(int Phase, int Due, Action Run)> s_Timers = new();
    private static HashSet<(Collider, Collider)> s_Touching = new();

    public static void Reset()
    {
        Objects.Clear();
        s_Timers.Clear();
        s_Touching.Clear();
        Input.Held.Clear();
        Input.Axes.Clear();
        Input.NextFrame();
        SceneManager.sceneLoaded = null;
        s_Frame = 0;
    }

    public static void Run(float seconds)
    {
        for (int i = (int)MathF.Round(seconds / Time.deltaTime); i > 0; i--)
        {
            Frame();
        }
    }

    public static void Frame()
    {
        s_Frame++;
        Input.NextFrame();
        Send(Live<MonoBehaviour>().Where(b => b.m_Started), "FixedUpdate");
        Step();
        foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.m_Started))
        {
            behaviour.m_Started = true;
            Send(new[] { behaviour }, "Start");
        }
        Send(Live<MonoBehaviour>().Where(b => b.m_Started), "Update");
        Live<Animator>().ForEach(a => a.Enter());
        for (int phase = 0; phase < 3; phase++)
        {
            foreach (var timer in s_Timers.Where(t => t.Phase == phase && t.Due <= s_Frame).ToList())
            {
                s_Timers.Remove(timer);
                timer.Run();
            }
        }
    }

    // Phases in a frame: 0 coroutines (a frame at least), 1 Invoke calls, 2 destroys.
    internal static void After(float seconds, int phase, Action run)
    {
        s_Timers.Add((phase, s_Frame + Math.Max(phase == 0 ? 1 : 0, (int)MathF.Round(seconds / Time.deltaTime)), run));
    }

    internal static List<T> Live<T>()
    {
        return Objects.Where(o => o.Active).SelectMany(o => o.m_Components.OfType<T>()).Where(c => !(c is Behaviour b) || b.enabled).ToList();
    }

    internal static void Send(IEnumerable<Component> components, string message, params object[] args)
    {
        foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
        {
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
        }
    }

    internal static GameObject Of(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

    /// <summary>
    /// Sends Awake and OnEnable to every component, even on inactive objects or disabled
    /// behaviours, which Unity skips.
    /// </summary>
    internal static void Wake(IEnumerable<GameObject> objects)
    {
        foreach (Component component in objects.SelectMany(o => o.m_Components).ToList())
        {
            Send(new[] { component }, "Awake");
            Send(new[] { component }, "OnEnable");
        }
    }

    internal static void Remove(GameObject gameObject)
    {
        foreach (GameObject removed in gameObject.transform.Tree().Select(t => t.gameObject).Where(Objects.Remove))
        {
            // Sends OnDisable but never OnDestroy, which Unity also calls.
            Send(removed.m_Components, "OnDisable");
        }
    }

    internal static GameObject Copy(GameObject original)
    {
        Dictionary<object, object> map = new();
        GameObject copy = Clone(original, null, map);
        foreach (var pair in map.Where(p => p.Key is Component))
        {
            foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                {
                    object value = field.GetValue(pair.Key);
                    // References outside the cloned tree, arrays and lists included, are shared
                    // with the original, while Unity gives the copy its own serialized arrays and
                    // lists.
                    field.SetValue(pair.Value, value != null && map.TryGetValue(value, out object mapped) ? mapped : value);
                }
            }
        }
        Wake(map.Values.OfType<GameObject>());
        return copy;
    }

    private static GameObject Clone(GameObject original, Transform parent, Dictionary<object, object> map)
    {
        // The copy starts active even when the original is not, unlike Unity.
        var copy = new GameObject(original.name) { tag = original.tag };
        copy.transform.SetParent(parent);
        map[original] = copy;
        foreach (Component component in original.m_Components)
        {
            map[component] = component is Transform ? copy.transform : copy.Add((Component)Activator.CreateInstance(component.GetType()));
        }
        foreach (Transform child in original.transform.m_Children)
        {
            Clone(child.gameObject, copy.transform, map);
        }
        return copy;
    }

    /// <summary>
    /// Moves bodies by velocity only: no gravity, drag or separation on contact, unlike Unity
    /// physics.
    /// </summary>
    private static void Step()
    {
        foreach (Rigidbody body in Live<Rigidbody>().Where(b => !b.isKinematic))
        {
            body.transform.position += body.velocity * Time.fixedDeltaTime;
        }
        List<SphereCollider> colliders = Live<SphereCollider>().Where(c => c.GetComponent<Rigidbody>()?.detectCollisions != false).ToList();
        HashSet<(Collider, Collider)> touching = new();
        foreach (SphereCollider a in colliders)
        {
            foreach (SphereCollider b in colliders.Skip(colliders.IndexOf(a) + 1))
            {
                bool moving = a.GetComponent<Rigidbody>()?.isKinematic == false || b.GetComponent<Rigidbody>()?.isKinematic == false;
                if (moving && (a.transform.position - b.transform.position).magnitude < a.radius + b.radius && touching.Add((a, b)) && !s_Touching.Contains((a, b)))
                {
                    Hit(a, b);
                    Hit(b, a);
                }
            }
        }
        s_Touching = touching;
    }

    private static void Hit(Collider self, Collider other)
    {
        var contact = new ContactPoint { normal = (self.transform.position - other.transform.position).normalized };
        Send(self.gameObject.m_Components, "OnCollisionEnter", new Collision { collider = other, transform = other.transform, contacts = new[] { contact } });
    }
}

public class Object
{
    public virtual string name { get; set; }

    /// <summary>
    /// Only GameObjects clone; a component throws InvalidCastException, where Unity clones its
    /// GameObject.
    /// </summary>
    public static Object Instantiate(Object original) => Engine.Copy((GameObject)original);

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = (GameObject)Instantiate(original);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }

    public static void Destroy(Object obj, float t = 0f) => Engine.After(t, 2, () => Engine.Remove(Engine.Of(obj)));

    public static void DontDestroyOnLoad(Object target) => Engine.Of(target).m_Kept = true;
}

public class GameObject : Object
{
    internal readonly List<Component> m_Components = new();
    internal bool m_Kept;
    public readonly Transform transform;
    public string tag = "Untagged";

    public GameObject(string name)
    {
        this.name = name;
        transform = Add(new Transform());
        Engine.Objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;
    internal bool Active => activeSelf && (transform.parent == null || transform.parent.gameObject.Active);

    /// <summary>
    /// Sends no OnEnable or OnDisable, nor does changing enabled; Unity sends both.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component, new() => Add(new T());
    public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

    internal T Add<T>(T component) where T : Component
    {
        component.gameObject = this;
        m_Components.Add(component);
        return component;
    }

    /// <summary>
    /// Matches whole names only; Unity also accepts slash-separated paths.
    /// </summary>
    public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.Active && o.name == name);
    public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Objects.Where(o => o.Active && o.tag == tag).ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public bool CompareTag(string tag) => gameObject.tag == tag;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    /// <summary>
    /// Includes inactive descendants, which Unity leaves out unless includeInactive is true.
    /// </summary>
    public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.m_Components.OfType<T>()).ToArray();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_Started;

    public void Invoke(string methodName, float time) => Engine.After(time, 1, () => Engine.Send(new[] { this }, methodName));

    /// <summary>
    /// Keeps running after its object is destroyed or deactivated, whereas Unity stops such
    /// coroutines.
    /// </summary>
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            Engine.After(routine.Current is WaitForSeconds wait ? wait.m_Seconds : 0f, 0, () => StartCoroutine(routine));
        }
    }
}

public class WaitForSeconds
{
    internal readonly float m_Seconds;

    public WaitForSeconds(float seconds) => m_Seconds = seconds;
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

public class Transform : Component
{
    internal readonly List<Transform> m_Children = new();
    [SerializeField]
    private Vector3 m_Position;
    public Vector3 eulerAngles;

    public Transform parent { get; private set; }
    public Transform root => parent == null ? this : parent.root;

    public Vector3 position
    {
        get => m_Position;
        set
        {
            m_Children.ForEach(c => c.position += value - m_Position);
            m_Position = value;
        }
    }

    public Quaternion rotation
    {
        get => new Quaternion { eulerAngles = eulerAngles };
        set => eulerAngles = value.eulerAngles;
    }

    public Vector3 forward => new Vector3(Sin(eulerAngles.y) * Cos(eulerAngles.x), -Sin(eulerAngles.x), Cos(eulerAngles.y) * Cos(eulerAngles.x));
    public Vector3 right => new Vector3(Cos(eulerAngles.y), 0f, -Sin(eulerAngles.y));

    public void SetParent(Transform parent)
    {
        this.parent?.m_Children.Remove(this);
        this.parent = parent;
        parent?.m_Children.Add(this);
    }

    public Transform Find(string name) => m_Children.FirstOrDefault(c => c.name == name);

    internal IEnumerable<Transform> Tree() => m_Children.ToList().SelectMany(c => c.Tree()).Prepend(this);

    private static float Sin(float degrees) => MathF.Sin(degrees * MathF.PI / 180f);
    private static float Cos(float degrees) => MathF.Cos(degrees * MathF.PI / 180f);
}

public static class Time
{
    /// <summary>
    /// Both fixed at 0.02 s, so each frame is one fixed step; Unity's deltaTime varies.
    /// </summary>
    public static float deltaTime => 0.02f;
    public static float fixedDeltaTime => 0.02f;
}

public static class Input
{
    public static readonly HashSet<KeyCode> Held = new();
    public static readonly Dictionary<string, float> Axes = new();
    private static HashSet<KeyCode> s_Last = new();
    private static HashSet<KeyCode> s_Down = new();

    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
    /// <summary>
    /// An unknown axis gives 0 here; Unity throws an ArgumentException.
    /// </summary>
    public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);

    internal static void NextFrame()
    {
        s_Down = Held.Except(s_Last).ToHashSet();
        s_Last = Held.ToHashSet();
    }
}

public static class Resources
{
    // The prefab stays out of the scene: not found, updated or woken.
    public static Object Load(string path)
    {
        int count = Engine.Objects.Count;
        // An unknown path throws here; Unity's Resources.Load returns null.
        GameObject prefab = Engine.Prefabs[path]();
        Engine.Objects.RemoveRange(count, Engine.Objects.Count - count);
        return prefab;
    }
}
