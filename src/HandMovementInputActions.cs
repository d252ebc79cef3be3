/*
 * Builds the game's input actions in code as three action maps whose actions have keyboard and
 * gamepad bindings and are exposed as readonly fields. Each map's constructor creates its actions
 * through the Button and Direction helpers, which also record them in that map's private list.
 * Enable and Disable on a map therefore reach exactly the actions made through those helpers. The
 * outer Enable and Disable forward to the three maps.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity generates them from the input asset, written as plain C#.
/// Enable and Disable switch every map at once.
/// </summary>
public class HandMovementInputActions
{
    public readonly MovementActions Movement = new MovementActions();
    public readonly GameControlActions GameControl = new GameControlActions();
    public readonly ControllerCheckActions ControllerCheck = new ControllerCheckActions();

    public void Enable()
    {
        Movement.Enable();
        GameControl.Enable();
        ControllerCheck.Enable();
    }

    public void Disable()
    {
        Movement.Disable();
        GameControl.Disable();
        ControllerCheck.Disable();
    }

    public class ActionMap
    {
        /// <summary>
        /// Filled only by Button and Direction; an action created any other way would not be
        /// switched by Enable or Disable.
        /// </summary>
        private readonly List<InputAction> actions = new List<InputAction>();

        public void Enable()
        {
            actions.ForEach(action => action.Enable());
        }

        public void Disable()
        {
            actions.ForEach(action => action.Disable());
        }

        protected InputAction Button(string name, params string[] paths)
        {
            var action = new InputAction(name, InputActionType.Button);
            foreach (string path in paths)
            {
                action.AddBinding(path);
            }
            actions.Add(action);
            return action;
        }

        /// <summary>
        /// One Vector2 direction from four keys and a stick.
        /// </summary>
        protected InputAction Direction(string name, string up, string down, string left, string right, string stick)
        {
            var action = new InputAction(name, InputActionType.Value);
            // The keys and the stick are two separate composites on the same action, so either
            // source gives the direction; for example, W alone gives (0, 1).
            action.AddCompositeBinding("2DVector").With("Up", up).With("Down", down).With("Left", left).With("Right", right);
            action.AddCompositeBinding("2DVector").With("Up", stick + "/up").With("Down", stick + "/down").With("Left", stick + "/left").With("Right", stick + "/right");
            actions.Add(action);
            return action;
        }
    }

    public class MovementActions : ActionMap
    {
        public readonly InputAction LeftUp, LeftDown, LeftLeft, LeftRight, LeftMovement;
        public readonly InputAction RightUp, RightDown, RightLeft, RightRight, RightMovement;

        public MovementActions()
        {
            // The single-direction buttons share their bindings with the composite below, so
            // pressing W triggers both LeftUp and LeftMovement.
            LeftUp = Button("LeftUp", "<Keyboard>/w", "<Gamepad>/leftStick/up");
            LeftDown = Button("LeftDown", "<Keyboard>/s", "<Gamepad>/leftStick/down");
            LeftLeft = Button("LeftLeft", "<Keyboard>/a", "<Gamepad>/leftStick/left");
            LeftRight = Button("LeftRight", "<Keyboard>/d", "<Gamepad>/leftStick/right");
            LeftMovement = Direction("LeftMovement", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d", "<Gamepad>/leftStick");
            RightUp = Button("RightUp", "<Keyboard>/upArrow", "<Gamepad>/rightStick/up");
            RightDown = Button("RightDown", "<Keyboard>/downArrow", "<Gamepad>/rightStick/down");
            RightLeft = Button("RightLeft", "<Keyboard>/leftArrow", "<Gamepad>/rightStick/left");
            RightRight = Button("RightRight", "<Keyboard>/rightArrow", "<Gamepad>/rightStick/right");
            RightMovement = Direction("RightMovement", "<Keyboard>/upArrow", "<Keyboard>/downArrow", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow", "<Gamepad>/rightStick");
        }
    }

    public class GameControlActions : ActionMap
    {
        public readonly InputAction Accept, Menu, UndoMove, RestartLevel, OpenFullGameURL, MuteToggle, LevelOverview;

        public GameControlActions()
        {
            // Space, Enter or the south face button all trigger Accept.
            Accept = Button("Accept", "<Keyboard>/space", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
            Menu = Button("Menu", "<Keyboard>/escape", "<Gamepad>/start");
            UndoMove = Button("UndoMove", "<Keyboard>/z", "<Gamepad>/buttonWest");
            RestartLevel = Button("RestartLevel", "<Keyboard>/r", "<Gamepad>/buttonNorth");
            OpenFullGameURL = Button("OpenFullGameURL", "<Keyboard>/g");
            MuteToggle = Button("MuteToggle", "<Keyboard>/m");
            LevelOverview = Button("LevelOverview", "<Keyboard>/l");
        }
    }

    public class ControllerCheckActions : ActionMap
    {
        public readonly InputAction Keyboard, Gamepad;

        public ControllerCheckActions()
        {
            // The wildcard binds every control of the device, so any key or any gamepad control
            // triggers the matching action.
            Keyboard = Button("Keyboard", "<Keyboard>/*");
            Gamepad = Button("Gamepad", "<Gamepad>/*");
        }
    }
}
