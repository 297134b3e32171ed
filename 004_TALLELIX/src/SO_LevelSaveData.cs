/*
 * Stores the current level number and unlock flags for levels 2 and up as a ScriptableObject
 * asset. Level 1 has no flag, and level L maps to list index L−2. SyncUnlockedLevelsCount must
 * size the list first, because unlocking silently ignores levels outside it. IncreaseLevel and
 * SetCurrentLevel both unlock the level they move to, and IncreaseLevel also asks the linked level
 * manager, if any, to refresh.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SO_LevelSaveData", menuName = "ScriptableObjects/SO_LevelSaveData", order = 1)]
public class SO_LevelSaveData : ScriptableObject
{
    [Header("Levels")]
    [Tooltip("Numero del livello 1 (di solito 1). NOT in lists.")]
    [SerializeField] private int FirstLevel = 1;

    [Tooltip("Livello corrente (1..N).")]
    [SerializeField] private int CurrentLevel = 1;

    [Header("Unlocked Levels (Level 2..N ONLY)")]
    [Tooltip("Index 0 = Level 2, Index 1 = Level 3, ecc.")]
    [SerializeField] private List<bool> unlockedLevels = new List<bool>();

    private Mn_LevelManager levelManager;

    public void SetLevelManager(Mn_LevelManager manager)
    {
        levelManager = manager;
    }

    public void SyncUnlockedLevelsCount(int levelsFrom2Count)
    {
        // Pads the list with false or trims its tail, keeping existing flags. A negative count is
        // treated as 0.
        if (levelsFrom2Count < 0) levelsFrom2Count = 0;

        if (unlockedLevels == null)
            unlockedLevels = new List<bool>();

        if (unlockedLevels.Count < levelsFrom2Count)
        {
            int missing = levelsFrom2Count - unlockedLevels.Count;
            for (int i = 0; i < missing; i++)
                unlockedLevels.Add(false);
        }
        else if (unlockedLevels.Count > levelsFrom2Count)
        {
            unlockedLevels.RemoveRange(levelsFrom2Count, unlockedLevels.Count - levelsFrom2Count);
        }
    }

    public void IncreaseLevel()
    {
        CurrentLevel++;
        TryUnlockLevel(CurrentLevel);
        levelManager?.PrepareUnlockedLevels();
    }

    public void EnterInLevel(int level)
    {
        TryUnlockLevel(level);
    }

    private void TryUnlockLevel(int level)
    {
        if (level < 2) return;

        // For example, level 3 maps to index 1. Levels below 2 or past the list's end change
        // nothing.
        int level2_idx = level - 2;
        if (unlockedLevels == null) return;
        if (level2_idx < 0 || level2_idx >= unlockedLevels.Count) return;

        unlockedLevels[level2_idx] = true;
    }

    public int GetCurrentLevel()
    {
        return CurrentLevel;
    }

    public void NewGame()
    {
        // Relocks every flag but keeps the list's size.
        CurrentLevel = FirstLevel;

        for (int i = 0; i < unlockedLevels.Count; i++)
            unlockedLevels[i] = false;
    }

    public bool IsGameStarted()
    {
        // True only after moving past FirstLevel, for example level 2 when FirstLevel is 1.
        return CurrentLevel > FirstLevel;
    }

    public void SetCurrentLevel(int level)
    {
        // Values below 1 clamp to 1, not to FirstLevel.
        if (level < 1) level = 1;
        CurrentLevel = level;

        EnterInLevel(level);
    }

    public List<bool> GetUnlockedLevels()
    {
        // Returns the stored list itself, so changes made by the caller alter this asset's state.
        return unlockedLevels;
    }
}
