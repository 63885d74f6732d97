using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DNA.Audio;
using DNA.Drawing.UI;
using DNA.Input;

namespace DNA
{
    /// <summary>
    /// Base game: a screen stack drawn over BackgroundColor, the controllers read each update, the
    /// sound engine updated, and SecondaryLoad run once after LoadContent.
    /// </summary>
    public class DNAGame : Game
    {
        protected GraphicsDeviceManager Graphics;
        public SpriteBatch SpriteBatch;
        public ScreenManager ScreenManager = new ScreenManager();
        public InputManager InputManager = new InputManager();
        bool _secondaryLoaded;

        /// <summary>
        /// The console's 720p back buffer (ScreenModes.HD).
        /// </summary>
        public DNAGame()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = 1280;
            Graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Creates the game and runs it until it exits. The web address is the maker's site.
        /// </summary>
        public static void Run<T>(string webAddress) where T : DNAGame, new()
        {
            using (T game = new T())
            {
                game.Run();
            }
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        protected virtual void SecondaryLoad()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (!_secondaryLoaded)
            {
                _secondaryLoaded = true;
                SecondaryLoad();
            }
            InputManager.Update();
            ScreenManager.ProcessInput(InputManager);
            ScreenManager.Update(this, gameTime);
            SoundManager.Instance.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ScreenManager.BackgroundColor);
            ScreenManager.Draw(GraphicsDevice, gameTime);
            base.Draw(gameTime);
        }
    }

    public enum ScreenModes
    {
        /// <summary>1280x720</summary>
        HD
    }

    /// <summary>
    /// A DNAGame with a set screen mode and title, gamer services and the marketplace.
    /// </summary>
    public class TASGame : DNAGame
    {
        public TASGame(ScreenModes mode, string title)
        {
            Window.Title = title;
        }

        protected void StartGamerServices()
        {
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        public void ShowMarketPlace(PlayerIndex player)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(player);
        }
    }
}
