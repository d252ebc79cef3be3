/*
 * Quits the application, or restarts by wiping stored level progress, stopping the speedrun timer
 * and reloading the active scene from level 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuitGame : MonoBehaviour
{
    public void QuitTheGameAlready()
    {
        Application.Quit();
    }

    public void RestartTheGame()
    {
        PlayerPrefs.DeleteKey(LevelController.storedLevelPrefKey);
        SpeedRunner.StopTimer?.Invoke();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
