/*
 * Holds the paper as a stack of mesh layers under this object and folds it with the mouse. A drag
 * previews a fold whose crease is the perpendicular bisector of the press point and the cursor,
 * and release commits it if the drag passed MinFold in world units. Each fold builds new layer
 * objects and only hides the old list, which goes on an undo stack.
 */
using System.Collections.Generic;
using UnityEngine;
using EzySlice;

public class Paper : MonoBehaviour
{
    private const float LayerStep = 0.01f;
    private const float MinFold = 0.1f;

    private List<GameObject> m_layers = new List<GameObject>();
    /// <summary>
    /// Same list object as m_layers at press time; each drag preview is rebuilt from it, and
    /// inequality with m_layers means a preview is shown.
    /// </summary>
    private List<GameObject> m_beforePress;
    /// <summary>
    /// Each entry is a whole hidden layer list from before a committed fold.
    /// </summary>
    private readonly Stack<List<GameObject>> m_undo = new Stack<List<GameObject>>();
    private readonly Vector3[] m_triangle = new Vector3[3];
    private Material m_skin;
    private bool m_locked;
    private bool m_pressed;
    private Vector3 m_pressPoint;

    private void Awake()
    {
        // A 3 × 3 square centred on the origin with normals toward -z; its null material makes
        // NewLayer use m_skin.
        var mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-1.5f, -1.5f, 0), new Vector3(-1.5f, 1.5f, 0), new Vector3(1.5f, 1.5f, 0), new Vector3(1.5f, -1.5f, 0) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        var back = new Vector3(0, 0, -1);
        mesh.normals = new[] { back, back, back, back };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        m_layers.Add(NewLayer(mesh, 0, null));
    }

    private GameObject NewLayer(Mesh mesh, float z, Material material)
    {
        var layer = new GameObject("Layer", typeof(MeshFilter), typeof(MeshRenderer));
        layer.transform.SetParent(transform, false);
        layer.transform.localPosition = new Vector3(0, 0, z);
        layer.GetComponent<MeshFilter>().mesh = mesh;
        layer.GetComponent<MeshRenderer>().sharedMaterial = material != null ? material : m_skin;
        return layer;
    }

    private void Update()
    {
        if (GameController.Instance == null || !GameController.Instance.playing || m_locked)
        {
            return;
        }

        Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Putting the point at the paper's depth and zeroing local z keeps press and drag points
        // in the layers' XY plane.
        world.z = transform.position.z;
        Vector3 local = transform.InverseTransformPoint(world);
        local.z = 0;

        if (!m_pressed)
        {
            if (Input.GetMouseButtonDown(0) && IsPointInsidePaper(world))
            {
                m_pressed = true;
                m_pressPoint = local;
                m_beforePress = m_layers;
            }
            return;
        }

        if (Input.GetMouseButton(0))
        {
            ShowFold(m_beforePress, m_pressPoint, local);
            return;
        }

        m_pressed = false;
        // A fold counts only if a preview replaced the list and the world-space drag exceeds
        // MinFold; otherwise folding the pin onto itself destroys the preview.
        if (m_layers != m_beforePress && transform.TransformVector(local - m_pressPoint).magnitude > MinFold)
        {
            m_undo.Push(m_beforePress);
            GameController.Instance.FoldComplete();
        }
        else
        {
            ShowFold(m_beforePress, m_pressPoint, m_pressPoint);
        }
    }

    // Replaces the shown layers by 'from' folded so that pin lands on goal (from itself when they meet).
    private void ShowFold(List<GameObject> from, Vector3 pin, Vector3 goal)
    {
        if (m_layers != from)
        {
            Remove(m_layers);
        }

        bool fold = (goal - pin).magnitude > 0.001f;
        SetActive(from, !fold);
        m_layers = fold ? Fold(from, pin, goal) : from;
    }

    private List<GameObject> Fold(List<GameObject> from, Vector3 pin, Vector3 goal)
    {
        // The crease passes through the midpoint of pin and goal, perpendicular to pin→goal: pin
        // (1.5, 0) and goal (0.5, 0) give middle (1, 0) and normal (-1, 0), so the strip right of
        // x = 1 flips onto x 0.5 to 1.
        Vector3 normal = (goal - pin).normalized;
        Vector3 middle = (goal + pin) * 0.5f;
        float top = 0;
        foreach (var layer in from)
        {
            top = Mathf.Min(top, layer.transform.localPosition.z);
        }

        var stay = new List<GameObject>();
        var flap = new List<GameObject>();
        // Walking from the last entry and inserting stay pieces at the front keeps their order,
        // while flaps come out reversed.
        for (int i = from.Count - 1; i >= 0; i--)
        {
            var source = from[i];
            var pieces = source.SliceInstantiate(transform.TransformPoint(middle), transform.TransformDirection(normal));
            // With no pieces from SliceInstantiate, a copy sharing mesh, depth and material is
            // made, so the source layer is never changed.
            if (pieces == null)
            {
                pieces = new[] { NewLayer(source.GetComponent<MeshFilter>().sharedMesh, source.transform.localPosition.z, source.GetComponent<MeshRenderer>().sharedMaterial) };
            }

            foreach (var piece in pieces)
            {
                piece.name = "Layer";
                var filter = piece.GetComponent<MeshFilter>();
                var vertices = filter.sharedMesh.vertices;
                Vector3 centre = Vector3.zero;
                foreach (var vertex in vertices)
                {
                    centre += vertex / vertices.Length;
                }

                centre.z = 0;
                // The vertex average lies in the piece, so its side of the crease decides whether
                // the piece stays or flips.
                if (Vector3.Dot(centre - middle, normal) >= 0)
                {
                    stay.Insert(0, piece);
                    continue;
                }

                // Flaps go above every layer, each one LayerStep further toward -z than the last.
                filter.mesh = Mirror(filter.sharedMesh, middle, normal);
                piece.transform.localPosition = new Vector3(0, 0, top - LayerStep * (flap.Count + 1));
                flap.Add(piece);
            }
        }

        stay.AddRange(flap);
        return stay;
    }

    /// <summary>
    /// Reflects each vertex across the crease by subtracting twice its in-plane distance along
    /// normal: with middle (1, 0) and normal (-1, 0), (1.5, y) becomes (0.5, y). A reflection
    /// reverses winding, so two indices per triangle are swapped to keep the source's facing.
    /// </summary>
    private static Mesh Mirror(Mesh source, Vector3 middle, Vector3 normal)
    {
        var vertices = source.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 flat = vertices[i];
            flat.z = 0;
            vertices[i] -= normal * (2 * Vector3.Dot(flat - middle, normal));
        }

        var triangles = source.triangles;
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            int swap = triangles[i + 1];
            triangles[i + 1] = triangles[i + 2];
            triangles[i + 2] = swap;
        }

        var mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = source.uv;
        mesh.normals = source.normals;
        mesh.triangles = triangles;
        return mesh;
    }

    private static void SetActive(List<GameObject> layers, bool active)
    {
        foreach (var layer in layers)
        {
            layer.SetActive(active);
        }
    }

    private static void Remove(List<GameObject> layers)
    {
        // Hiding first makes the layers vanish now, as Destroy only acts at the end of the frame.
        SetActive(layers, false);
        foreach (var layer in layers)
        {
            Destroy(layer);
        }
    }

    public void RevertFold()
    {
        if (m_undo.Count == 0)
        {
            return;
        }

        Remove(m_layers);
        m_layers = m_undo.Pop();
        SetActive(m_layers, true);
    }

    /// <summary>
    /// Folds the state on top of the undo stack, pushing the shown layers first when it is empty;
    /// otherwise the current result is destroyed and the stack left as is, so the latest fold is
    /// replaced.
    /// </summary>
    public void FinishFold(Vector3 goal, Vector3 pin)
    {
        if (m_undo.Count == 0)
        {
            m_undo.Push(m_layers);
        }

        ShowFold(m_undo.Peek(), pin, goal);
    }

    public void Lock()
    {
        m_locked = true;
        if (m_pressed)
        {
            m_pressed = false;
            ShowFold(m_beforePress, m_pressPoint, m_pressPoint);
        }
    }

    public void OnBossFinished()
    {
        Lock();
        while (m_undo.Count > 0)
        {
            var stored = m_undo.Pop();
            if (stored != m_layers)
            {
                Remove(stored);
            }
        }
    }

    /// <summary>
    /// Checks each world-space triangle of each shown layer, reusing m_triangle.
    /// </summary>
    public bool IsPointInsidePaper(Vector2 point)
    {
        foreach (var layer in m_layers)
        {
            var vertices = layer.GetComponent<MeshFilter>().sharedMesh.vertices;
            var triangles = layer.GetComponent<MeshFilter>().sharedMesh.triangles;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    m_triangle[k] = layer.transform.TransformPoint(vertices[triangles[i + k]]);
                }

                if (GameController.Instance.IsPointInPolygon(point, m_triangle))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public Bounds GetBounds()
    {
        var bounds = m_layers[0].GetComponent<Renderer>().bounds;
        foreach (var layer in m_layers)
        {
            bounds.Encapsulate(layer.GetComponent<Renderer>().bounds);
        }

        return bounds;
    }

    public void SetSkin(Material skin)
    {
        m_skin = skin;
        ResetShaders();
    }

    public void ResetShaders()
    {
        foreach (var layerRenderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            layerRenderer.sharedMaterial = m_skin;
        }
    }

    public void Die(bool locked)
    {
        float grey = locked ? 0.3f : 0.55f;
        foreach (var layerRenderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            // .material gives each renderer its own instance, so the grey (0.3 locked, 0.55
            // otherwise) leaves the shared skin alone until ResetShaders.
            layerRenderer.material.color = new Color(grey, grey, grey);
        }
    }
}
