/*
 * Shows a vertical menu of text buttons and turns the selected player's presses into selection
 * moves and picks. ProcessInput lets the base Screen raise its input events, then wraps the
 * selection on Up or Down and raises MenuItemSelected on A. OnDraw stacks the button texts by line
 * spacing around the centre of the title-safe area, with the selected one in its SelectedColor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DNA.Audio;
using DNA.Drawing.UI.Controls;
using DNA.Input;

namespace DNA.Drawing.UI
{
    public class SelectedControlArgs : EventArgs
    {
        public SelectedControlArgs(ButtonControl control)
        {
            Control = control;
        }

        public ButtonControl Control { get; private set; }
    }

    /// <summary>
    /// A column of buttons in the middle of the safe area. Up and down on the SelectedPlayer's
    /// controller move the selection, A picks the selected button.
    /// </summary>
    public class MenuScreen : Screen
    {
        public List<ButtonControl> Controls = new List<ButtonControl>();
        public int SelectedIndex;
        public string ClickSound;
        public string SelectSound;
        public event EventHandler<SelectedControlArgs> MenuItemSelected;
        SpriteBatch _spriteBatch;

        public MenuScreen(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        public override void ProcessInput(InputManager input)
        {
            // The base method returning early for AcceptInput false does not stop the menu
            // handling below.
            base.ProcessInput(input);
            // This return keeps the modulo and the indexing below from ever seeing a count of
            // zero.
            if (Controls.Count == 0)
            {
                return;
            }
            var pressed = input.Controllers[(int)SelectedPlayer].PressedButtons;
            // The clamp covers Controls having shrunk since the last update.
            SelectedIndex = Math.Min(SelectedIndex, Controls.Count - 1);
            if (pressed.Up || pressed.Down)
            {
                // Adding Count - 1 steps back without going negative: with 3 buttons at 0, Up
                // gives (0+2)%3 = 2. If Up and Down come together, Up wins.
                SelectedIndex = (SelectedIndex + (pressed.Up ? Controls.Count - 1 : 1)) % Controls.Count;
                PlaySound(SelectSound);
            }
            // A is read after the move, so Down and A in one update pick the newly selected
            // button.
            if (pressed.A)
            {
                PlaySound(ClickSound);
                if (MenuItemSelected != null)
                {
                    MenuItemSelected(this, new SelectedControlArgs(Controls[SelectedIndex]));
                }
            }
        }

        /// <summary>
        /// A null sound name plays nothing.
        /// </summary>
        static void PlaySound(string name)
        {
            if (name != null)
            {
                SoundManager.Instance.PlayInstance(name);
            }
        }

        protected override void OnDraw(DrawEventArgs e)
        {
            if (_spriteBatch == null)
            {
                // Made on the first draw, since the device only arrives through the draw
                // arguments.
                _spriteBatch = new SpriteBatch(e.Device);
            }
            Rectangle safe = e.Device.Viewport.TitleSafeArea;
            float height = 0;
            foreach (ButtonControl control in Controls)
            {
                height += control.Font.LineSpacing;
            }
            // Three buttons with spacing 40 total 120, so the first line starts 60 above the safe
            // centre.
            float y = safe.Center.Y - height / 2;
            _spriteBatch.Begin();
            for (int i = 0; i < Controls.Count; i++)
            {
                ButtonControl control = Controls[i];
                Vector2 size = control.Font.MeasureString(control.Text);
                // The clamp matches the one in ProcessInput, so a shrunk list still highlights its
                // last button.
                Color color = i == Math.Min(SelectedIndex, Controls.Count - 1) ? control.SelectedColor : control.Color;
                DrawingTools.DrawOutlinedText(_spriteBatch, control.Font, control.Text, new Vector2(safe.Center.X - size.X / 2, y), color, Color.Black, 2);
                y += control.Font.LineSpacing;
            }
            _spriteBatch.End();
        }
    }
}

namespace DNA.Drawing.UI.Controls
{
    public class ButtonControl
    {
        public int ID;
        public string Text;
        public SpriteFont Font;
        public Color Color = Color.White;
        public Color SelectedColor = Color.Yellow;

        public ButtonControl(string text, SpriteFont font)
        {
            Text = text;
            Font = font;
        }
    }
}
