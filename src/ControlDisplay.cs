/*
 * Shows either the gamepad or the keyboard control prompt. It subscribes in Awake and unsubscribes
 * in OnDestroy, so it keeps listening while disabled, and Start applies the current input method
 * once.
 */
using UnityEngine;

public class ControlDisplay : MonoBehaviour
{
    [SerializeField] GameObject Gamepad;
    [SerializeField] GameObject Keyboard;

    private void OnControlInputChanged(){
        if(InputMethodController.PlayerUsingController){
            Gamepad.SetActive(true);
            Keyboard.SetActive(false);
        }else{
            Gamepad.SetActive(false);
            Keyboard.SetActive(true);
        }
    }

    private void Awake(){
        InputMethodController.ControlInputChanged += OnControlInputChanged;
    }

    private void OnDestroy(){
        InputMethodController.ControlInputChanged -= OnControlInputChanged;
    }

    private void Start()
    {
        OnControlInputChanged();
    }
}
