/*
 * Plays one-shot sound effects on request. Other scripts raise the static PlaySFX action with an
 * SFX value, and each enabled SoundEffects instance maps that value to one inspector-assigned
 * AudioSource and plays it.
 */
using System;
using UnityEngine;

public class SoundEffects : MonoBehaviour
{
    [SerializeField]
    AudioSource armCutSource;

    [SerializeField]
    AudioSource armDisappearSource;

    [SerializeField]
    AudioSource blockPushSource;

    [SerializeField]
    AudioSource buttomPressSource;

    [SerializeField]
    AudioSource doorOpenSource;

    [SerializeField]
    AudioSource endingClapSource;

    [SerializeField]
    AudioSource endingJingleSource;

    [SerializeField]
    AudioSource gameCompleteJingleSource;

    [SerializeField]
    AudioSource handMoveSource;

    [SerializeField]
    AudioSource handNotMoveSource;

    [SerializeField]
    AudioSource restartSource;

    [SerializeField]
    AudioSource undoSource;

    [SerializeField]
    AudioSource wooshSource;

    void OnEnable()
    {
        // Pairs with the removal in OnDisable, so only enabled instances react. With none enabled,
        // PlaySFX is null and callers' ?.Invoke calls do nothing.
        PlaySFX += OnPlaySFX;
    }

    void OnDisable()
    {
        PlaySFX -= OnPlaySFX;
    }


    void OnPlaySFX(SFX sfx)
    {
        // Each case maps one SFX value to its own source. A value with no case falls through
        // silently and plays nothing.
        switch(sfx)
        {
            case SFX.armCut:
                armCutSource.Play();
                break;
            case SFX.armDisappear:
                armDisappearSource.Play();
                break;
            case SFX.blockPush:
                blockPushSource.Play();
                break;
            case SFX.buttomPress:
                buttomPressSource.Play();
                break;
            case SFX.doorOpen:
                doorOpenSource.Play();
                break;
            case SFX.endingClap:
                endingClapSource.Play();
                break;
            case SFX.endingJingle:
                endingJingleSource.Play();
                break;
            case SFX.gameCompleteJingle:
                gameCompleteJingleSource.Play();
                break;
            case SFX.handMove:
                handMoveSource.Play();
                break;
            case SFX.handNotMove:
                handNotMoveSource.Play();
                break;
            case SFX.restart:
                restartSource.Play();
                break;
            case SFX.undo:
                undoSource.Play();
                break;
            case SFX.woosh:
                wooshSource.Play();
                break;
        }

    }

    /// <summary>
    /// Static, so any script can request a sound without a reference to this component.
    /// </summary>
    public static Action<SFX> PlaySFX;
}
