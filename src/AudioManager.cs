/*
 * Fades the music down when a level completes and back up on two static unmute events, and lets
 * the player mute music and every sound effect with an input action. A shared mutedByPlayer flag
 * skips the fades while the player has muted. The input actions are built in Awake because
 * OnEnable, which Unity runs after it, enables and subscribes to them.
 */
using UnityEngine;
using UnityEngine.Audio;
using TMPro;
using DG.Tweening;
using UnityEngine.InputSystem;

public class AudioManager : MonoBehaviour
{
    private HandMovementInputActions inputActions;
    
    #region LifeCycle
    private void Awake(){
        inputActions = new HandMovementInputActions();
    }

    /// <summary>
    /// Every subscription here is undone in OnDisable, so a disabled manager reacts to neither
    /// input nor level events.
    /// </summary>
    private void OnEnable(){
        inputActions.Enable();
        inputActions.GameControl.MuteToggle.performed += OnMuteToggle;
        LevelController.LevelComplete += GameEndMute;
        Unmute += GameStartUnmute;
        EndJingleCompleteUnmute += GameStartUnmute;
    }

    private void OnDisable(){
        inputActions.Disable();
        inputActions.GameControl.MuteToggle.performed -= OnMuteToggle;
        LevelController.LevelComplete -= GameEndMute;
        Unmute -= GameStartUnmute;
        EndJingleCompleteUnmute -= GameStartUnmute;
    }

    private void GameEndMute(){
        if(!mutedByPlayer){
            // Tweens the music volume from its current value to 0.2 over one second.
            DOTween.To(()=> musicSource.volume, x=> musicSource.volume = x, .2f, 1);
        }
        
    }

    private void GameStartUnmute(){
        if(!mutedByPlayer){
            DOTween.To(()=> musicSource.volume, x=> musicSource.volume = x, 1, 1);
        }
        
    }
    #endregion

    #region actions
    public static System.Action Unmute;

    public static System.Action EndJingleCompleteUnmute;
    #endregion

    #region ui references
    [SerializeField] private TMP_Text muteText, muteTextTitleScreen;
    #endregion

    #region sources and mixers
    [SerializeField] private AudioSource[] sfx;
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioMixer musicMixer; 
    #endregion
    
    #region player input
    private bool mutedByPlayer = false; 

    private void OnMuteToggle(InputAction.CallbackContext ctx){
        mutedByPlayer = !mutedByPlayer;
        musicSource.mute = mutedByPlayer;
        foreach(AudioSource s in sfx){
            s.mute = mutedByPlayer;
        }
        // Both labels are read back from musicSource.mute, so they always match the new toggle
        // state.
        muteText.text = musicSource.mute ? "unmute: M" : "mute: M";
        muteTextTitleScreen.text = musicSource.mute ? "press M to unmute" : "press M to mute";
    }
    #endregion
}
