/*
 * Level asset with the goal outline, bonus goal and pin positions, a progress multiplier and a
 * pass rate.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Levels/Level")]
public class LevelData : ScriptableObject
{
    public new string name;
    [HideInInspector] public string guid;

    public List<Vector2> goalContour;
    public Vector3 bonusGoalPosition;
    public Vector3 bonusGoalPinPosition;
    public float progressMultiplier = 1f;
    public float passRate = 90f;
}
