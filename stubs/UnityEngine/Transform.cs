// Stand-in for Unity's Transform and RectTransform: a parent chain of local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform m_Parent;
    internal List<Transform> m_Children = new List<Transform>();
    internal Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
    internal Quaternion m_LocalRotation = Quaternion.identity;

    internal Transform() { }

    public Transform parent { get => m_Parent; set => SetParent(value); }
    public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
    public int childCount => m_Children.Count;
    public Transform GetChild(int index) => m_Children[index];
    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

    /// <summary>
    /// Only direct children with exactly this name are searched, whereas Unity's Find also takes a
    /// path such as a/b through descendants.
    /// </summary>
    public Transform Find(string n) => m_Children.Find(c => c.name == n);

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == m_Parent) return;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        bool before = gameObject.activeInHierarchy;
        m_Parent?.m_Children.Remove(this);
        m_Parent = p;
        p?.m_Children.Add(this);
        if (worldPositionStays)
        {
            position = pos; rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        if (before != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !before);
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public Vector3 position
    {
        get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
        set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
        set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }
    public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

    public Vector3 TransformPoint(Vector3 p)
    {
        p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
        return m_Parent == null ? p : m_Parent.TransformPoint(p);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
        return Unscale(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition));
    }
    public Vector3 TransformVector(Vector3 v)
    {
        v = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
        return m_Parent == null ? v : m_Parent.TransformVector(v);
    }
    Vector3 Unscale(Vector3 v) => new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    internal static RectTransform ToRect(GameObject g)
    {
        var o = g.m_Transform;
        var r = new RectTransform { m_Parent = o.m_Parent, m_Children = o.m_Children, m_LocalPosition = o.m_LocalPosition, m_LocalRotation = o.m_LocalRotation, m_LocalScale = o.m_LocalScale };
        foreach (var c in r.m_Children) c.m_Parent = r;
        if (o.m_Parent != null) o.m_Parent.m_Children[o.m_Parent.m_Children.IndexOf(o)] = r;
        g.m_Components.Remove(o);
        o.m_Destroyed = true;
        g.Attach(r);
        return r;
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);
    /// <summary>
    /// Anchored positions here are just localPosition, and rect takes its size from sizeDelta
    /// alone, with anchors ignored; in Unity both depend on anchorMin and anchorMax.
    /// </summary>
    public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
}
