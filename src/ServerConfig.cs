/*
 * Chooses a level: a negative seed takes index modulo the pack size; otherwise index modulo the
 * size selects from a seeded shuffle, so a seed fixes the whole order.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ServerConfig
{
    public static LevelData GetLevelRandomizedFromPack(LevelPack pack, int index, int seed)
    {
        int count = pack.levels.Count;
        if (seed < 0)
        {
            return pack.levels[index % count];
        }

        // Restoring Random.state afterwards hides this reseeding from the rest of the game.
        var savedState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(seed);
        var remaining = new List<int>();
        var picked = new List<int>();
        for (var i = 0; i < count; i++)
        {
            remaining.Add(i);
        }

        for (var i = 0; i < count; i++)
        {
            var newIndex = Mathf.Clamp(UnityEngine.Random.Range(0, remaining.Count), 0, remaining.Count - 1);
            picked.Add(remaining[newIndex]);
            remaining.RemoveAt(newIndex);
        }

        UnityEngine.Random.state = savedState;
        return pack.levels[picked[index % count]];
    }
}
