using PetPumpkin;
using UnityEngine;

public class TimeKeeper : Singleton<TimeKeeper>
{
    private bool runTimer;
    private float currentTime;

    /// <summary>
    /// Resets the time and starts the timer
    /// </summary>
    public void StartTimer()
    {
        // Time is accumulated from frame deltas, so it is scaled by Time.timeScale and stops while
        // the timer is off.
        currentTime = 0;
        runTimer = true;
    }

    /// <summary>
    /// Returns the time
    /// </summary>
    /// <returns>time passed</returns>
    public float StopTimer()
    {
        runTimer = false;

        return currentTime;
    }


    // Update is called once per frame
    void Update()
    {
        if (runTimer)
        {
            currentTime += Time.deltaTime;
        }

    }
}
