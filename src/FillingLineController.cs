/*
 * Traces the current level outline: Animate shows the object and restarts Fill, which over half a
 * second copies a growing prefix of the controller's level line into this LineRenderer. It then
 * closes the loop and calls WinRoutine or LevelStarted when this line is the controller's
 * level-completed or level-start line.
 */
using System.Collections;
using UnityEngine;

public class FillingLineController : MonoBehaviour
{
    private const float Duration = 0.5f;

    public void Animate()
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(Fill());
    }

    private IEnumerator Fill()
    {
        var line = GetComponent<LineRenderer>();
        var game = GameController.Instance;
        var goal = game.level;
        int count = goal.positionCount;
        line.loop = false;
        for (float time = 0; time < Duration; time += Time.deltaTime)
        {
            // With 20 points at 0.25 s this draws 1 + (int)(0.5 × 20) = 11 points.
            Draw(line, goal, Mathf.Min(count, 1 + (int)(time / Duration * count)));
            yield return null;
        }

        Draw(line, goal, count);
        line.loop = true;
        if (line == game.levelCompletedLine)
        {
            game.WinRoutine();
        }
        else if (line == game.levelStartLine)
        {
            game.LevelStarted();
        }
    }

    private static void Draw(LineRenderer line, LineRenderer goal, int count)
    {
        line.positionCount = count;
        for (int i = 0; i < count; i++)
        {
            line.SetPosition(i, goal.GetPosition(i));
        }
    }
}
