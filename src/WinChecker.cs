/*
 * Scores how well the folded paper covers the level outline on two boolean grids spanning world x
 * and y from -6 to 6, sized by the two render textures. UpdateGoal triangulates and fills the
 * outline, and CalculateWinPercentage fills the paper's active layers; the score is shared cells
 * over cells covered by either, as a percentage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WinChecker
{
    private const float HalfSize = 6f;

    private readonly int m_width;
    private readonly int m_height;
    private readonly bool[] m_goal;
    private readonly bool[] m_paper;

    public WinChecker(RenderTexture goal, RenderTexture paper)
    {
        m_width = goal.width;
        m_height = goal.height;
        m_goal = new bool[m_width * m_height];
        m_paper = new bool[paper.width * paper.height];
    }

    public Mesh UpdateGoal(LineRenderer level, LevelData data)
    {
        var points = new Vector3[level.positionCount];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = level.useWorldSpace ? level.GetPosition(i) : level.transform.TransformPoint(level.GetPosition(i));
        }

        var triangles = Triangulate(points);
        Array.Clear(m_goal, 0, m_goal.Length);
        Rasterise(m_goal, points, triangles);

        var mesh = new Mesh();
        mesh.vertices = points;
        mesh.triangles = triangles;
        return mesh;
    }

    public float CalculateWinPercentage(Paper paper)
    {
        Array.Clear(m_paper, 0, m_paper.Length);
        // GetComponentsInChildren skips inactive objects, so hidden undo layers are not counted;
        // overlapping layers just mark cells again.
        foreach (var filter in paper.GetComponentsInChildren<MeshFilter>())
        {
            var vertices = filter.sharedMesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = filter.transform.TransformPoint(vertices[i]);
            }

            Rasterise(m_paper, vertices, filter.sharedMesh.triangles);
        }

        // With 70 shared cells and 110 covered by either the score is 63.6; two empty grids give
        // 0.
        int both = 0, either = 0;
        for (int i = 0; i < m_goal.Length; i++)
        {
            if (m_goal[i] && m_paper[i]) both++;
            if (m_goal[i] || m_paper[i]) either++;
        }

        return either == 0 ? 0 : 100f * both / either;
    }

    // Ear clipping; works for either winding; an ear holds no other corner, not even on its edges.
    private static int[] Triangulate(Vector3[] points)
    {
        var result = new List<int>();
        var left = new List<int>();
        float area = 0;
        for (int i = 0; i < points.Length; i++)
        {
            left.Add(i);
            // Summing Cross(previous, current, origin) is the shoelace formula, so area is twice
            // the signed area and its sign the winding, which lets the later tests work for both
            // windings.
            area += Cross(points[(i + points.Length - 1) % points.Length], points[i], Vector3.zero);
        }

        float sign = area < 0 ? -1 : 1;
        while (left.Count > 3)
        {
            int ear = -1;
            for (int i = 0; i < left.Count && ear < 0; i++)
            {
                int a = left[(i + left.Count - 1) % left.Count], b = left[i], c = left[(i + 1) % left.Count];
                // The 1e-6 margin rejects collinear and reflex corners.
                if (sign * Cross(points[a], points[b], points[c]) <= 1e-6f) continue;
                ear = i;
                foreach (int j in left)
                {
                    Vector3 p = points[j];
                    // Points equal to a, b or c are skipped, so repeated positions don't block an
                    // ear.
                    if (p != points[a] && p != points[b] && p != points[c] && sign * Cross(points[a], points[b], p) >= 0 &&
                        sign * Cross(points[b], points[c], p) >= 0 && sign * Cross(points[c], points[a], p) >= 0)
                    {
                        ear = -1;
                        break;
                    }
                }
            }

            // No ear left (degenerate contour): drop a corner anyway.
            if (ear < 0) ear = 0;
            int prev = left[(ear + left.Count - 1) % left.Count], next = left[(ear + 1) % left.Count];
            // Both branches emit triangles clockwise in XY; for the square (0,0), (1,0), (1,1),
            // (0,1), corner 0 is the first ear, giving 3, 1, 0, and the rest gives 1, 3, 2.
            result.AddRange(sign > 0 ? new[] { prev, next, left[ear] } : new[] { prev, left[ear], next });
            left.RemoveAt(ear);
        }

        if (left.Count == 3) result.AddRange(sign > 0 ? new[] { left[0], left[2], left[1] } : left.ToArray());
        return result.ToArray();
    }

    // Twice the signed area of the triangle a, b, c in XY (positive when counterclockwise).
    private static float Cross(Vector3 a, Vector3 b, Vector3 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    private void Rasterise(bool[] grid, Vector3[] vertices, int[] triangles)
    {
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            FillTriangle(grid, ToGrid(vertices[triangles[i]]), ToGrid(vertices[triangles[i + 1]]), ToGrid(vertices[triangles[i + 2]]));
        }
    }

    private Vector2 ToGrid(Vector3 world)
    {
        // World -6 to 6 maps linearly onto 0 to width or height: with width 256, x 0 gives 128;
        // points outside are clipped when filled.
        return new Vector2((world.x + HalfSize) / (2 * HalfSize) * m_width, (world.y + HalfSize) / (2 * HalfSize) * m_height);
    }

    // Marks the cells whose centres lie in the triangle, row by row between its long edge and its short edges.
    private void FillTriangle(bool[] grid, Vector2 a, Vector2 b, Vector2 c)
    {
        if (a.y > b.y) { var t = a; a = b; b = t; }
        if (b.y > c.y) { var t = b; b = c; c = t; }
        if (a.y > b.y) { var t = a; a = b; b = t; }

        var longEdge = new Line2D(a, c);
        var lowerEdge = new Line2D(a, b);
        var upperEdge = new Line2D(b, c);
        // Rows are those whose centre row + 0.5 is at least a.y and below c.y: a.y 2.3 and c.y 5.5
        // give rows 2 to 4, and a triangle with no height marks none.
        int firstRow = Mathf.Max(0, Mathf.CeilToInt(a.y - 0.5f));
        int endRow = Mathf.Min(m_height, Mathf.CeilToInt(c.y - 0.5f));
        for (int row = firstRow; row < endRow; row++)
        {
            float y = row + 0.5f;
            // When a and b share a height, y is never below b.y, so the flat lower edge is never
            // used.
            var edge = y < b.y ? lowerEdge : upperEdge;
            float x0 = a.x + (y - a.y) * longEdge.slopeX;
            float x1 = edge.a.x + (y - edge.a.y) * edge.slopeX;
            // Columns follow the same centre rule between the two edge crossings, clipped to the
            // grid.
            int from = Mathf.Max(0, Mathf.CeilToInt(Mathf.Min(x0, x1) - 0.5f));
            int to = Mathf.Min(m_width, Mathf.CeilToInt(Mathf.Max(x0, x1) - 0.5f));
            for (int column = from; column < to; column++)
            {
                grid[row * m_width + column] = true;
            }
        }
    }
}
