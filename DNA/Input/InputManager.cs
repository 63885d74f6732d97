/*
 * Turns gamepad states into per-update button presses for four players. InputManager.Update polls
 * each GameController, which reads its state, builds a set of every held button and keeps those
 * not held on the last poll as PressedButtons. The manager ORs those sets into ButtonsPressed. The
 * results stay the same until the next Update, so every screen that reads them in one update sees
 * the same presses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DNA.Input
{
    /// <summary>
    /// The buttons of one pad that are down in a state, or pressed since the last one.
    /// </summary>
    public struct ControllerButtons
    {
        readonly Buttons _buttons;

        public ControllerButtons(Buttons buttons)
        {
            _buttons = buttons;
        }

        public bool A { get { return (_buttons & Buttons.A) != 0; } }
        public bool Back { get { return (_buttons & Buttons.Back) != 0; } }
        public bool Start { get { return (_buttons & Buttons.Start) != 0; } }
        /// <summary>
        /// The D-pad or the left stick counts, so either moves a menu.
        /// </summary>
        public bool Up { get { return (_buttons & (Buttons.DPadUp | Buttons.LeftThumbstickUp)) != 0; } }
        public bool Down { get { return (_buttons & (Buttons.DPadDown | Buttons.LeftThumbstickDown)) != 0; } }

        internal static Buttons DownIn(GamePadState state)
        {
            // Starts empty and gains a flag for each button the state reports down.
            Buttons down = 0;
            foreach (Buttons b in Enum.GetValues<Buttons>())
            {
                if (state.IsButtonDown(b))
                {
                    down |= b;
                }
            }
            return down;
        }
    }

    public class GameController
    {
        public readonly PlayerIndex PlayerIndex;
        public GamePadState CurrentState;
        Buttons _down;

        /// <summary>
        /// Buttons down now that were up in the last update.
        /// </summary>
        public ControllerButtons PressedButtons;

        public GameController(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        internal Buttons Update()
        {
            CurrentState = Stubs.KeyboardController.GetState(PlayerIndex);
            Buttons down = ControllerButtons.DownIn(CurrentState);
            // A button held on both polls is not a press: with A held before and A and B held now,
            // only B is pressed.
            Buttons pressed = down & ~_down;
            // Saved for the next poll; a release and press that both fall between two polls are
            // not seen.
            _down = down;
            PressedButtons = new ControllerButtons(pressed);
            return pressed;
        }
    }

    public class InputManager
    {
        /// <summary>
        /// The order follows PlayerIndex, so Controllers[(int)player] gives that player's pad.
        /// </summary>
        public readonly GameController[] Controllers =
        {
            new GameController(PlayerIndex.One),
            new GameController(PlayerIndex.Two),
            new GameController(PlayerIndex.Three),
            new GameController(PlayerIndex.Four),
        };

        /// <summary>
        /// Buttons pressed this update on any controller.
        /// </summary>
        public ControllerButtons ButtonsPressed;

        public void Update()
        {
            Buttons any = 0;
            foreach (var controller in Controllers)
            {
                // Each controller has to be polled once per update for its own press detection,
                // and its new presses are added to the shared set.
                any |= controller.Update();
            }
            ButtonsPressed = new ControllerButtons(any);
        }
    }

    public class InputEventArgs : EventArgs
    {
        public InputEventArgs(InputManager inputManager)
        {
            InputManager = inputManager;
        }

        public InputManager InputManager { get; private set; }
    }

    public class ControllerInputEventArgs : EventArgs
    {
        public ControllerInputEventArgs(GameController controller)
        {
            Controller = controller;
        }

        public GameController Controller { get; private set; }
    }
}
