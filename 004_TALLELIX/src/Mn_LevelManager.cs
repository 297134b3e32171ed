/*
 * Chooses which level content is active from saved progress: level 1 is the FirstLevel object, and
 * level n from 2 upward uses index n-2 of the parallel parent, teleport and button lists. Awake
 * registers this instance with the save asset. Start syncs the save data to the list size, then
 * either reopens the saved current level or starts a new game showing level 1. Completing a level
 * goes through SetLevelAndReloadScene, which records the level and reloads, so the next Start
 * opens it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Mn_LevelManager : MonoBehaviour
{
    [Header("Save")]
    [SerializeField] private SO_LevelSaveData LevelSaveData;

    [Header("Scene Reload")]
    [Tooltip("If empty, reloads the currently active scene. Default is 'Game'.")]
    [SerializeField] private string defaultSceneName = "Game";

    [Tooltip("If true, SetLevelAndReloadScene will load 'defaultSceneName' (if valid). If false, reloads the active scene.")]
    [SerializeField] private bool reloadUsesDefaultSceneName = false;

    [Header("Level 1 (NOT in lists)")]
    [SerializeField] private GameObject FirstLevel;

    [Header("Lists (Level 2..N ONLY)")]
    [Tooltip("Parents/Roots dei livelli 2..N (index 0 = Level 2).")]
    [SerializeField] private List<GameObject> LevelsParents = new List<GameObject>();

    [Tooltip("Teleport/Portals dei livelli 2..N (index 0 = TP Level 2).")]
    [SerializeField] private List<GameObject> ToLevels = new List<GameObject>();

    [Tooltip("Buttons dei livelli 2..N (index 0 = Button Level 2).")]
    [SerializeField] private List<Button> Levels = new List<Button>();

    /// <summary>
    /// Max level number = 1 (FirstLevel) + number of level groups (2..N).
    /// </summary>
    private int MaxLevelNumber => 1 + LevelsParents.Count;

    private void Awake()
    {
        if (LevelSaveData != null)
            LevelSaveData.SetLevelManager(this);
    }

    /// <summary>
    /// Called by LevelControllers when a level is completed.
    /// Sets current level (clamped) and reloads the scene.
    /// </summary>
    public void SetLevelAndReloadScene(int levelNumber)
    {
        if (LevelSaveData == null)
        {
            Debug.LogWarning("Mn_LevelManager: LevelSaveData is null, cannot SetLevelAndReloadScene.");
            return;
        }

        // Clamped to 1..MaxLevelNumber, e.g. with six parents 0 becomes 1 and 9 becomes 7.
        if (levelNumber < 1) levelNumber = 1;
        if (levelNumber > MaxLevelNumber) levelNumber = MaxLevelNumber;

        // Both are written before the reload because LoadScene discards this object and the next
        // Start reads GetCurrentLevel to decide what to open.
        LevelSaveData.SetCurrentLevel(levelNumber);
        LevelSaveData.EnterInLevel(levelNumber);

        ReloadScene();
    }

    /// <summary>
    /// Reloads the scene by name (if provided) or by active scene (fallback).
    /// </summary>
    private void ReloadScene()
    {
        Scene activeScene = SceneManager.GetActiveScene();
        if (!activeScene.IsValid())
        {
            Debug.LogWarning("Mn_LevelManager: Active scene is not valid, cannot reload.");
            return;
        }

        // The named scene is used only when the option is on, the name is not blank and the scene
        // can be loaded from the build; any other case reloads the active scene by build index.
        if (reloadUsesDefaultSceneName && !string.IsNullOrWhiteSpace(defaultSceneName))
        {
            if (Application.CanStreamedLevelBeLoaded(defaultSceneName))
            {
                SceneManager.LoadScene(defaultSceneName);
                return;
            }

            Debug.LogWarning(
                $"Mn_LevelManager: defaultSceneName='{defaultSceneName}' cannot be loaded. " +
                "Ensure it's in Build Settings. Falling back to active scene reload.",
                this
            );
        }

        SceneManager.LoadScene(activeScene.buildIndex);
    }

    private void Start()
    {
        // Ensure lists are sized to saved unlocked progress.
        if (LevelSaveData != null)
            LevelSaveData.SyncUnlockedLevelsCount(LevelsParents.Count);

        // Runs before the branch so buttons reflect saved progress; the fresh-start path runs it
        // again after NewGame so they reflect the reset state.
        PrepareUnlockedLevels();

        // If a saved level exists, open it
        if (LevelSaveData != null && LevelSaveData.IsGameStarted())
        {
            if (FirstLevel != null)
                FirstLevel.SetActive(false);

            OpenLevel(LevelSaveData.GetCurrentLevel());
            return;
        }

        // Fresh start
        if (LevelSaveData != null)
            LevelSaveData.NewGame();

        ShowFirstLevelOnly();
        PrepareUnlockedLevels();
    }

    /// <summary>
    /// Shows FirstLevel and hides all levels 2..N (parents + teleports).
    /// </summary>
    private void ShowFirstLevelOnly()
    {
        if (FirstLevel != null)
            FirstLevel.SetActive(true);

        for (int i = 0; i < LevelsParents.Count; i++)
            if (LevelsParents[i] != null) LevelsParents[i].SetActive(false);

        for (int i = 0; i < ToLevels.Count; i++)
            if (ToLevels[i] != null) ToLevels[i].SetActive(false);
    }

    /// <summary>
    /// Sets each Button interactable based on save data.
    /// </summary>
    public void PrepareUnlockedLevels()
    {
        if (LevelSaveData == null)
        {
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: LevelSaveData is null.");
            return;
        }

        List<bool> unlocked = LevelSaveData.GetUnlockedLevels();
        if (unlocked == null)
        {
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: unlockedLevels list is null.");
            return;
        }

        // Button i follows unlocked[i]; e.g. 3 flags with 5 buttons sets buttons 0-2 from the
        // flags, and the loop below locks 3 and 4.
        int count = Mathf.Min(unlocked.Count, Levels.Count);
        for (int i = 0; i < count; i++)
        {
            if (Levels[i] == null) continue;
            Levels[i].interactable = unlocked[i];
        }

        // Any remaining buttons -> locked
        for (int i = count; i < Levels.Count; i++)
        {
            if (Levels[i] == null) continue;
            Levels[i].interactable = false;
        }
    }

    /// <summary>
    /// Levels:
    /// 1     -> FirstLevel
    /// 2..N  -> LevelsParents[0..N-2] + ToLevels[0..N-2]
    /// </summary>
    public void OpenLevel(int levelNumber)
    {
        if (LevelSaveData == null)
        {
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: LevelSaveData is null.");
            return;
        }

        // Level 1: FirstLevel only (lists hidden)
        if (levelNumber <= 1)
        {
            // Any number at or below 1, including 0 and negatives, opens level 1.
            LevelSaveData.EnterInLevel(1);
            ShowFirstLevelOnly();
            PrepareUnlockedLevels();
            return;
        }

        // Clamp in case someone passes 8 but you have 7 levels
        if (levelNumber > MaxLevelNumber)
        {
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: Requested level {levelNumber} but MaxLevelNumber is {MaxLevelNumber}. Clamping.");
            levelNumber = MaxLevelNumber;
        }

        // E.g. level 3 maps to index 1 in both lists; everything is hidden first so only this one
        // pair ends up active.
        int idx = levelNumber - 2;

        // Hide FirstLevel
        if (FirstLevel != null)
            FirstLevel.SetActive(false);

        // Hide ALL (2..N)
        for (int i = 0; i < LevelsParents.Count; i++)
            if (LevelsParents[i] != null) LevelsParents[i].SetActive(false);

        for (int i = 0; i < ToLevels.Count; i++)
            if (ToLevels[i] != null) ToLevels[i].SetActive(false);

        // Show requested
        if (idx >= 0 && idx < LevelsParents.Count && LevelsParents[idx] != null)
            LevelsParents[idx].SetActive(true);
        else
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: LevelsParents index {idx} invalid or null.");

        if (idx >= 0 && idx < ToLevels.Count && ToLevels[idx] != null)
            ToLevels[idx].SetActive(true);
        else
            Debug.LogWarning($"{nameof(Mn_LevelManager)}: ToLevels index {idx} invalid or null.");

        // Recorded even when the parent or teleport for the index was missing and only a warning
        // was logged.
        LevelSaveData.EnterInLevel(levelNumber);
        PrepareUnlockedLevels();
    }
}
