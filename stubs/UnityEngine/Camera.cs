// Stand-in for Unity's Camera: an orthographic camera with no rotation, for screen/world conversion.
namespace UnityEngine;

public class Camera : Behaviour
{
    public bool orthographic = true;
    public float orthographicSize = 5f;
    public Color backgroundColor = Color.black;
    public float aspect => (float)Screen.width / Screen.height;

    /// <summary>
    /// Returns the first enabled, active scene camera without checking tags, unlike Unity, which
    /// takes only a camera tagged MainCamera.
    /// </summary>
    public static Camera main
    {
        get
        {
            foreach (var c in Engine.s_Components)
                if (c is Camera cam && !cam.m_Destroyed && cam.m_Enabled && !cam.m_GameObject.m_Asset && cam.m_GameObject.activeInHierarchy) return cam;
            return null;
        }
    }

    public Vector3 ScreenToWorldPoint(Vector3 s)
    {
        var p = transform.position;
        return new Vector3(p.x + (s.x / Screen.width * 2 - 1) * orthographicSize * aspect, p.y + (s.y / Screen.height * 2 - 1) * orthographicSize, p.z + s.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 w)
    {
        var p = transform.position;
        return new Vector3(((w.x - p.x) / (orthographicSize * aspect) + 1) / 2 * Screen.width, ((w.y - p.y) / orthographicSize + 1) / 2 * Screen.height, w.z - p.z);
    }
}
