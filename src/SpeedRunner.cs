/*
 * Keeps a total run time across levels and shows it on screen only in speedrun mode. Speedrun mode
 * is marked by the presence of the "spdrn" PlayerPrefs key. Other scripts control the timer
 * through the static Start, Stop, Reset and Pause actions, which are bound to this instance while
 * it is enabled. Update adds frame time while the timer is running and not paused.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpeedRunner : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    private TMP_Text speedrunInfoText;

    [SerializeField]
    private TMP_Text toggleSpeedRunButtonText;
    [SerializeField]
    private TMP_Text toggleSpeedRunButtonTextWebGL;


    /// <summary>
    /// Mirrors whether the "spdrn" key exists. It is read in Start and updated by
    /// ToggleSpeedRunMode.
    /// </summary>
    static bool speedRunning;

    public static Action StartTimer;
    public static Action StopTimer;
    public static Action ResetTimer;
    /// <summary>
    /// Receives the pause menu's active state. True halts counting without stopping the run.
    /// </summary>
    public static Action<bool> PauseTimer;
    [HideInInspector]
    public static double totalRunTime;

    bool timerEnabled;

    /// <summary>
    /// Set by StartTimer when a level begins and cleared by StopTimer when it is completed.
    /// </summary>
    bool countUpRunTime;

    bool pauseTimer;

    void OnEnable()
    {
        StartTimer += OnStartTimer;
        StopTimer += OnStopTimer;
        ResetTimer += OnResetTimer;
        PauseTimer += OnPauseToggle;
    }

    void OnDisable()
    {
        StartTimer -= OnStartTimer;
        StopTimer -= OnStopTimer;
        ResetTimer -= OnResetTimer;
        PauseTimer -= OnPauseToggle;
    }

    void Start()
    {
        // Read on every scene load, so the reload triggered by ToggleSpeedRunMode picks up the new
        // mode.
        speedRunning = PlayerPrefs.HasKey("spdrn");

        // The total is static, so without this reset it would carry over from before the reload.
        OnResetTimer();

        toggleSpeedRunButtonText.text = speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
        toggleSpeedRunButtonTextWebGL.text = speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
        text.text = "";
        speedrunInfoText.text = speedRunning ? "progress not saved \n in speedrun mode" : "";
    }

    public void ToggleSpeedRunMode()
    {
        // Leaving the mode only removes the key and clears the time on screen, and play continues
        // in place. Entering it writes the key and reloads the scene, where LevelController
        // deletes saved progress and restarts at level 0.
        if(PlayerPrefs.HasKey("spdrn"))
        {
            PlayerPrefs.DeleteKey("spdrn");
            speedRunning = false;
            toggleSpeedRunButtonText.text = speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
            toggleSpeedRunButtonTextWebGL.text = speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
            speedrunInfoText.text = speedRunning ? "progress not saved \n in speedrun mode" : "";
            OnResetTimer();
        }
        else
        {
            OnResetTimer();

            speedRunning = true;
            toggleSpeedRunButtonText.text =speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
            toggleSpeedRunButtonTextWebGL.text = speedRunning ? "exit speedrun mode" : "speedrun mode \n (deletes progress)";
            speedrunInfoText.text = speedRunning ? "progress not saved \n in speedrun mode" : "";
            PlayerPrefs.SetString("spdrn", "_");
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        }
    }

    public void OnStartTimer()
    {
        countUpRunTime = true;
    }

    public void OnStopTimer()
    {
        countUpRunTime = false;
    }

    public void OnPauseToggle(bool setTo)
    {
        pauseTimer = setTo;
    }

    public void OnResetTimer()
    {
        totalRunTime = 0f;
        text.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        // Counting requires both a started level and a closed pause menu.
        if(countUpRunTime && !pauseTimer)
        {
            totalRunTime += Time.deltaTime;
            UpdateTimeText();
        }
    }

    void UpdateTimeText()
    {
        // Time still accumulates outside speedrun mode, but the label stays empty.
        if(!speedRunning)
            return;
        // Formats with two decimals. For example, 12.345 seconds is shown as "12.35".
        text.text = totalRunTime.ToString("f2");
    }
}
