/*
 * Runs the game flow from the title screen through each level to the end screen. One camera moves
 * between the level overview at x = -25, the play area at x = 0 and x = 25 after a win. The Accept
 * input drives progress. It is gated by canMoveToNextLevel, which becomes true only where a
 * continue prompt is shown. Each level is a prefab from levels, copied under levelScreen and
 * destroyed on the way to the next level or the overview. Completion arrives through the static
 * LevelComplete action. It stops the timers and, after delays scheduled with Invoke, saves
 * progress to PlayerPrefs and ticks that level's checkbox.
 */
using System;
using DG.Tweening;
using PetPumpkin;
using PetPumpkin.Reusables;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Created in Awake and enabled in OnEnable. Its Accept, Menu, OpenFullGameURL and
    /// LevelOverview callbacks are attached in Start.
    /// </summary>
    HandMovementInputActions inputActions;

    #region Public
    //Actions
    public static Action LevelComplete;

    /// <summary>
    /// Called from level overview to load any of the levelss
    /// </summary>
    public static Action<int> ForceLoadLevel;

    /// <summary>
    /// Whether or not player can move hands and undo / restart.
    /// </summary>
    public static bool controlsEnabled = false;
    /// <summary>
    /// True only while StartLevel rewinds the level's StepStack to its first snapshot, and false at
    /// every other moment.
    /// </summary>
    public static bool forceReset = false;
    /// <summary>
    /// Set true when a level starts and false when it completes. DoMenuToggle combines it with the
    /// absence of the "spdrn" key to decide whether the skip button can be pressed.
    /// </summary>
    public static bool skippingIsPossible = false;
    /// <summary>
    /// Toggled by ToggleInfoStuff. When true, StartLevel shows the controls panel and
    /// OnLevelCompleteDelay hides it again.
    /// </summary>
    public static bool controlsCurrentlyVisible = true;
    #endregion

    #region Inspector properties
    [SerializeField]
    private HideShowRectTransform titleScreen;
    [SerializeField]
    private HideShowRectTransform successScreen;
    [SerializeField]
    private HideShowRectTransform pressButtonToContinueText;
    [SerializeField]
    private TMP_Text pressButtonToContinueTextText;    
    [SerializeField]
    private HideShowRectTransform levelTextHideShow;
    [SerializeField]
    private HideShowRectTransform versionStringText;
    [SerializeField]
    private HideShowRectTransform[] controlTexts;
    [SerializeField]
    private HideShowRectTransform controlTextWrapper;

    [SerializeField]
    private Transform cameraTransform;

    [SerializeField]
    private StageCurtain stageCurtain;


    [SerializeField]
    private TMP_Text levelText;
    [SerializeField]
    private TMP_Text titleScreenTitle;

    [SerializeField]
    private TMP_Text fullScreenButtonText;
    [SerializeField]
    private TMP_Text fullScreenButtonTextWebGL;

    [SerializeField]
    private TMP_Text controlToggleButtonText;
    [SerializeField]
    private TMP_Text controlToggleButtonTextWebGL;
 
    [SerializeField]
    private GenericPauseMenuController pauseMenu;
    [SerializeField]
    private GameObject titleCredits;
    [SerializeField]
    private GameObject titleNewGameComingText;

    [SerializeField]
    private GameObject gameMadeForText;

    [SerializeField]
    private ParticleSystem gameWinAboveParticles;
    [SerializeField]
    private ParticleSystem gameWinExplosionParticles;

    [SerializeField]
    private Color noLengthRemainingTextColor;
    /// <summary>
    /// A static copy of the inspector colour, set in Awake, so other scripts can read it without a
    /// LevelController reference.
    /// </summary>
    public static Color noLengthRemainingColor;

    [SerializeField]
    public Level[] levels;
    [SerializeField]
    private LevelCheckbox[] levelCheckboxes;

    [SerializeField]
    private HideShowRectTransform levelOverviewController;

    [SerializeField]
    private LevelOverview levelOverview;

    /// <summary>
    /// PlayerPrefs key that holds the index of the next level to play. It is written as
    /// currentLevel + 1 after a win and deleted on restart or in speedrun mode.
    /// </summary>
    static public string storedLevelPrefKey = "currentLvl1";
    #endregion

    #region Local variables
    int screenWidth;
    int screenHeight;

    /// <summary>
    /// Shared index into levels, levelCheckboxes and levelOverview.levelPreviews, so all three must
    /// line up level by level.
    /// </summary>
    private int currentLevel;

    /// <summary>
    /// Gate for AcceptPressed. It is set only alongside a visible continue prompt (title, non-final
    /// win, replay) and cleared as soon as Accept is handled or a level starts.
    /// </summary>
    bool canMoveToNextLevel;
    /// <summary>
    /// Makes the first Accept after the title start the restored currentLevel instead of advancing
    /// past it.
    /// </summary>
    bool startingGame = true;
    #endregion

    /// <summary>
    /// The instantiated copy of the current level, which leaves the prefab in levels untouched.
    /// </summary>
    private GameObject currentLevelObject;

    [SerializeField]
    Transform levelScreen;

    [SerializeField]
    HideShowRectTransform levelSuccessScreen;

    #region Actions
    public static Action<bool> PauseToggle;
    #endregion

    void Awake()
    {
        inputActions = new HandMovementInputActions();
        // Copied here so the static colour is ready before any Start runs.
        noLengthRemainingColor = noLengthRemainingTextColor;
    }

    void OnEnable()
    {
        inputActions.Enable();
        ForceLoadLevel += OnForceLoadLevel;
    }

    void TurnOnParticles()
    {
        gameWinAboveParticles.Play();
        gameWinExplosionParticles.Play();
    }

    void TurnOffParticles()
    {
        gameWinAboveParticles.Stop();
    }

    void Start()
    {
        inputActions.GameControl.Accept.performed += AcceptPressed;
        inputActions.GameControl.Menu.performed += MenuToggle;
        inputActions.GameControl.OpenFullGameURL.performed += OpenFullGameURL;
        inputActions.GameControl.LevelOverview.performed += GoToLevelOverview;
        LevelComplete += OnLevelComplete;
        // The title appears only after the two-second curtain fade. Until then canMoveToNextLevel
        // stays false and Accept is ignored.
        stageCurtain.FadeOut(2f, () => ShowTitleScreen());

        // Captured before any toggle and reused by FullscreenToggle when it switches back to
        // exclusive fullscreen.
        screenHeight = Screen.currentResolution.height;
        screenWidth = Screen.currentResolution.width;

        // The label names the mode the button will switch to, not the current one.
        fullScreenButtonText.text = !Screen.fullScreen ? "Fullscreen Mode" : "Windowed Mode";
        fullScreenButtonTextWebGL.text = !Screen.fullScreen ? "Fullscreen Mode" : "Windowed Mode";
        // Chooses the starting level from saved progress before the player can press Accept.
        SetStartLevel();
    }

    void OpenFullGameURL(InputAction.CallbackContext ctx)
    {
        Application.OpenURL("https://game-studio.example/handshakes");
    }

    void OnDestroy()
    {
        inputActions.Disable();
        inputActions.GameControl.Accept.performed -= AcceptPressed;
        inputActions.GameControl.Menu.performed -= MenuToggle;
        ForceLoadLevel -= OnForceLoadLevel;
        LevelComplete -= OnLevelComplete;
        inputActions.GameControl.OpenFullGameURL.performed -= OpenFullGameURL;
        inputActions.GameControl.LevelOverview.performed -= GoToLevelOverview;
    }

    public void FullscreenToggle()
    {
        // Reads the current mode and switches to the other one. Fullscreen goes to a 1200 × 800
        // window, and windowed goes to exclusive fullscreen at the resolution stored in Start.
        var fullscreen = Screen.fullScreen;

        var width = fullscreen ? 1200 : screenWidth;
        var height = fullscreen ? 800 : screenHeight;

        fullScreenButtonText.text = fullscreen ? "Fullscreen Mode" : "Windowed Mode";
        fullScreenButtonTextWebGL.text = fullscreen ? "Fullscreen Mode" : "Windowed Mode";

        Screen.SetResolution(width, height, fullscreen ? FullScreenMode.Windowed : FullScreenMode.ExclusiveFullScreen);
    }

    #region Title Screen and Level Overview Screen
    void ShowTitleScreen()
    {
        titleScreen.Show();
        pressButtonToContinueTextText.text = "to start game";
        pressButtonToContinueText.Show();
        versionStringText.Show();
        canMoveToNextLevel = true;
    }

    void AcceptPressed(InputAction.CallbackContext ctx)
    {
        // Ignores Accept unless a continue prompt is up. This stops double presses from skipping
        // levels.
        if(!canMoveToNextLevel)
            return;

        canMoveToNextLevel = false;
        titleScreen.Hide();
        versionStringText.Show();

        // On the first press, the saved level loads directly. Afterwards, NextLevel removes the
        // finished level and advances, wrapping to 0 after the last one.
        if(startingGame)
        {
            StartLevel();
            startingGame = false;
            pressButtonToContinueText.Hide();
            TurnOffParticles();
        }
        else
        {
            NextLevel();
            TurnOffParticles();
        }
    }
    #endregion

    void MenuToggle(InputAction.CallbackContext ctx)
    {
        DoMenuToggle();
    }

    void DoMenuToggle()
    {
        // Flips the pause menu. The timer and the PauseToggle listeners receive the menu's new
        // active state, so true means paused.
        pauseMenu.gameObject.SetActive(!pauseMenu.gameObject.activeSelf);
        // The skip button works only while a level is in progress and speedrun mode is off.
        GenericPauseMenuController.SetSkipButtonInteractible?.Invoke(skippingIsPossible && !PlayerPrefs.HasKey("spdrn"));
        SpeedRunner.PauseTimer?.Invoke(pauseMenu.gameObject.activeSelf);
        PauseToggle?.Invoke(pauseMenu.gameObject.activeSelf);
    }

    void GoToLevelOverview(InputAction.CallbackContext ctx)
    {
        titleScreen.Hide();
        levelOverviewController.Show();
        // Slides to the overview first. The level is destroyed only once the camera has left it,
        // and the preview for currentLevel is then selected so keyboard or gamepad navigation
        // starts on the level just played.
        cameraTransform.DOMoveX(-25f, 1f).
        OnComplete(
            () =>
            {
                RemoveCurrentLevel();
                EventSystem.current.SetSelectedGameObject(levelOverview.levelPreviews[currentLevel].gameObject);
            }
        );
    }

    void OnForceLoadLevel(int lvlNumber)
    {
        //Trick level overview into thinking it has the test as the selected button so the keyboard input is deselected.
        EventSystem.current.SetSelectedGameObject(null);

        // Jumps straight to the chosen index. No RemoveCurrentLevel call is made here, because
        // GoToLevelOverview already destroyed the level.
        currentLevel = lvlNumber;
        levelOverviewController.Hide();
        StartLevel();
    }


    void DebugNextLevel(InputAction.CallbackContext ctx)
    {
        //Just for testing
        NextLevel();
    }

    void DebugPrevLevel(InputAction.CallbackContext ctx)
    {
        PrevLevel();
    }

    void RemoveCurrentLevel()
    {
        // The null check covers the title screen, where no level has been instantiated yet.
        if(currentLevelObject != null)
        {
            Destroy(currentLevelObject);
        }
    }

    void LoadCurrentLevel()
    {
        // Uses currentLevel as an index, so it must already hold a valid index into levels.
        currentLevelObject = Instantiate(levels[currentLevel].gameObject, levelScreen);
    }
    
    void NextLevel()
    {
        RemoveCurrentLevel();
        // Wraps after the last level. With 5 levels, index 4 becomes 5, which equals
        // levels.Length, so it resets to 0.
        ++currentLevel;
        if(currentLevel == levels.Length)
        {
            currentLevel = 0;
        }
        StartLevel();
    }

    void StartLevel()
    {
        AudioManager.Unmute?.Invoke();
        // Blocks Accept for the whole time the level is being played.
        canMoveToNextLevel = false;

        LoadCurrentLevel();
        forceReset = true; //Clears out lingering undos. 
        levels[currentLevel].GetComponent<StepStack>().GoBackToFirstSnapshot();
        forceReset = false;

        UpdateLvlText();

        SoundEffects.PlaySFX?.Invoke(SFX.woosh);
        // Moves the camera to x = 0, where levelScreen shows the new level.
        cameraTransform.DOMoveX(0f, 1f).OnComplete(
            () =>
            {
            }
        );
        successScreen.Hide();
        pressButtonToContinueText.Hide();
        controlsEnabled = true;
        SpeedRunner.StartTimer?.Invoke();
        // TimeKeeper times each level separately, while SpeedRunner above keeps a running total
        // across levels.
        TimeKeeper.Instance.StartTimer();

        if(controlsCurrentlyVisible)
        {
            ShowInfoStuff();
        }

        levelTextHideShow.Show();

        skippingIsPossible = true;
        GenericPauseMenuController.SetSkipButtonInteractible?.Invoke(!PlayerPrefs.HasKey("spdrn"));
    }

    void UpdateLvlText()
    {
        // Shows the zero-based index. For example, the first level reads "0 - " followed by its
        // levelName.
        levelText.text =currentLevel.ToString() + " - " + levels[currentLevel].levelName;
    }

    /// <summary>
    /// Not used in final version, but can come in handy for debug reasons.
    /// </summary>
    void PrevLevel()
    {
        levels[currentLevel].gameObject.SetActive(false);
        // Wraps backwards. From index 0 it goes to levels.Length - 1.
        --currentLevel;
        if(currentLevel < 0)
        {
            currentLevel = levels.Length - 1;
        }
        StartLevel();
    }

    #region Level Success
    void OnLevelComplete()
    {
        gameWinExplosionParticles.Play();
        skippingIsPossible = false;
        GenericPauseMenuController.SetSkipButtonInteractible?.Invoke(false);
        TimeKeeper.Instance.StopTimer();
        // Freezing controls first stops moves during the one-second pause before the win sequence.
        controlsEnabled = false;
        SpeedRunner.StopTimer?.Invoke();
        // Invoke finds the method by its string name, so renaming OnLevelCompleteDelay requires
        // changing this string too.
        Invoke("OnLevelCompleteDelay", 1f);
    }

    public void ToggleInfoStuff()
    {
        // The button text always names the action the next click will perform.
        if(controlsCurrentlyVisible)
        {
            controlsCurrentlyVisible = false;
            controlToggleButtonText.text = "Show Controls";
            controlToggleButtonTextWebGL.text = "Show Controls";
            HideInfoStuff();
        }
        else
        {
            controlsCurrentlyVisible = true;
            controlToggleButtonText.text = "Hide Controls";
            controlToggleButtonTextWebGL.text = "Hide Controls";
            ShowInfoStuff();
        }
    }

    public void HideInfoStuff()
    {
        controlTextWrapper.Hide();
    }

    public void ShowInfoStuff()
    {
        controlTextWrapper.Show();
    }

    void OnLevelCompleteDelay()
    {
        if(controlsCurrentlyVisible)
        {
            HideInfoStuff();
        }
        levelTextHideShow.Hide();
        SoundEffects.PlaySFX?.Invoke(SFX.woosh);
        // Slides to x = 25 while the success screen is shown.
        cameraTransform.DOMoveX(25f, 1f);
       
        // Non-final levels get the short jingle and a music restore half a second later. The last
        // level plays the game-complete jingle instead.
        if(currentLevel != levels.Length - 1)
        {
            SoundEffects.PlaySFX?.Invoke(SFX.endingJingle);
            Invoke("EndJingleUnquietMusic", 0.5f);
        }
        else
        {
            SoundEffects.PlaySFX?.Invoke(SFX.gameCompleteJingle);
        }
        successScreen.Show(() =>
        {
            // Runs once the success screen has finished showing. Only a non-final level offers a
            // continue prompt here. The final level instead ends through its checkbox callback.
            if(currentLevel != levels.Length - 1)
            {
                pressButtonToContinueTextText.text = "to start next level";
                pressButtonToContinueText.Show();
                canMoveToNextLevel = true;
                // Saves the next level's index. For example, finishing level 2 stores 3, so a
                // relaunch resumes at level 3 with checkboxes 0 to 2 ticked.
                PlayerPrefs.SetInt(storedLevelPrefKey, currentLevel+1);
            }

            if(currentLevel == levels.Length - 1)
            {
                // For the last of 5 levels this stores 5. SetStartLevel treats that as finished,
                // because 5 + 1 > 5 checkboxes, and resets to level 0.
                PlayerPrefs.SetInt(storedLevelPrefKey, currentLevel+1);
                levelCheckboxes[currentLevel].AddTick(() => 
                {
                    // The tick callback fires one second after its 0.5-second fade, so the end
                    // screen follows roughly 3.5 seconds after the tick starts.
                    Invoke("CompletedAllLevels", 2f);
                });
            }
            else
            {
                levelCheckboxes[currentLevel].AddTick(() => 
                {
                });               
            }
        });
    }

     void EndJingleUnquietMusic()
     {
         AudioManager.EndJingleCompleteUnmute?.Invoke();
     }
    #endregion

    #region Game Complete
    void CompletedAllLevels()
    {
        successScreen.Hide();

        // Reuses the title screen as the end screen by swapping its title and credit texts before
        // showing it.
        titleScreenTitle.text = "thanks for playing!";
        titleCredits.SetActive(false);
        gameMadeForText.SetActive(false);
        titleNewGameComingText.SetActive(true);


        TurnOnParticles();

        titleScreen.Show();

        AudioManager.Unmute?.Invoke();

        // Accept stays blocked for five seconds so the end screen cannot be skipped at once.
        Invoke("AllowPlayerToRestartGameTimer", 5f);
    }

    void AllowPlayerToRestartGameTimer()
    {
        pressButtonToContinueTextText.text = "to replay game";
        pressButtonToContinueText.Show();
        // startingGame is already false here, so the next Accept goes through NextLevel. NextLevel
        // destroys the last level and wraps the index to 0.
        canMoveToNextLevel = true;
        foreach(LevelCheckbox checkbox in levelCheckboxes)
        {
            checkbox.RemoveTick();
        }
    }
    #endregion

    #region Start new at selected level
    /// <summary>
    /// Will load into the currently stored level (allowing the player to continue where they left off).
    /// </summary>
    void SetStartLevel()
    {
        // Speedrun mode discards saved progress, so every run starts from level 0.
        if(PlayerPrefs.HasKey("spdrn"))
        {
            PlayerPrefs.DeleteKey(storedLevelPrefKey);
        }
        // GetInt returns 0 when the key is missing, so a first launch starts at level 0.
        currentLevel = PlayerPrefs.GetInt(storedLevelPrefKey);

        // If we're done with the last level, we want to restart and wipe our memory of level progress.
        if(currentLevel + 1 > levelCheckboxes.Length)
        {
            // The bound is levelCheckboxes.Length, so this check relies on there being one
            // checkbox per level.
            currentLevel = 0;
            PlayerPrefs.DeleteKey(storedLevelPrefKey);
        }
        // Pre-ticks every level below the resume point. For example, a stored 3 ticks checkboxes
        // 0, 1 and 2.
        for(int i = 0; i < currentLevel; ++i)
        {
            levelCheckboxes[i].AddTick(() => {});
        }
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Skip to the completion state of the level. For troubleshooting really hard levels / levelMaking in case someone else really wants to skip to the end (I'm not judging).
    /// </summary>
    public void SkipLevel()
    {
        // Called from the pause menu. The toggle first closes the menu and unpauses the timers,
        // and then the level completes exactly as if it had been won.
        DoMenuToggle();
        OnLevelComplete();
    }
    #endregion
}
