// Stand-in for UnityEngine objects: GameObjects with components and transforms, MonoBehaviour lifecycle and coroutines, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; } = "";
    internal bool destroyed;
    internal Object ShallowCopy() => (Object)MemberwiseClone();

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => other is Object o && this == o;
    public override int GetHashCode() => base.GetHashCode();

    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        T clone = Copy(original);
        Transform transform = clone is GameObject g ? g.transform : (clone as Component).transform;
        transform.SetParent(parent);
        GameObjects.Activate(transform.gameObject);
        return clone;
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        T clone = Copy(original);
        Transform transform = clone is GameObject g ? g.transform : (clone as Component).transform;
        transform.position = position;
        transform.eulerAngles = rotation.eulerAngles;
        GameObjects.Activate(transform.gameObject);
        return clone;
    }

    /// <summary>Clones the GameObject (or the one holding the component) with its children and components;
    /// references inside the clone are pointed at the clone's own objects.</summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        T clone = Copy(original);
        GameObjects.Activate(clone is GameObject g ? g : (clone as Component).gameObject);
        return clone;
    }

    private static T Copy<T>(T original) where T : Object
    {
        GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        GameObject copy = GameObjects.Clone(source, map);
        foreach (Component component in map.Values.OfType<Component>().ToList())
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        field.SetValue(component, mapped);
        return (T)map[original];
    }

    public static void Destroy(Object obj)
    {
        // Destruction happens at once here, whereas Unity defers it until after the current update
        // loop.
        if (obj is GameObject g) GameObjects.Destroy(g);
        else if (obj is Component c) GameObjects.DestroyComponent(c);
    }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject g = target as GameObject ?? (target as Component)?.gameObject;
        g.keepOnLoad = true;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelf_ = true;
    internal bool keepOnLoad;
    internal bool isAsset;
    public Transform transform { get; private set; }

    /// <summary>Passing typeof(RectTransform) gives a RectTransform in place of the Transform.</summary>
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        transform.Attach(this);
        this.components.Add(transform);
        GameObjects.Register(this);
        foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
    }

    public bool activeSelf => activeSelf_;
    public bool activeInHierarchy => activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (activeSelf_ == value) return;
        activeSelf_ = value;
        if (!isAsset && !GameObjects.Loading) Console.WriteLine($"[screen] {(value ? "show" : "hide")} {name}");
        // Neither OnEnable nor OnDisable is ever called in this stub, unlike Unity, which calls
        // them on activation and on the enabled setter.
        if (value) GameObjects.Activate(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.Attach(this);
        components.Add(component);
        if (!GameObjects.Loading && !isAsset) GameObjects.Activate(this);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    internal IEnumerable<Component> Components => components;
}

public class Component : Object
{
    public GameObject gameObject { get; private set; }
    public Transform transform => gameObject.transform;
    internal bool awoken, started;

    internal void Attach(GameObject owner)
    {
        gameObject = owner;
        name = owner.name;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal List<(IEnumerator routine, float resumeAt)> coroutines = new List<(IEnumerator, float)>();

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (Step(routine, out float resumeAt)) coroutines.Add((routine, resumeAt));
        return new Coroutine();
    }

    internal static bool Step(IEnumerator routine, out float resumeAt)
    {
        bool more = routine.MoveNext();
        // Only WaitForSeconds delays a routine. Null, other yield instructions and nested routines
        // all resume at the next coroutine pass, which can fall in the same frame when the routine
        // was started in Start or Update. Unity resumes after null no earlier than the next frame,
        // and it runs a nested routine to its end first.
        resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
        return more;
    }

    internal void RunCoroutines()
    {
        for (int i = 0; i < coroutines.Count; i++)
        {
            var (routine, resumeAt) = coroutines[i];
            if (Time.time < resumeAt) continue;
            if (Step(routine, out float next)) coroutines[i] = (routine, next);
            else coroutines.RemoveAt(i--);
        }
    }
}

public class ScriptableObject : Object
{
    /// <summary>
    /// No Awake or OnEnable runs on the new instance, unlike Unity.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
}

public class Sprite : Object { }

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    public Transform parent { get; private set; }
    /// <summary>
    /// Position and angles are plain stored values here: a child keeps its own and does not move
    /// with its parent, unlike Unity's world-space position.
    /// </summary>
    public Vector3 position { get; set; }
    public Vector3 eulerAngles { get; set; }
    private Vector3 scale = Vector3.one;
    /// <summary>Printed at each quarter it passes, like a text's alpha.</summary>
    public Vector3 localScale
    {
        get => scale;
        set
        {
            if ((int)(value.x * 4) != (int)(scale.x * 4) && !GameObjects.Loading) Console.WriteLine($"[screen] {name} scale {value.x:0.00}");
            scale = value;
        }
    }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public void SetAsLastSibling()
    {
        if (parent == null) return;
        parent.children.Remove(this);
        parent.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }

    private Vector2 anchored;
    public Vector2 anchoredPosition
    {
        get => anchored;
        set
        {
            anchored = value;
            Console.WriteLine($"[screen] {name} at anchor {anchorMin} offset {value}");
        }
    }
}

