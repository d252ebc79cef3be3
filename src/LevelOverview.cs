using System.Collections.Generic;
using PetPumpkin.Reusables;
using UnityEngine;

/// <summary>
/// Builds one preview per level the first time it is shown and hands them to the idle animation.
/// </summary>
public class LevelOverview : MonoBehaviour
{
    [SerializeField]
    LevelController levelController;

    [SerializeField]
    LevelPreview levelPreviewPrefab;

    public List<LevelPreview> levelPreviews = new List<LevelPreview>();

    [SerializeField]
    IdleTweenAnimations idleTweenAnimations;

    void Start()
    {
        for(int i=0; i < levelController.levels.Length; ++i)
        {
            var preview = Instantiate(levelPreviewPrefab, transform);
            preview.InitLevelPreview(levelController.levels[i], i);
            idleTweenAnimations.animationList.Add(preview.gameObject.transform);
            levelPreviews.Add(preview);
        }

        idleTweenAnimations.AnimateList();
    }
}
