// Stand-in for the Xbox controller: where no game pad is connected, player one's pad is read from the
// keyboard (Enter = Start, Escape = Back, A/B/X/Y keys = those buttons, arrow keys = DPad), so a window
// under Xvfb can be driven with xdotool. A test may hold buttons through TestButtons.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static class KeyboardController
    {
        /// <summary>
        /// Buttons a test holds down on player one's pad.
        /// </summary>
        public static Buttons TestButtons;

        static readonly Keys[] keys = { Keys.Enter, Keys.Escape, Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Up, Keys.Down, Keys.Left, Keys.Right };
        static readonly Buttons[] buttons = { Buttons.Start, Buttons.Back, Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState pad = GamePad.GetState(playerIndex);
            if (pad.IsConnected || playerIndex != PlayerIndex.One)
            {
                return pad;
            }

            KeyboardState keyboard = Keyboard.GetState();
            Buttons down = TestButtons;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keyboard.IsKeyDown(keys[i]))
                {
                    down |= buttons[i];
                }
            }
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, down);
        }
    }
}
