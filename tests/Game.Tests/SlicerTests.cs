/*
 * Cuts meshes with the EzySlice extensions and checks the resulting hulls. Make builds a
 * one-submesh object with a single material, and Cube arranges eight corners into a unit cube
 * centered at the origin. SliceInstantiate returns the two hulls, upper then lower, adding a
 * cut-face submesh and material only when the mesh encloses a volume.
 */
using EzySlice;
using UnityEngine;
using Xunit;

public class SlicerTests
{
    /// <summary>
    /// UVs and normals are zeroed arrays matching the vertex count, so every vertex has both
    /// attributes.
    /// </summary>
    static GameObject Make(Vector3[] v, int[] tris)
    {
        Mesh m = new Mesh();
        m.vertices = v;
        m.uv = new Vector2[v.Length];
        m.normals = new Vector3[v.Length];
        m.SetTriangles(tris, 0);
        GameObject go = new GameObject("piece");
        go.AddComponent<MeshFilter>().sharedMesh = m;
        go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("paper") };
        return go;
    }

    static GameObject Cube()
    {
        Vector3[] v = new Vector3[8];
        // Bits 0, 1 and 2 of i give x, y and z, shifted by -0.5. For example, i = 5 (binary 101)
        // gives (0.5, -0.5, 0.5).
        for (int i = 0; i < 8; i++) v[i] = new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) - Vector3.one * 0.5f;
        return Make(v, new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 });
    }

    static Mesh MeshOf(GameObject go) { return go.GetComponent<MeshFilter>().sharedMesh; }

    [Fact]
    public void CubeCutThroughMiddleGivesTwoHullsWithCutFaces()
    {
        UnityEngine.Engine.Reset();
        // A horizontal cut through the center. Each hull gains a second submesh for the cut face
        // and a second material to draw it.
        GameObject[] parts = Cube().SliceInstantiate(Vector3.zero, Vector3.up);
        Assert.Equal(2, parts.Length);
        foreach (GameObject p in parts)
        {
            Assert.Equal(2, MeshOf(p).subMeshCount);
            Assert.NotEmpty(MeshOf(p).GetTriangles(1));
            Assert.Equal(2, p.GetComponent<MeshRenderer>().sharedMaterials.Length);
        }
        // parts[0] holds the side the normal points to, here y above 0, and parts[1] holds the
        // other side, each within 1e-4.
        Assert.All(MeshOf(parts[0]).vertices, v => Assert.True(v.y > -1e-4f));
        Assert.All(MeshOf(parts[1]).vertices, v => Assert.True(v.y < 1e-4f));
    }

    [Fact]
    public void PlaneThatMissesGivesNull()
    {
        UnityEngine.Engine.Reset();
        GameObject cube = Cube();
        // A plane at y = 2 misses the cube entirely, so both calls return null.
        Assert.Null(cube.Slice(new Vector3(0, 2, 0), Vector3.up));
        Assert.Null(cube.SliceInstantiate(new Vector3(0, 2, 0), Vector3.up));
    }

    [Fact]
    public void MovedRotatedObjectIsCutInWorldSpace()
    {
        UnityEngine.Engine.Reset();
        GameObject cube = Cube();
        // After the move and a 90-degree turn, local (0, y) sits at world x = 5 - y.
        cube.transform.localPosition = new Vector3(5, 0, 0);
        cube.transform.localRotation = Quaternion.Euler(0, 0, 90);
        // So the world plane x = 5.25 with normal +x lies at local y = -0.25 with normal -y.
        GameObject[] parts = cube.SliceInstantiate(new Vector3(5.25f, 0, 0), Vector3.right);
        // Local space: the plane y = -0.25 with normal -y.
        Assert.All(MeshOf(parts[0]).vertices, v => Assert.True(v.y < -0.25f + 1e-4f));
        Assert.All(MeshOf(parts[1]).vertices, v => Assert.True(v.y > -0.25f - 1e-4f));
        // Each hull copies the source's transform, so its vertices stay in the source's local
        // space.
        Assert.Equal(cube.transform.localPosition, parts[0].transform.localPosition);
        Assert.Equal(cube.transform.localRotation, parts[1].transform.localRotation);
    }

    [Fact]
    public void FlatSquareGivesTwoFlatPiecesWithoutCutFace()
    {
        UnityEngine.Engine.Reset();
        GameObject sq = Make(new[] { new Vector3(-1, -1, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, -1, 0) }, new[] { 0, 1, 2, 0, 2, 3 });
        // A single flat face has no volume to cap, so each piece keeps one submesh and one
        // material and stays at z = 0.
        GameObject[] parts = sq.SliceInstantiate(new Vector3(0.3f, 0, 0), Vector3.right);
        Assert.Equal(2, parts.Length);
        foreach (GameObject p in parts)
        {
            Assert.Equal(1, MeshOf(p).subMeshCount);
            Assert.Single(p.GetComponent<MeshRenderer>().sharedMaterials);
            Assert.All(MeshOf(p).vertices, v => Assert.Equal(0f, v.z));
        }
    }
}
