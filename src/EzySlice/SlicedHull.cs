// EzySlice's slice result: the upper and lower meshes, and the objects built from them.
using UnityEngine;

namespace EzySlice
{
    /// <summary>
    /// Holds the two meshes from Slicer.Slice; hasCutFace records whether each mesh ends with an
    /// extra submesh for the cut face.
    /// </summary>
    public class SlicedHull
    {
        public Mesh upperHull, lowerHull;
        public bool hasCutFace;

        public SlicedHull(Mesh upper, Mesh lower, bool cutFace)
        {
            upperHull = upper;
            lowerHull = lower;
            hasCutFace = cutFace;
        }

        public GameObject CreateUpperHull(GameObject original, Material crossSectionMaterial = null)
        {
            return Create(upperHull, "Upper_Hull", original, crossSectionMaterial);
        }

        public GameObject CreateLowerHull(GameObject original, Material crossSectionMaterial = null)
        {
            return Create(lowerHull, "Lower_Hull", original, crossSectionMaterial);
        }

        GameObject Create(Mesh mesh, string name, GameObject original, Material crossMat)
        {
            // A missing mesh yields null rather than an empty object.
            if (mesh == null)
            {
                return null;
            }
            GameObject go = new GameObject(name);
            Transform t = go.transform, o = original.transform;
            // The hull is parented and posed exactly like the original in local terms, so it
            // appears where the original was.
            t.SetParent(o.parent, false);
            t.localPosition = o.localPosition;
            t.localRotation = o.localRotation;
            t.localScale = o.localScale;
            go.AddComponent<MeshFilter>().mesh = mesh;
            MeshRenderer src = original.GetComponent<MeshRenderer>();
            // Without a MeshRenderer on the original, the hull starts with no materials.
            Material[] mats = src != null ? src.sharedMaterials : new Material[0];
            if (hasCutFace)
            {
                // One more material slot matches the extra cut-face submesh; it takes crossMat,
                // else the original's first shared material, else null.
                Material[] all = new Material[mats.Length + 1];
                mats.CopyTo(all, 0);
                all[mats.Length] = crossMat != null ? crossMat : src != null ? src.sharedMaterial : null;
                mats = all;
            }
            go.AddComponent<MeshRenderer>().sharedMaterials = mats;
            return go;
        }
    }
}
