// Stand-in for Unity's rendering data (Mesh, renderers, Material, Shader globals, textures, Resources): the data only, no renderer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Mesh : Object
{
    Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
    Vector2[] m_Uv = new Vector2[0];
    List<int[]> m_Sub = new List<int[]> { new int[0] };

    public Bounds bounds { get; set; }
    public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
    public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
    public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
    public int subMeshCount
    {
        get => m_Sub.Count;
        set { while (m_Sub.Count > value) m_Sub.RemoveAt(value); while (m_Sub.Count < value) m_Sub.Add(new int[0]); }
    }
    public int[] triangles { get => m_Sub.SelectMany(t => t).ToArray(); set => m_Sub = new List<int[]> { (int[])value.Clone() }; }
    public void SetTriangles(int[] triangles, int submesh) => m_Sub[submesh] = (int[])triangles.Clone();
    public int[] GetTriangles(int submesh) => (int[])m_Sub[submesh].Clone();

    public void RecalculateBounds() => bounds = BoundsOf(m_Vertices, Vector3.zero);

    internal static Bounds BoundsOf(IList<Vector3> points, Vector3 empty)
    {
        var b = new Bounds(points.Count > 0 ? points[0] : empty, Vector3.zero);
        foreach (var p in points) b.Encapsulate(p);
        return b;
    }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
    /// <summary>
    /// Unlike Unity, where reading mesh makes and returns this filter's own copy of the shared
    /// mesh, this getter returns sharedMesh itself, so edits made through it reach every filter
    /// that shares that mesh.
    /// </summary>
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public class Renderer : Component
{
    Material[] m_Materials = new Material[0];
    List<Material> m_Own = new List<Material>();

    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
    public Material sharedMaterial
    {
        get => m_Materials.Length > 0 ? m_Materials[0] : null;
        set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
    }
    public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
    public Material material { get => m_Materials.Length > 0 ? Own(0) : null; set => sharedMaterial = value; }
    public Material[] materials
    {
        get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return sharedMaterials; }
        set => sharedMaterials = value;
    }

    // Like Unity, the first access through material(s) swaps a shared material for this renderer's own copy.
    Material Own(int i)
    {
        var m = m_Materials[i];
        if (m == null || m_Own.Contains(m)) return m;
        m_Own.Add(m_Materials[i] = new Material(m) { name = m.name + " (Instance)" });
        return m_Materials[i];
    }

    public Bounds bounds => Mesh.BoundsOf(WorldPoints(), transform.position);
    protected virtual IList<Vector3> WorldPoints() => new Vector3[0];
    protected internal override void OnCloned() => m_Own = new List<Material>();
}

public class MeshRenderer : Renderer
{
    protected override IList<Vector3> WorldPoints()
    {
        var f = GetComponent<MeshFilter>();
        if (f == null || f.sharedMesh == null) return new Vector3[0];
        Vector3 c = f.sharedMesh.bounds.center, e = f.sharedMesh.bounds.extents;
        return Enumerable.Range(0, 8).Select(i => transform.TransformPoint(c + new Vector3(
            (i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z))).ToArray();
    }
}

public class LineRenderer : Renderer
{
    Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

    public bool loop { get; set; }
    public bool useWorldSpace { get; set; } = true;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
    public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    public Vector3 GetPosition(int index) => m_Positions[index];
    protected override IList<Vector3> WorldPoints() => useWorldSpace ? m_Positions : m_Positions.Select(p => transform.TransformPoint(p)).ToArray();
}

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = Color.white;
    /// <summary>
    /// Bounds here are a box the size of the transform's local scale, centred on its position, with
    /// the sprite and rotation ignored; Unity sizes a sprite renderer's bounds from its sprite.
    /// </summary>
    protected override IList<Vector3> WorldPoints() => new[] { transform.position - transform.localScale * 0.5f, transform.position + transform.localScale * 0.5f };
}

public class Sprite : Object
{
    public Sprite(string name) { this.name = name; }
}

public class TextMesh : Component
{
    public string text { get; set; } = "";
    public Color color { get; set; } = Color.white;
}

public class Material : Object
{
    Dictionary<string, object> m_Props = new Dictionary<string, object> { { "_Color", Color.white } };

    public Material(string name) { this.name = name; }
    public Material(Material source) { name = source.name; m_Props = new Dictionary<string, object>(source.m_Props); }

    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    T Get<T>(string key) => m_Props.TryGetValue(key, out var v) && v is T t ? t : default(T);
    public void SetColor(string name, Color value) => m_Props[name] = value;
    public Color GetColor(string name) => Get<Color>(name);
    public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST"] = value;
}

public class Shader : Object
{
    static Dictionary<string, float> s_Floats = new Dictionary<string, float>();
    public static void SetGlobalFloat(string name, float value) => s_Floats[name] = value;
    public static float GetGlobalFloat(string name) => s_Floats.GetValueOrDefault(name);
    internal static void ResetGlobals() => s_Floats.Clear();
}

public class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
}

public class RenderTexture : Texture
{
    public int depth { get; set; }
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
}

public class Font : Object { }

public static class Resources
{
    static Dictionary<string, Object> s_Builtin = new Dictionary<string, Object>();

    public static T GetBuiltinResource<T>(string path) where T : Object, new()
    {
        if (!(s_Builtin.GetValueOrDefault(typeof(T).Name + path) is T o) || o == null) s_Builtin[typeof(T).Name + path] = o = new T { name = path };
        return o;
    }
}
