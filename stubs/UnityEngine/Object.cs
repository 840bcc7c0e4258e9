// Stand-in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and scripting attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    string m_Name = "";
    internal bool m_Destroyed;
    public virtual string name { get => m_Name; set => m_Name = value; }

    static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name + " (" + GetType().FullName + ")";
    internal object Copy() => MemberwiseClone();

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static Object Instantiate(Object original)
    {
        if (original is GameObject g) return Cloner.Clone(g, null);
        if (original is Component c) return Cloner.Clone(c.gameObject, c);
        // Objects other than GameObjects and components are copied with MemberwiseClone, so
        // arrays, lists and other reference fields stay shared with the original, whereas Unity's
        // Instantiate copies serialized fields into the new object.
        var copy = (Object)original.Copy();
        copy.m_Destroyed = false;
        copy.name = original.name + "(Clone)";
        return copy;
    }
    public static void Destroy(Object obj) { if (!Dead(obj)) Engine.MarkDestroy(obj); }
    public static void DontDestroyOnLoad(Object obj)
    {
        var g = obj as GameObject ?? (obj as Component)?.gameObject;
        if (g != null) g.transform.root.gameObject.m_Keep = true;
    }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var r = new List<T>();
        foreach (var c in Engine.s_Components)
            if (c is T t && !c.m_Destroyed && !c.m_GameObject.m_Asset && c.m_GameObject.activeInHierarchy) r.Add(t);
        return r.ToArray();
    }
}

public sealed class GameObject : Object
{
    internal List<Component> m_Components = new List<Component>();
    internal Transform m_Transform;
    internal bool m_Active = true, m_Asset, m_Keep, m_Dying;

    internal GameObject(bool bare) => Engine.s_Objects.Add(this);
    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components) : this(true)
    {
        this.name = name;
        Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
        foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform => m_Transform;
    public GameObject gameObject => this;
    public bool activeSelf => m_Active;
    public bool activeInHierarchy
    {
        get { for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_Active) return false; return true; }
    }

    public void SetActive(bool value)
    {
        if (m_Active == value) return;
        bool before = activeInHierarchy;
        m_Active = value;
        if (before != activeInHierarchy) Engine.ActiveChanged(this, !before);
    }

    internal void Attach(Component c)
    {
        c.m_GameObject = this;
        if (c is Transform t) { m_Transform = t; m_Components.Insert(0, t); } else m_Components.Add(c);
        Engine.s_Components.Add(c);
        if (c is MonoBehaviour mb) { Engine.s_Behaviours.Add(mb); if (Engine.s_Defer) Engine.s_Deferred.Add(mb); }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) return Transform.ToRect(this);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (c is MonoBehaviour mb && !Engine.s_Defer && !m_Asset && activeInHierarchy) Engine.Wake(mb);
        return c;
    }

    public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t) return t; return default(T); }
    public T[] GetComponents<T>() { var r = new List<T>(); Collect(r, true, false); return r.ToArray(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default(T); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var r = new List<T>(); Collect(r, includeInactive, true); return r.ToArray(); }
    void Collect<T>(List<T> r, bool all, bool deep)
    {
        if (!all && !activeInHierarchy) return;
        foreach (var c in m_Components) if (c is T t) r.Add(t);
        if (deep) foreach (var ch in m_Transform.m_Children) ch.m_GameObject.Collect(r, all, true);
    }

    public static GameObject Find(string name) => Engine.s_Objects.Find(g => !g.m_Destroyed && !g.m_Asset && g.name == name && g.activeInHierarchy);

    public void SendMessage(string methodName, object value = null)
    {
        bool any = false;
        foreach (var c in m_Components.ToArray()) any |= c is MonoBehaviour mb && Engine.CallByName(mb, methodName, value);
        if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
}

public class Component : Object
{
    internal GameObject m_GameObject;
    internal bool m_Dying;
    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject.m_Transform;
    public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName, object value = null) => m_GameObject.SendMessage(methodName, value);
    protected internal virtual void OnCloned() { }
}

