// EzySlice's slicer: cuts an object's mesh by a plane into upper and lower meshes and fills the cut face.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EzySlice
{
    public static class Slicer
    {
        struct Vert
        {
            public Vector3 p, n;
            public Vector2 uv;
        }

        /// <summary>
        /// Builds an unindexed mesh in which every triangle adds three fresh vertices; tris has one
        /// index list per source submesh plus a last one for the cut face.
        /// </summary>
        class Builder
        {
            public List<Vector3> pos = new List<Vector3>(), nrm = new List<Vector3>();
            public List<Vector2> uv = new List<Vector2>();
            public List<int>[] tris;

            public Builder(int subs)
            {
                tris = new List<int>[subs + 1];
                for (int i = 0; i <= subs; i++) tris[i] = new List<int>();
            }

            public void Add(int sub, Vert a, Vert b, Vert c)
            {
                foreach (Vert v in new[] { a, b, c })
                {
                    tris[sub].Add(pos.Count);
                    pos.Add(v.p);
                    uv.Add(v.uv);
                    nrm.Add(v.n);
                }
            }

            public void Fan(int sub, List<Vert> poly)
            {
                // Fans from the first vertex: a quad gives (0,1,2) and (0,2,3), and fewer than
                // three vertices give nothing.
                for (int i = 1; i + 1 < poly.Count; i++) Add(sub, poly[0], poly[i], poly[i + 1]);
            }

            public Mesh ToMesh(bool face)
            {
                Mesh m = new Mesh();
                m.vertices = pos.ToArray();
                m.uv = uv.ToArray();
                m.normals = nrm.ToArray();
                // Without a face, the last list is dropped; CutFace adds to it only after passing
                // both of its checks, so that list is empty here.
                m.subMeshCount = face ? tris.Length : tris.Length - 1;
                for (int i = 0; i < m.subMeshCount; i++) m.SetTriangles(tris[i].ToArray(), i);
                m.RecalculateBounds();
                return m;
            }
        }

        /// <summary>
        /// Returns null when the object has no mesh, or when every triangle lands on one side.
        /// </summary>
        public static SlicedHull Slice(GameObject obj, Plane pl, TextureRegion region, Material crossSectionMaterial)
        {
            MeshFilter filter = obj.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null) return null;
            Vector3[] vs = mesh.vertices, ns = mesh.normals;
            Vector2[] uvs = mesh.uv;
            // Missing or mismatched UV and normal arrays are replaced by zeros for every vertex.
            bool hasUv = uvs != null && uvs.Length == vs.Length, hasN = ns != null && ns.Length == vs.Length;
            int subs = mesh.subMeshCount;
            Builder up = new Builder(subs), down = new Builder(subs);
            List<Vector3> cut = new List<Vector3>();
            List<Vert> pu = new List<Vert>(), pd = new List<Vert>();
            Vert[] t = new Vert[3];
            float[] d = new float[3];
            for (int s = 0; s < subs; s++)
            {
                int[] tri = mesh.GetTriangles(s);
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    int nu = 0, nd = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        int x = tri[i + k];
                        t[k] = new Vert { p = vs[x], uv = hasUv ? uvs[x] : Vector2.zero, n = hasN ? ns[x] : Vector3.zero };
                        SideOfPlane side = pl.SideOf(vs[x]);
                        // Points within Epsilon of the plane count as on it, get a distance of
                        // exactly 0, and are kept as cut-face points.
                        d[k] = side == SideOfPlane.ON ? 0f : pl.Distance(vs[x]);
                        if (side == SideOfPlane.UP) nu++;
                        else if (side == SideOfPlane.DOWN) nd++;
                        else cut.Add(vs[x]);
                    }
                    // A triangle with no DOWN vertex and at least one UP vertex goes up whole; one
                    // with no UP vertex, including one lying entirely on the plane, goes down
                    // whole; only triangles with vertices on both sides are split.
                    if (nd == 0 && nu > 0) up.Add(s, t[0], t[1], t[2]);
                    else if (nu == 0) down.Add(s, t[0], t[1], t[2]);
                    else
                    {
                        pu.Clear();
                        pd.Clear();
                        for (int k = 0; k < 3; k++)
                        {
                            int j = (k + 1) % 3;
                            // A vertex on the plane (d of 0) joins both polygons.
                            if (d[k] >= 0f) pu.Add(t[k]);
                            if (d[k] <= 0f) pd.Add(t[k]);
                            // Here the edge changes sign; t = d[k] / (d[k] - d[j]) puts the new
                            // point where the distance reaches 0, e.g. d of 2 and -1 give t = 2/3.
                            // With no vertex on the plane, the lone vertex's side gets a triangle
                            // and the other side a quad.
                            if (d[k] * d[j] < 0f)
                            {
                                Vert m = Lerp(t[k], t[j], d[k] / (d[k] - d[j]));
                                pu.Add(m);
                                pd.Add(m);
                                cut.Add(m.p);
                            }
                        }
                        up.Fan(s, pu);
                        down.Fan(s, pd);
                    }
                }
            }
            if (up.pos.Count == 0 || down.pos.Count == 0) return null;
            // The cut face goes to submesh index subs, after the source submeshes, and uses points
            // gathered from all of them.
            bool face = CutFace(up, down, subs, cut, pl.normal, region);
            return new SlicedHull(up.ToMesh(face), down.ToMesh(face), face);
        }

        static Vert Lerp(Vert a, Vert b, float t)
        {
            Vector3 n = a.n + (b.n - a.n) * t;
            return new Vert { p = a.p + (b.p - a.p) * t, uv = a.uv + (b.uv - a.uv) * t, n = n.sqrMagnitude > 0f ? n.normalized : n };
        }

        static bool CutFace(Builder up, Builder down, int sub, List<Vector3> cut, Vector3 n, TextureRegion region)
        {
            List<Vector3> pts = new List<Vector3>();
            Vector3 c = Vector3.zero;
            foreach (Vector3 p in cut)
            {
                // Points closer than 1e-4 are merged, so a point shared by neighbouring triangles
                // counts once.
                if (pts.Exists(q => (p - q).sqrMagnitude < 1e-8f)) continue;
                pts.Add(p);
                c += p;
            }
            if (pts.Count < 3) return false;
            c /= pts.Count;
            // In-plane axes u, w for the angle order and the planar UV projection.
            Vector3 u = Vector3.Cross(n, Math.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up).normalized, w = Vector3.Cross(n, u);
            Vector3[] flat = new Vector3[pts.Count];
            // Sorting by angle around c in the (u, w) axes orders the points by increasing angle
            // from u toward w.
            pts.Sort((a, b) => Math.Atan2(Vector3.Dot(a - c, w), Vector3.Dot(a - c, u)).CompareTo(Math.Atan2(Vector3.Dot(b - c, w), Vector3.Dot(b - c, u))));
            Vector3 min = Vector3.one * float.MaxValue, max = -min;
            float area = 0f;
            for (int i = 0; i < pts.Count; i++)
            {
                flat[i] = new Vector3(Vector3.Dot(pts[i] - c, u), Vector3.Dot(pts[i] - c, w));
                min = Vector3.Min(min, flat[i]);
                max = Vector3.Max(max, flat[i]);
                // Sums twice the signed area of the fan around c, measured along n.
                area += Vector3.Dot(Vector3.Cross(pts[i] - c, pts[(i + 1) % pts.Count] - c), n);
            }
            Vector3 size = max - min;
            // A near-zero area relative to the box size squared means the points are almost
            // collinear, so no face is made; this also keeps size.x and size.y nonzero for Uv.
            if (Math.Abs(area) < 1e-4f * size.sqrMagnitude) return false;
            // Each point's box-relative position, 0 to 1 on both axes, is mapped into the region.
            Vector2 Uv(Vector3 q) => region.Map((q.x - min.x) / size.x, (q.y - min.y) / size.y);
            for (int h = 0; h < 2; h++)
            {
                Builder b = h == 0 ? up : down;
                // The upper hull's cap faces -n and the lower hull's faces n, each toward the side
                // that was cut away.
                Vector3 o = h == 0 ? -n : n;
                // flat is relative to c, so the centre's UV is Uv of the origin.
                Vert vc = new Vert { p = c, n = o, uv = Uv(Vector3.zero) };
                for (int i = 0; i < pts.Count; i++)
                {
                    int j = (i + 1) % pts.Count;
                    Vert a = new Vert { p = pts[i], n = o, uv = Uv(flat[i]) };
                    Vert e = new Vert { p = pts[j], n = o, uv = Uv(flat[j]) };
                    // Each triangle is ordered so that the cross product of its two edges from c
                    // points along o, whatever the order of a and e.
                    if (Vector3.Dot(Vector3.Cross(a.p - c, e.p - c), o) < 0f) b.Add(sub, vc, e, a);
                    else b.Add(sub, vc, a, e);
                }
            }
            return true;
        }
    }
}
