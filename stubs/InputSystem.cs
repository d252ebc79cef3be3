// Stand-in for Unity's Input System: actions bound to control paths such as "<Keyboard>/w",
// pressed and released by StandIn.Host. A path ending in "/*" binds every control of that device.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
    }

    public class InputAction
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();

        private readonly List<(string path, object value)> bindings = new List<(string path, object value)>();
        private readonly HashSet<string> heldControls = new HashSet<string>();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// The name and type are the asset's; the stand-in reads neither.
        /// </summary>
        public InputAction(string name, InputActionType type)
        {
        }

        public void AddBinding(string path) => bindings.Add((path, 1f));

        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public void Enable()
        {
            if (!enabledActions.Contains(this))
            {
                enabledActions.Add(this);
            }
        }

        public void Disable()
        {
            enabledActions.Remove(this);
            heldControls.Clear();
        }

        /// <summary>
        /// Each enabled action bound to the control is started (when nothing of it was held yet) and performed.
        /// </summary>
        internal static void Press(string control)
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                var binding = action.bindings.FirstOrDefault(b => b.path == control || b.path.EndsWith("/*") && control.StartsWith(b.path.TrimEnd('*')));
                if (binding.path == null || !enabledActions.Contains(action))
                {
                    continue;
                }
                var context = new CallbackContext(binding.value);
                bool first = action.heldControls.Count == 0;
                action.heldControls.Add(control);
                if (first)
                {
                    Host.Run(() => action.started?.Invoke(context));
                }
                Host.Run(() => action.performed?.Invoke(context));
            }
        }

        /// <summary>
        /// An action is canceled when the last of its held controls is released.
        /// </summary>
        internal static void Release(string control)
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.heldControls.Remove(control) && action.heldControls.Count == 0)
                {
                    Host.Run(() => action.canceled?.Invoke(new CallbackContext(null)));
                }
            }
        }

        public readonly struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(object value) => this.value = value;

            public T ReadValue<T>() where T : struct => value is T typed ? typed : default;
        }

        /// <summary>
        /// A "2DVector" composite: each part binds a control to one unit direction.
        /// </summary>
        public readonly struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action) => this.action = action;

            public CompositeSyntax With(string part, string path)
            {
                Vector2 direction = part switch
                {
                    "Up" => Vector2.up,
                    "Down" => Vector2.down,
                    "Left" => Vector2.left,
                    _ => Vector2.right,
                };
                action.bindings.Add((path, direction));
                return this;
            }
        }
    }
}
