/*
 * Runs a stack of screens. A Screen raises events around input, update and draw, and a ScreenGroup
 * is itself a screen holding a list whose last entry is the top. Input goes only to the top screen
 * of each group, through any nested groups; update reaches every screen from bottom to top;
 * drawing starts at the lowest screen that the DrawBehind chain reaches. Group is set on push and
 * cleared on removal, which lets PopMe work and lets DeActivated fire for the screen that is
 * covered or leaves the top. SinglePlayerStartScreen takes its SelectedPlayer from the controller
 * that pressed Start.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DNA.Input;

namespace DNA.Drawing.UI
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(GameTime gameTime)
        {
            GameTime = gameTime;
        }

        public GameTime GameTime { get; private set; }
    }

    /// <summary>
    /// One screen of a ScreenGroup's stack. Only the top screen takes input; the screens under it are
    /// drawn only while it draws behind.
    /// </summary>
    public class Screen
    {
        /// <summary>
        /// When false, ProcessInput raises no input events for this screen.
        /// </summary>
        public bool AcceptInput;
        /// <summary>
        /// When true, the screen under this one is drawn first.
        /// </summary>
        public bool DrawBehind;
        /// <summary>
        /// Defaults to PlayerIndex.One, the first of the four controllers.
        /// </summary>
        public PlayerIndex SelectedPlayer;
        internal ScreenGroup Group;

        public event EventHandler<DrawEventArgs> BeforeDraw;
        public event EventHandler<DrawEventArgs> AfterDraw;
        public event EventHandler<UpdateEventArgs> Updating;
        public event EventHandler<InputEventArgs> ProcessingInput;
        public event EventHandler<ControllerInputEventArgs> ProcessingPlayerInput;
        public event EventHandler DeActivated;

        public Screen(bool acceptInput, bool drawBehind)
        {
            AcceptInput = acceptInput;
            DrawBehind = drawBehind;
        }

        /// <summary>
        /// Takes this screen off the stack it is on.
        /// </summary>
        public void PopMe()
        {
            // A screen on no stack ignores the call.
            if (Group != null)
            {
                Group.RemoveScreen(this);
            }
        }

        public virtual void ProcessInput(InputManager input)
        {
            if (!AcceptInput)
            {
                return;
            }
            if (ProcessingInput != null)
            {
                ProcessingInput(this, new InputEventArgs(input));
            }
            if (ProcessingPlayerInput != null)
            {
                // The enum value indexes the four-entry Controllers array.
                ProcessingPlayerInput(this, new ControllerInputEventArgs(input.Controllers[(int)SelectedPlayer]));
            }
        }

        public virtual void Update(DNAGame game, GameTime gameTime)
        {
            if (Updating != null)
            {
                Updating(this, new UpdateEventArgs(gameTime));
            }
        }

        public void Draw(GraphicsDevice device, GameTime gameTime)
        {
            // One argument object is shared by both events and OnDraw.
            var e = new DrawEventArgs(device, gameTime);
            if (BeforeDraw != null)
            {
                BeforeDraw(this, e);
            }
            OnDraw(e);
            if (AfterDraw != null)
            {
                AfterDraw(this, e);
            }
        }

        protected virtual void OnDraw(DrawEventArgs e)
        {
        }

        internal void OnDeActivated()
        {
            if (DeActivated != null)
            {
                DeActivated(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A stack of screens that is itself a screen: input goes to the top one, every one is updated,
    /// and the top one is drawn over those it lets draw behind it.
    /// </summary>
    public class ScreenGroup : Screen
    {
        readonly List<Screen> _screens = new List<Screen>();

        public ScreenGroup(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        public Screen CurrentScreen
        {
            get { return _screens.Count == 0 ? null : _screens[_screens.Count - 1]; }
        }

        public void PushScreen(Screen screen)
        {
            // The old top is read before the add so that it gets DeActivated; the pushed screen
            // gets no event of its own.
            Screen covered = CurrentScreen;
            _screens.Add(screen);
            screen.Group = this;
            if (covered != null)
            {
                covered.OnDeActivated();
            }
        }

        public Screen PopScreen()
        {
            Screen top = CurrentScreen;
            if (top != null)
            {
                RemoveScreen(top);
            }
            return top;
        }

        internal void RemoveScreen(Screen screen)
        {
            // Checked before removal: taking out a lower screen raises nothing, and a screen that
            // becomes top gets no event.
            bool wasTop = screen == CurrentScreen;
            _screens.Remove(screen);
            screen.Group = null;
            if (wasTop)
            {
                screen.OnDeActivated();
            }
        }

        public override void ProcessInput(InputManager input)
        {
            // The group's own events run first, then the top screen's; screens below it get no
            // input.
            base.ProcessInput(input);
            Screen top = CurrentScreen;
            if (top != null)
            {
                top.ProcessInput(input);
            }
        }

        public override void Update(DNAGame game, GameTime gameTime)
        {
            base.Update(game, gameTime);
            // A copy lets screens push or pop during Update; a screen popped in this pass still
            // updates if it was in the copy.
            foreach (Screen screen in _screens.ToArray())
            {
                screen.Update(game, gameTime);
            }
        }

        protected override void OnDraw(DrawEventArgs e)
        {
            // Walks down while each screen lets the one under it show. For [game, pause, dialog]
            // with only dialog drawing behind, this stops at pause and draws pause then dialog.
            // The bottom screen's flag is never read. An empty stack gives -1, and the clamp below
            // then draws nothing.
            int first = _screens.Count - 1;
            while (first > 0 && _screens[first].DrawBehind)
            {
                first--;
            }
            for (int i = Math.Max(first, 0); i < _screens.Count; i++)
            {
                _screens[i].Draw(e.Device, e.GameTime);
            }
        }
    }

    /// <summary>
    /// The game's top screen group, drawn over its background colour.
    /// </summary>
    public class ScreenManager : ScreenGroup
    {
        /// <summary>
        /// DNAGame.Draw clears to this colour before the screens are drawn.
        /// </summary>
        public Color BackgroundColor = Color.CornflowerBlue;

        public ScreenManager()
            : base(false)
        {
        }
    }

    /// <summary>
    /// Waits for Start on any controller: that controller becomes the SelectedPlayer. Back pops it.
    /// </summary>
    public class SinglePlayerStartScreen : Screen
    {
        public event EventHandler OnStartPressed;

        public SinglePlayerStartScreen(bool drawBehind)
            : base(true, drawBehind)
        {
        }

        public override void ProcessInput(InputManager input)
        {
            base.ProcessInput(input);
            // The lowest-numbered controller with a fresh Start press wins, and the return skips
            // the Back check.
            foreach (GameController controller in input.Controllers)
            {
                if (controller.PressedButtons.Start)
                {
                    SelectedPlayer = controller.PlayerIndex;
                    if (OnStartPressed != null)
                    {
                        OnStartPressed(this, EventArgs.Empty);
                    }
                    return;
                }
            }
            // Back on any controller pops the screen, but only in an update with no Start press.
            if (input.ButtonsPressed.Back)
            {
                PopMe();
            }
        }
    }
}