public class Behaviour : Component
{
    internal bool m_Enabled = true;
    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (this is MonoBehaviour mb && mb.m_Awake && !m_Destroyed && !Engine.s_Defer && gameObject.activeInHierarchy)
                if (value) Engine.Wake(mb); else Engine.Sleep(mb);
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool m_Awake, m_OnEnabled, m_Started;
    public void Invoke(string methodName, float time) => Engine.s_Invokes.Add(new Engine.Inv { b = this, name = methodName, due = Engine.s_Time + time });
    public void CancelInvoke(string methodName = null) => Engine.s_Invokes.RemoveAll(i => i.b == (object)this && (methodName == null || i.name == methodName));
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCo(this, routine);
    public void StopAllCoroutines() => Engine.StopCos(this);
}

public class ScriptableObject : Object
{
    /// <summary>
    /// The instance is made with Activator alone, so Awake and OnEnable do not run, unlike Unity's
    /// CreateInstance.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public sealed class SerializeField : Attribute { }
public sealed class HideInInspector : Attribute { }
/// <summary>
/// Min and max are discarded here, while Unity's RangeAttribute keeps them in its min and max
/// fields.
/// </summary>
public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
public class UnityException : Exception { public UnityException(string message) : base(message) { } }

static class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

    // Copies the hierarchy, then points references into it at the copies, as Unity does.
    public static Object Clone(GameObject src, Component want)
    {
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var copies = new List<Component>();
        var root = Copy(src, null, map, copies);
        root.name = src.name + "(Clone)";
        root.m_Transform.m_LocalPosition = src.m_Transform.position;
        root.m_Transform.m_LocalRotation = src.m_Transform.rotation;
        foreach (var c in copies) Remap(c, map);
        foreach (var c in copies) c.OnCloned();
        if (!Engine.s_Defer)
            foreach (var c in copies)
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Engine.Wake(mb);
        return want == null ? root : (Object)map[want];
    }

    static GameObject Copy(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> copies)
    {
        var g = new GameObject(true) { name = src.name, m_Active = src.m_Active };
        map[src] = g;
        foreach (var c in src.m_Components)
        {
            // Every field, serialized or not, keeps the source's value, and instances of plain
            // classes stay shared; Unity's Instantiate copies only serialized fields and gives
            // serializable class fields their own copies.
            var k = (Component)c.Copy();
            k.m_Destroyed = k.m_Dying = false;
            if (k is MonoBehaviour mb) mb.m_Awake = mb.m_OnEnabled = mb.m_Started = false;
            if (k is Transform t) { t.m_Parent = parent; t.m_Children = new List<Transform>(); parent?.m_Children.Add(t); }
            map[c] = k;
            g.Attach(k);
            copies.Add(k);
        }
        foreach (var ch in src.m_Transform.m_Children) Copy(ch.m_GameObject, g.m_Transform, map, copies);
        return g;
    }

    static FieldInfo[] Fields(Type type)
    {
        if (s_Fields.TryGetValue(type, out var f)) return f;
        var l = new List<FieldInfo>();
        for (var t = type; !typeof(Transform).IsAssignableFrom(t) && t != typeof(Component); t = t.BaseType)
            foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ft = fi.FieldType;
                if (typeof(Object).IsAssignableFrom(ft) || ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) l.Add(fi);
            }
        return s_Fields[type] = l.ToArray();
    }

    static object Map(object v, Dictionary<object, object> map) => v != null && map.TryGetValue(v, out var n) ? n : v;

    // Arrays and lists get their own copies, with their elements remapped.
    static void Remap(Component c, Dictionary<object, object> map)
    {
        foreach (var fi in Fields(c.GetType()))
        {
            var v = fi.GetValue(c);
            if (v is IList l && !(v is Array))
                v = Activator.CreateInstance(v.GetType(), v);
            else if (v is Array a)
                v = a.Clone();
            if (v is IList nl)
            {
                if (!(nl.GetType().GetElementType() ?? nl.GetType().GetGenericArguments()[0]).IsValueType)
                    for (int i = 0; i < nl.Count; i++) nl[i] = Map(nl[i], map);
            }
            else v = Map(v, map);
            fi.SetValue(c, v);
        }
    }
}
