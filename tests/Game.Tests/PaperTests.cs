/*
 * Drives the game's Paper, WinChecker and ServerConfig directly, without the host. It builds goal
 * outlines as looping LineRenderers and folds the paper with FinishFold. The win percentage comes
 * from rendering the goal and the paper into two square RenderTextures.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PaperTests
{
    /// <summary>
    /// Reads the values as x, y pairs, one point per pair. An odd trailing value is dropped by the
    /// integer division.
    /// </summary>
    static LineRenderer Goal(params float[] xy)
    {
        var line = new GameObject("Level").AddComponent<LineRenderer>();
        line.useWorldSpace = false;
        line.loop = true;
        line.positionCount = xy.Length / 2;
        for (int i = 0; i < line.positionCount; i++) line.SetPosition(i, new Vector3(xy[2 * i], xy[2 * i + 1]));
        return line;
    }

    /// <summary>
    /// Both textures are SceneBuilder.RenderTextureSize on a side: one for the goal and one for the
    /// paper.
    /// </summary>
    static WinChecker Checker() => new WinChecker(new RenderTexture(SceneBuilder.RenderTextureSize, SceneBuilder.RenderTextureSize, 0),
        new RenderTexture(SceneBuilder.RenderTextureSize, SceneBuilder.RenderTextureSize, 0));

    // The game's pass rate is 98%: a fold a hair short of the goal's edge passes, a clearly short one doesn't.
    [Fact]
    public void FoldOntoHalfScoresFullAndOffFoldLess()
    {
        UnityEngine.Engine.Reset();
        var paper = new GameObject("Paper").AddComponent<Paper>();
        var checker = Checker();
        // The goal is the lower-left triangle of the 3 by 3 sheet, so a fold along the diagonal
        // fills it exactly.
        checker.UpdateGoal(Goal(-1.5f, -1.5f, 1.5f, -1.5f, -1.5f, 1.5f), null);
        paper.FinishFold(new Vector3(-1.2f, -1.2f), new Vector3(1.2f, 1.2f));
        Assert.Equal(100f, checker.CalculateWinPercentage(paper), 3);
        // Moving the press point by 0.01 bends the fold line slightly, and the score stays within
        // the 98% pass rate.
        paper.FinishFold(new Vector3(-1.19f, -1.19f), new Vector3(1.2f, 1.2f));
        Assert.InRange(checker.CalculateWinPercentage(paper), 98f, 100f);
        paper.FinishFold(new Vector3(-1f, -1f), new Vector3(1.2f, 1.2f));
        Assert.InRange(checker.CalculateWinPercentage(paper), 50f, 98f);
    }

    [Fact]
    public void RevertFoldGivesBackTheSheet()
    {
        UnityEngine.Engine.Reset();
        var paper = new GameObject("Paper").AddComponent<Paper>();
        var checker = Checker();
        checker.UpdateGoal(Goal(-1.5f, -1.5f, -1.5f, 1.5f, 1.5f, 1.5f, 1.5f, -1.5f), null);
        // Folding at y = 0 halves the sheet's height from 3 to 1.5. Reverting must restore both
        // the height and the single mesh.
        paper.FinishFold(new Vector3(0, 1), new Vector3(0, -1));
        Assert.Equal(1.5f, paper.GetBounds().size.y, 3);
        paper.RevertFold();
        Assert.Equal(3f, paper.GetBounds().size.y, 3);
        Assert.Single(paper.GetComponentsInChildren<MeshFilter>());
        Assert.Equal(100f, checker.CalculateWinPercentage(paper), 3);
    }

    [Fact]
    public void ConcaveGoalIsFilled()
    {
        UnityEngine.Engine.Reset();
        // The goal is an L shape: a 2 by 2 square minus a 1 by 1 corner, with an area of 3. Its
        // six corners fill as four triangles, which gives 12 indices.
        var mesh = Checker().UpdateGoal(Goal(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2), null);
        var v = mesh.vertices;
        var t = mesh.triangles;
        float area = 0;
        for (int i = 0; i < t.Length; i += 3)
            area += Mathf.Abs((v[t[i + 1]].x - v[t[i]].x) * (v[t[i + 2]].y - v[t[i]].y) - (v[t[i + 1]].y - v[t[i]].y) * (v[t[i + 2]].x - v[t[i]].x)) / 2;
        Assert.Equal(12, t.Length);
        Assert.Equal(3f, area, 4);
    }

    [Fact]
    public void ServerConfigOrderRepeatsAndHoldsEveryLevel()
    {
        UnityEngine.Engine.Reset();
        var pack = ScriptableObject.CreateInstance<LevelPack>();
        pack.levels = new List<LevelData>();
        for (int i = 0; i < 10; i++) pack.levels.Add(ScriptableObject.CreateInstance<LevelData>());
        // Uses seed 4242 for the first ten positions of a ten-level pack.
        var order = Enumerable.Range(0, 10).Select(i => ServerConfig.GetLevelRandomizedFromPack(pack, i, 4242)).ToList();
        // Positions 10 to 19 give the same order again, so the order repeats every pack length.
        Assert.Equal(order, Enumerable.Range(10, 10).Select(i => ServerConfig.GetLevelRandomizedFromPack(pack, i, 4242)));
        Assert.Equal(10, order.Distinct().Count());
        Assert.NotEqual(pack.levels, order);
        // With seed -1, position 13 maps to the level at 13 mod 10 = 3 with no shuffle.
        Assert.Same(pack.levels[3], ServerConfig.GetLevelRandomizedFromPack(pack, 13, -1));
    }
}
