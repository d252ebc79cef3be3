/*
 * Shows a level's number and, through LoadLevel, asks LevelController to start that level by
 * invoking its static ForceLoadLevel action.
 */
using TMPro;
using UnityEngine;

public class LevelPreview : MonoBehaviour
{
    Level level;

    [SerializeField]
    TMP_Text levelNumberText;

    int levelNumber;

    public void InitLevelPreview(Level level, int levelNumber)
    {
        this.levelNumber = levelNumber;
        levelNumberText.text = levelNumber.ToString();
    }

    public void LoadLevel()
    {
        LevelController.ForceLoadLevel.Invoke(levelNumber);
    }
}