/// <summary>Prints where and how it plays, at the end of the frame in which Play was called.</summary>
public class ParticleSystem : Component
{
    public bool playOnAwake = true;
    private bool playedThisFrame;

    private void Awake()
    {
        if (playOnAwake) Play();
    }

    public void Play() => playedThisFrame = true;

    private void LateUpdate()
    {
        if (!playedThisFrame) return;
        playedThisFrame = false;
        Console.WriteLine($"[screen] effect {name} plays at {(Vector2)transform.position} turned {transform.eulerAngles.z:0}°");
    }
}

/// <summary>The live GameObjects of the loaded scene and what runs on them.</summary>
internal static class GameObjects
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal static bool Loading;
    internal static List<GameObject> loaded = new List<GameObject>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    internal static void Register(GameObject gameObject)
    {
        if (Assets.Creating) { gameObject.isAsset = true; return; }
        all.Add(gameObject);
        if (Loading) loaded.Add(gameObject);
    }

    internal static void Call(Component component, string method)
    {
        Type type = component.GetType();
        if (!methods.TryGetValue((type, method), out MethodInfo info))
        {
            for (Type t = type; info == null && t != typeof(Component); t = t.BaseType)
                info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            methods[(type, method)] = info;
        }
        info?.Invoke(component, null);
    }

    /// <summary>Awake, once, for each component under this object that is now active in the hierarchy.</summary>
    internal static void Activate(GameObject gameObject)
    {
        if (gameObject.isAsset || gameObject.destroyed || !gameObject.activeInHierarchy) return;
        foreach (Component component in gameObject.components.ToList())
        {
            if (component.awoken || gameObject.destroyed) continue;
            component.awoken = true;
            Call(component, "Awake");
        }
        foreach (Transform child in gameObject.transform.children.ToList()) Activate(child.gameObject);
    }

    internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(source.name, source.transform.GetType()) { activeSelf_ = source.activeSelf_ };
        map[source] = copy;
        map[source.transform] = copy.transform;
        copy.transform.position = source.transform.position;
        copy.transform.eulerAngles = source.transform.eulerAngles;
        copy.transform.localScale = source.transform.localScale;
        foreach (Component component in source.components.Skip(1))
        {
            var clone = (Component)component.ShallowCopy();
            clone.awoken = clone.started = false;
            if (clone is MonoBehaviour behaviour) behaviour.coroutines = new List<(IEnumerator, float)>();
            clone.Attach(copy);
            copy.components.Add(clone);
            map[component] = clone;
        }
        foreach (Transform child in source.transform.children)
            Clone(child.gameObject, map).transform.SetParent(copy.transform);
        return copy;
    }

    internal static void Destroy(GameObject gameObject)
    {
        if (gameObject.destroyed) return;
        foreach (Transform child in gameObject.transform.children.ToList()) Destroy(child.gameObject);
        foreach (Component component in gameObject.components.ToList()) DestroyComponent(component);
        gameObject.destroyed = true;
        gameObject.transform.SetParent(null);
        all.Remove(gameObject);
    }

    internal static void DestroyComponent(Component component)
    {
        if (component.destroyed) return;
        if (component.awoken) Call(component, "OnDestroy");
        component.destroyed = true;
    }

    /// <summary>Start before the first Update, then Update, LateUpdate and coroutines of every active component.</summary>
    internal static void Update()
    {
        var active = all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
        bool Runs(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (c as Behaviour)?.enabled != false;
        foreach (Component component in active.Where(c => !c.started && Runs(c)).ToList())
        {
            component.started = true;
            Call(component, "Start");
        }
        // No FixedUpdate pass runs in this stub, unlike Unity.
        foreach (string method in new[] { "Update", "LateUpdate" })
            foreach (Component component in active)
                if (Runs(component)) Call(component, method);
        // Coroutines pause while their behaviour is disabled or its object is inactive, and they
        // go on once it runs again. Unity keeps them running when only the behaviour is disabled,
        // and it stops them for good when the object is deactivated.
        foreach (MonoBehaviour behaviour in active.OfType<MonoBehaviour>())
            if (Runs(behaviour)) behaviour.RunCoroutines();
    }
}

/// <summary>Stand-in only: objects made inside Assets.Create are prefab assets, outside every scene, never awoken.</summary>
public static class Assets
{
    internal static bool Creating;

    public static GameObject Create(string name, Action<GameObject> build)
    {
        Creating = true;
        try
        {
            var prefab = new GameObject(name);
            build(prefab);
            return prefab;
        }
        finally { Creating = false; }
    }
}
