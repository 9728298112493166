using UnityEngine.InputSystem;

namespace InputManager
{
    /// <summary>
    /// The project's input actions, in the form Unity generates from them: one Player map with Move
    /// (a Vector2 value) and the buttons Action and Escape.
    /// </summary>
    public class InputActions
    {
        public PlayerActions Player { get; } = new PlayerActions();

        public void Enable()
        {
            Player.Move.Enable();
            Player.Action.Enable();
            Player.Escape.Enable();
        }

        public void Disable()
        {
            Player.Move.Disable();
            Player.Action.Disable();
            Player.Escape.Disable();
        }

        public class PlayerActions
        {
            public InputAction Move { get; } = new InputAction("Move");
            public InputAction Action { get; } = new InputAction("Action");
            public InputAction Escape { get; } = new InputAction("Escape");
        }
    }
}
