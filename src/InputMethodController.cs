/*
 * Tracks whether the player is using a keyboard or a gamepad, and broadcasts a change to any
 * listener. It uses the ControllerCheck actions of its own HandMovementInputActions instance. The
 * result is kept in static members, so other scripts can read PlayerUsingController and subscribe
 * to ControlInputChanged without holding a reference to this component.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputMethodController : MonoBehaviour
{
    HandMovementInputActions inputActions;
    /// <summary>
    /// Shared by every script. It is false until the first gamepad press, so keyboard is assumed at
    /// launch.
    /// </summary>
    public static bool PlayerUsingController;
    /// <summary>
    /// Fired only when the input method flips, plus once from Start. Repeated presses on the same
    /// device stay silent.
    /// </summary>
    public static Action ControlInputChanged;

    void Awake()
    {
        // Created in Awake because OnEnable runs after Awake and enables these actions and
        // subscribes to them.
        inputActions = new HandMovementInputActions();
    }

    void OnEnable()
    {
        inputActions.Enable();
        inputActions.ControllerCheck.Keyboard.performed += KeyboardUsed;
        inputActions.ControllerCheck.Gamepad.performed += GamepadUsed;
    }

    void OnDisable()
    {
        inputActions.Disable();
        inputActions.ControllerCheck.Keyboard.performed -= KeyboardUsed;
        inputActions.ControllerCheck.Gamepad.performed -= GamepadUsed;
    }

    void Start()
    {
        // Lets listeners set up their initial prompts for the default or leftover input method
        // before any key is pressed.
        ControlInputChanged?.Invoke();
    }

    /// <summary>
    /// Fires the event only on a gamepad-to-keyboard switch. For example, if PlayerUsingController
    /// is true, a key press sets it to false and invokes once. A second key press finds it already
    /// false and does nothing.
    /// </summary>
    void KeyboardUsed(InputAction.CallbackContext ctx)
    {
        bool didChange = false;

        if(PlayerUsingController)
        {
            didChange = true;
        }

        PlayerUsingController = false;

        if(didChange)
        {
            ControlInputChanged?.Invoke();
        }
    }

    void GamepadUsed(InputAction.CallbackContext ctx)
    {
        bool didChange = false;

        if(!PlayerUsingController)
        {
            didChange = true;
        }

        PlayerUsingController = true;

        if(didChange)
        {
            ControlInputChanged?.Invoke();
        }
    }
}
