/*
 * Ordered set of levels whose progress index is stored in PlayerPrefs under a key built from the
 * pack name. SwitchToNextLevel advances the index. GetCurrentLevel turns it into a level, either
 * directly or through ServerConfig with a seed kept only in memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class LevelPack : ScriptableObject
{

    public new string name;
    public bool looped;
    public List<LevelData> levels;

    private int m_seed;

    public bool configRandomized = true;

    /// <summary>
    /// Packs that share a name also share one saved index.
    /// </summary>
    private string GetPrefPrefix ()
    {
        return "LevelPack_" + name + "_";
    }

    public void SwitchToNextLevel ()
    {
        var index = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);

        // Non looped has ended, do nothing
        if (!looped && index == levels.Count)
        {
            return;
        }

        // Finished the pack, refresh seed
        index += 1;
        // A new seed is drawn each time the index reaches a multiple of the pack size, e.g. at 5
        // and 10 for a five-level pack.
        if (index % levels.Count == 0)
        {
            m_seed = UnityEngine.Random.Range(100,100000);
        }

        PlayerPrefs.SetInt(GetPrefPrefix() + "LevelIndex", index);
    }

    public LevelData GetCurrentLevel ()
    {
        if (levels.Count == 0)
        {
            throw new UnityException("Please add at least 1 level to this level pack");
        }
        
        if (m_seed == 0)
        {
            m_seed = UnityEngine.Random.Range(100, 100000);
        }

        var index = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        // Randomized packs pass -1 until a looped pack has gone past its end, and the in-memory
        // seed after that; packs that are not randomized use list order until then.
        if (configRandomized)
        {
            if (IsExceededLoop())
            {
                return ServerConfig.GetLevelRandomizedFromPack(this, index, m_seed);
            }
            else
            {
                return ServerConfig.GetLevelRandomizedFromPack(this, index, -1);
            }
        }
        else
        {
            if (IsExceededLoop())  return ServerConfig.GetLevelRandomizedFromPack(this, index, m_seed);
            else                   return levels[index];
        }
    }

    public bool IsExceededLoop()
    {
        if (!looped) return false;

        var index = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        // True only for looped packs whose index is at or past the level count.
        return index >= levels.Count;
    }

    public bool IsFinished()
    {
        if (looped) return false;

        var index = PlayerPrefs.GetInt(GetPrefPrefix() + "LevelIndex", 0);
        return index == levels.Count;
    }

    public void ResetProgress()
    {
        PlayerPrefs.SetInt(GetPrefPrefix() + "LevelIndex", 0);
    }
}
