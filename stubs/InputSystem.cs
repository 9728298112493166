// Stand-in for Unity's Input System. There is no keyboard or gamepad here: Set plays the device's
// part and reaches every enabled action of that name.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private static readonly List<InputAction> actions = new List<InputAction>();
        private readonly string name;
        private bool enabled;
        private Vector2 value;

        public InputAction(string name)
        {
            this.name = name;
            actions.Add(this);
        }

        public event Action<CallbackContext> performed, canceled;

        public void Enable() => enabled = true;

        // A disabled action hears nothing and reads zero.
        public void Disable()
        {
            enabled = false;
            value = default;
        }

        public bool IsPressed() => value.magnitude > 0;

        public T ReadValue<T>() where T : struct => (T)(object)value;

        // A button is pressed with a non-zero value and released with zero. Performed comes on a
        // change to a non-zero value, canceled on the change back to zero.
        public static void Set(string name, Vector2 value)
        {
            foreach (var action in actions.ToArray())
            {
                if (!action.enabled || action.name != name || action.value.Equals(value)) continue;
                bool wasHeld = action.IsPressed();
                action.value = value;
                if (action.IsPressed()) action.performed?.Invoke(new CallbackContext(action));
                else if (wasHeld) action.canceled?.Invoke(new CallbackContext(action));
            }
        }

        public struct CallbackContext
        {
            private readonly InputAction action;

            internal CallbackContext(InputAction action) => this.action = action;

            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }
}
