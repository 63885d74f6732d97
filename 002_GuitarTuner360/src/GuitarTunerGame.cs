/*
 * Runs a guitar tuner as a stack of screens: a start screen, then a main menu, then an in-game
 * overlay, all above a play screen that draws the tuner. Choosing Play or Demo in the menu builds
 * a DSP chain fed by either the player's headset microphone or a preloaded WAV sample, and pushes
 * the overlay. Every frame the play screen reads the analyzer's strongest frequency to place the
 * needle and label the note. Three shared flags coordinate the draw and input handlers: ShowTuner
 * for the tuner, ShowUI for the overlay text, and DemoMode for the prompts and the trial-mode
 * limits. The draw handlers rely on textures and fonts assigned in SecondaryLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DNA;
using DNA.Audio;
using DNA.Drawing;
using DNA.Drawing.UI;
using System.IO;
using DNA.Drawing.UI.Controls;
using Microsoft.Xna.Framework.GamerServices;
using DNA.Audio.SignalProcessing.Processors;
using DNA.Audio.SignalProcessing;

namespace GuitarTuner360
{
    /// <summary>
    /// Uses the screen manager as a two-level stack: playScreen at the bottom, and UIGroup above it
    /// holding the navigable screens.
    /// </summary>
    public class GuitarTunerGame : TASGame
    {
        /// <summary>
        /// Starts gamer services at construction, because sign-in, headset lookup and Guide message
        /// boxes are all used later.
        /// </summary>
        public GuitarTunerGame()
            : base(ScreenModes.HD, "Guitar Tuner 360")
        {
            //Init gamer services
            base.StartGamerServices();
        }

        #region Members

        #region Screens

        /// <summary>
        /// playScreen does no work of its own here beyond its AfterDraw handler, which paints the
        /// tuner while ShowTuner is true.
        /// </summary>
        Screen playScreen = new Screen(false, false);
        SinglePlayerStartScreen StartScreen = new SinglePlayerStartScreen(false);
        Screen inGameUIScreen = new Screen(true, false);
        Screen AdScreen = new Screen(true, false);

        /// <summary>
        /// From bottom to top, UIGroup ends up holding AdScreen, then StartScreen, then _mainMenu,
        /// then inGameUIScreen as the user moves forward.
        /// </summary>
        ScreenGroup UIGroup = new ScreenGroup(true);

        MenuScreen _mainMenu = new MenuScreen(false);

        #endregion

        #region Signal Processing

        /// <summary>
        /// Both are rebuilt on every StartDSP call, and RenderTuner reads _anaylize each frame once
        /// the tuner is shown.
        /// </summary>
        DSP _dsp;
        AnaylzeProcessor _anaylize;

        MicInputProcessor _micProc;
        SourceDataProcessor _sourceProc;
        /// <summary>
        /// Created once and reused, so the same delegate instance that was added to a
        /// MicInputProcessor can later be removed from it.
        /// </summary>
        EventHandler micDisconnectHandler;

        /// <summary>
        /// Needle angle in radians from the previous frame, which is averaged with the new angle to
        /// smooth the needle.
        /// </summary>
        float _lastAngle;

        #endregion

        #region Textures

        Texture2D _logoTexture;
        Texture2D _tunerImage;
        Texture2D _needleImage;
        Texture2D _backGroundImage;
        Texture2D _advertImage;


        #endregion

        #region Fonts

        SpriteFont _menuFont;
        SpriteFont _bigFont;
        SpriteFont _smallFont;

        #endregion

        ButtonControl startControl;
        ButtonControl demoControl;
        ButtonControl purchaseControl;

        /// <summary>
        /// Decoded once in SecondaryLoad and fed to a new SourceDataProcessor each time Demo is
        /// chosen.
        /// </summary>
        PCMData _sampleAudio;

        /// <summary>
        /// Starts as a default Tone and is reset to one whenever no frequency has been heard for
        /// more than 10 frames.
        /// </summary>
        DNA.Multimedia.Audio.Tone _lastTone = new DNA.Multimedia.Audio.Tone();


        /// <summary>
        /// When true, the source is the recorded sample, an output processor is added, and the
        /// trial limits are skipped.
        /// </summary>
        bool DemoMode = false;

        /// <summary>
        /// Toggled with Start in the full version and forced back to true by StartDSP.
        /// </summary>
        bool ShowUI = true;
        bool ShowTuner = false;

        #endregion

        #region InitBlock

        /// <summary>
        /// Draws the background scaled to the current resolution and centred in the title-safe
        /// area, with a prompt below it.
        /// </summary>
        void StartScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            #region Get Texture Positions

            var viewPort = e.Device.Viewport;
            var size = viewPort.TitleSafeArea;
            // Art is sized for 1080 lines, so at 720p DrawScale is 720 / 1080 ≈ 0.667 and a
            // 1200-pixel-wide image is drawn 800 pixels wide.
            float DrawScale = e.Device.Viewport.Height / 1080f;
            int gap = _menuFont.LineSpacing;

            #endregion

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.None, RasterizerState.CullNone);

            var width = _backGroundImage.Width * DrawScale;
            var height = _backGroundImage.Height * DrawScale;

            SpriteBatch.Draw(_backGroundImage,
                new Rectangle((int)(size.Center.X - width / 2f), (int)(size.Center.Y - height / 2f), (int)width, (int)height), Color.White);


            #region Draw Start Message


            string StartMessage = "Press Start";
            Vector2 startSize = _menuFont.MeasureString(StartMessage);
            // Centred across the full viewport width, with its top one line spacing above the
            // title-safe bottom edge.
            DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, StartMessage, new Vector2((viewPort.Width - startSize.X) / 2f, size.Bottom - gap), Color.Yellow, Color.Black, 2);

            #endregion

            SpriteBatch.End();
        }

        /// <summary>
        /// Wires the screen event handlers, then builds the initial stack, leaving StartScreen on
        /// top of UIGroup.
        /// </summary>
        protected override void Initialize()
        {

            //Set the backgorund
            ScreenManager.BackgroundColor = Color.White;

            //Set UI events:
            inGameUIScreen.ProcessingPlayerInput += new EventHandler<DNA.Input.ControllerInputEventArgs>(inGameUI_ProcessingPlayerInput);
            inGameUIScreen.BeforeDraw += new EventHandler<DrawEventArgs>(inGameUIScreen_BeforeDraw);
            playScreen.AfterDraw += new EventHandler<DrawEventArgs>(playScreen_AfterDraw);
            StartScreen.BeforeDraw += new EventHandler<DrawEventArgs>(StartScreen_BeforeDraw);
            StartScreen.OnStartPressed += new EventHandler(StartScreen_OnStartPressed);

            AdScreen.BeforeDraw += new EventHandler<DrawEventArgs>(AdScreen_BeforeDraw);
            AdScreen.ProcessingInput += new EventHandler<DNA.Input.InputEventArgs>(AdScreen_ProcessingInput);


            // playScreen goes in first so that UIGroup and its screens sit above it.
            ScreenManager.PushScreen(playScreen);
            ScreenManager.PushScreen(UIGroup);

            UIGroup.PushScreen(AdScreen);
            UIGroup.PushScreen(StartScreen);

            //Listen for players signing out so we can stop tuning
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);


            Microphone init = Microphone.Default;

            base.Initialize();
        }


        #endregion

        #region DrawRegion

        /// <summary>
        /// Draws the tuner only while ShowTuner is set, which happens just before a DSP chain with
        /// its analyzer is started.
        /// </summary>
        void playScreen_AfterDraw(object sender, DrawEventArgs e)
        {
            if (ShowTuner)
            {
                RenderTuner(e.Device);
            }
        }
        /// <summary>
        /// Reacts only when the player who pressed Start signs out and a DSP has been created; it
        /// stops processing and unwinds UIGroup back to the ad or start screen.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (e.Gamer.PlayerIndex == StartScreen.SelectedPlayer && _dsp != null)
            {
                ShowTuner = false;
                _dsp.Stop();

                // Pops the overlay and the menu until one of the two entry screens is on top.
                while (UIGroup.CurrentScreen != AdScreen && UIGroup.CurrentScreen != StartScreen)
                {
                    UIGroup.PopScreen();
                }
            }
        }


        /// <summary>
        /// On the ad screen, Start quits the game and Back returns to the start screen. Both checks
        /// run, so a frame with both pressed does both.
        /// </summary>
        void AdScreen_ProcessingInput(object sender, DNA.Input.InputEventArgs e)
        {
            var input = e.InputManager.ButtonsPressed;
            if (input.Start)
            {
                base.Exit();
            }

            if (e.InputManager.ButtonsPressed.Back)
            {
                UIGroup.PushScreen(StartScreen);
            }
        }


        /// <summary>
        /// Stretches the advert image to fill the title-safe rectangle.
        /// </summary>
        void AdScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            var device = e.Device;
            var viewPort = device.Viewport;
            var size = viewPort.TitleSafeArea;

            SpriteBatch.Begin();

            SpriteBatch.Draw(_advertImage, size, Color.White);


            SpriteBatch.End();

        }

        #endregion

        #region UI

        /// <summary>
        /// The overlay screen stays on the stack while ShowUI is false; only its drawing is
        /// skipped, and its input handling continues.
        /// </summary>
        private void inGameUIScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            if (ShowUI)
            {
                this.DrawInGameUI(e.Device);
            }
        }
        #endregion

        #region LoadRegion

        /// <summary>
        /// Loads the named sound bank, which supplies the Click and Intro sounds used by the menu
        /// and the handlers.
        /// </summary>
        protected override void LoadContent()
        {
            DNA.Audio.SoundManager.Instance.Load("Sounds");

            base.LoadContent();
        }

        /// <summary>
        /// Loads the textures and the resolution-specific fonts, builds the main menu, and decodes
        /// the demo WAV.
        /// </summary>
        protected override void SecondaryLoad()
        {
            DNA.Drawing.ControllerImages.Load(base.Content);

            _tunerImage = base.Content.Load<Texture2D>("Tuner");
            _needleImage = base.Content.Load<Texture2D>("Needle");
            _backGroundImage = base.Content.Load<Texture2D>("Background");
            _advertImage = base.Content.Load<Texture2D>("Advert");

            _logoTexture = base.Content.Load<Texture2D>("Logo");

            string fontFolder = "720\\Fonts\\";
            // Only a back buffer exactly 1080 lines tall gets the 1080 fonts; every other height
            // uses the 720 set.
            if (base.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080)
            {
                fontFolder = "1080\\Fonts\\";
            }

            _bigFont = base.Content.Load<SpriteFont>(fontFolder + "BigFont");
            _menuFont = base.Content.Load<SpriteFont>(fontFolder + "MenuFont");
            _smallFont = base.Content.Load<SpriteFont>(fontFolder + "SmallFont");


            // Button IDs are cast to MainMenuItems when selected.
            startControl = new ButtonControl("Start", _menuFont);
            // Each button's ID is the MainMenuItems value that _mainMenu_MenuItemSelected switches
            // on.
            startControl.ID = (int)MainMenuItems.Play;
            startControl.Color = Color.Yellow;
            startControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(startControl);

            _mainMenu.ClickSound = "Click";
            _mainMenu.SelectSound = "Click";


            demoControl = new ButtonControl("Play Demo", _menuFont);

            demoControl.ID = (int)MainMenuItems.Demo;
            demoControl.Color = Color.Yellow;
            demoControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(demoControl);
            
            // Kept in a field so _mainMenu_BeforeDraw can remove it once the game is no longer in
            // trial mode.
            purchaseControl = new ButtonControl("Purchase", _menuFont);

            purchaseControl.ID = (int)MainMenuItems.Purchase;
            purchaseControl.Color = Color.Yellow;
            purchaseControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(purchaseControl);



            

            ButtonControl exitControl = new ButtonControl("Exit", _menuFont);
            exitControl.ID = (int)MainMenuItems.Exit;
            exitControl.Color = Color.Yellow;
            exitControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add(exitControl);


            // All four menu events are hooked, but only selection and drawing carry logic.
            _mainMenu.MenuItemSelected += new EventHandler<DNA.Drawing.UI.SelectedControlArgs>(_mainMenu_MenuItemSelected);
            _mainMenu.Updating += new EventHandler<UpdateEventArgs>(_mainMenu_Updating);
            _mainMenu.BeforeDraw += new EventHandler<DrawEventArgs>(_mainMenu_BeforeDraw);
            _mainMenu.DeActivated += new EventHandler(_mainMenu_DeActivated);


            DNA.Audio.SoundManager.Instance.PlayInstance("Intro");

            // The sample is read from the title container and parsed into PCM data; the stream is
            // disposed right after parsing.
            using (Stream fs = TitleContainer.OpenStream("Content\\Sample.wav"))
            {
                _sampleAudio = PCMData.LoadWav(fs);
            }



            base.SecondaryLoad();
        }


        #endregion

        #region MainMenu


        void _mainMenu_DeActivated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs every frame the menu draws, so it also serves as the place where the menu reacts to
        /// trial status and headset presence.
        /// </summary>
        void _mainMenu_BeforeDraw(object sender, DrawEventArgs e)
        {

            // Setting the field to null afterwards makes the removal happen only once.
            if (!Guide.IsTrialMode && purchaseControl != null)
            {
                _mainMenu.Controls.Remove(purchaseControl);
                purchaseControl = null;
            }


            var device = e.Device;
            var viewPort = device.Viewport;
            var size = viewPort.TitleSafeArea;

            // The headset is looked up every frame, so plugging it in or pulling it out changes
            // the Start button colour and the prompt right away.
            var mic = GetMic(_mainMenu.SelectedPlayer);

            SpriteBatch.Begin();
            int gap = _menuFont.LineSpacing;


            #region Draw Logo


            float DrawScale = e.Device.Viewport.Height / 1080f;

            var width = _logoTexture.Width * DrawScale;
            var height = _logoTexture.Height * DrawScale;

            SpriteBatch.Draw(_logoTexture,
                new Rectangle((int)(size.Center.X - width / 2f), size.Top, (int)width, (int)height), Color.White);

            #endregion

            #region Draw Mic Info

            // With no headset, the Start button is greyed and a prompt is drawn at the bottom of
            // the title-safe area. Selecting Start is still handled in _mainMenu_MenuItemSelected,
            // which shows a message box.
            if (mic == null)
            {
                startControl.Color = Color.Gray;

                string micInfo = "Plug in your headset Mic Now";
                Vector2 sizeMic = _menuFont.MeasureString(micInfo);

                DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, micInfo, new Vector2(size.Center.X - sizeMic.X / 2f, size.Bottom - sizeMic.Y), Color.Red, Color.Black, 2);
            }
            else
            {
                startControl.Color = Color.Yellow;
            }
            #endregion


            SpriteBatch.End();
        }

        /// <summary>
        /// Returns the first microphone that belongs to the signed-in gamer's headset. It returns
        /// null if the player is not signed in, if no microphone matches, or if the matching one
        /// reports it is not connected.
        /// </summary>
        private static Microphone GetMic(PlayerIndex playerIndex)
        {
            var sG = SignedInGamer.SignedInGamers[playerIndex];
            if (sG == null)
            {
                return null;
            }
            foreach (var m in Microphone.All)
            {
                if (sG.IsHeadset(m))
                {
                    try
                    {
                        // Reading State throws NoMicrophoneConnectedException when the device is
                        // not connected; the read is used only as that check.
                        var x = m.State;
                        return m;
                    }
                    catch (NoMicrophoneConnectedException)
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        void _mainMenu_Updating(object sender, UpdateEventArgs e)
        {
        }

        #endregion

        #region In Game UI

        /// <summary>
        /// Builds a fresh chain: the given input processor first, then a RawToRealProcessorGroup
        /// that holds the analyzer. It then starts the chain and pushes the overlay for the
        /// selected player.
        /// </summary>
        private void StartDSP(SignalProcessor<byte[]> inputProc)
        {
            //Setup DSP
            _dsp = new DSP();
            _anaylize = new AnaylzeProcessor();

            // The analyzer is placed inside this group rather than directly in the DSP, so it
            // receives the group's output instead of the raw byte input.
            RawToRealProcessorGroup r2rGroup = new RawToRealProcessorGroup();

            _dsp.Processors.Add(inputProc);
            r2rGroup.Add(_anaylize);
            _dsp.Processors.Add(r2rGroup);

            // Resets any Hide UI toggle left over from an earlier session.
            ShowUI = true;

            // Only the demo appends an output processor, after the analysis group.
            if (DemoMode)
            {
                _outPut = new OutputProcessor();
                _outPut.WaitForOutput = true;
                _dsp.Processors.Add(_outPut);
            }


            try
            {
                // If the microphone is gone at start, the tuner is hidden and the in-game UI is
                // not pushed, so the menu stays on top.
                _dsp.Start();
            }
            catch (NoMicrophoneConnectedException)
            {
                ShowTuner = false;
                return;
            }


            // Reached only after a successful start, so Back on the overlay always has a running
            // DSP to stop.
            inGameUIScreen.SelectedPlayer = StartScreen.SelectedPlayer;
            UIGroup.PushScreen(inGameUIScreen);

        }

        /// <summary>
        /// Shows a Yes/No box for the player who pressed Start. Only Yes, index 0, opens the
        /// marketplace; No and a dismissed box, which returns null, do nothing.
        /// </summary>
        void ShowPurchaseWarning()
        {
            var player = StartScreen.SelectedPlayer;
            string title = "Full Mode Only";
            string Text = "This feature is only available in the full mode. Would you like to purchase Guitar Tuner 360 now?\n\nIn the full mode you can tune any string of your guitar and hide the interface.";
            List<string> btnText = new List<string>();
            btnText.Add("Yes");
            btnText.Add("No");
            Guide.BeginShowMessageBox(player, title, Text, btnText, 0, MessageBoxIcon.Warning,
                delegate(IAsyncResult result)
                {

                    int? resultBtn = Guide.EndShowMessageBox(result);
                    if (resultBtn != null)
                    {
                        if (resultBtn == 0)
                        {
                            ShowMarketPlace(StartScreen.SelectedPlayer);
                        }
                    }
                }
                , null
                );
        }

        #endregion

        void _mainMenu_MenuItemSelected(object sender, DNA.Drawing.UI.SelectedControlArgs e)
        {

            // Converts the button ID back to the enum value assigned in SecondaryLoad.
            MainMenuItems item = (MainMenuItems)e.Control.ID;

            switch (item)
            {
                case MainMenuItems.Purchase:
                    base.ShowMarketPlace(StartScreen.SelectedPlayer);
                    break;

                case MainMenuItems.Play:

                    // The headset is checked again at selection time, because the grey colour set
                    // in _mainMenu_BeforeDraw does not block the click.
                    var mic = GetMic(StartScreen.SelectedPlayer);
                    if (mic == null)
                    {

                        var player = StartScreen.SelectedPlayer;
                        string title = "Microphone required";
                        string Text = "Guitar Tuner 360 uses your headset microphone to tune your guitar. Make sure your microphone is plugged into your cotroller and try again.\n\nIf you do not have a microphone you can try the demo with pre-recorded audio.";
                        List<string> btnText = new List<string>();
                        btnText.Add("Ok");
                        Guide.BeginShowMessageBox(player, title, Text, btnText, 0, MessageBoxIcon.Warning, null, null);

                    }
                    else
                    {
                        ShowTuner = true;
                        DemoMode = false;


                        // Any exception while creating the mic processor or starting the chain
                        // hides the tuner and leaves the menu on top. A missing microphone at
                        // start is already caught inside StartDSP.
                        try
                        {
                            _micProc = new MicInputProcessor(mic);
                            // The handler is created lazily on first Play and then reused across
                            // sessions.
                            if (micDisconnectHandler == null)
                            {
                                micDisconnectHandler = new EventHandler(_dsp_MicrophoneDisconnected);
                            }
                            _micProc.MicrophoneDisconnected += micDisconnectHandler;

                            StartDSP(_micProc);
                        }
                        catch
                        {
                            ShowTuner = false;
                        }
                    }
                    break;

                // The demo needs no headset: it plays the decoded sample through a new
                // SourceDataProcessor each time.
                case MainMenuItems.Demo:
                    ShowTuner = true;
                    DemoMode = true;



                    _sourceProc = new SourceDataProcessor(_sampleAudio);
                    StartDSP(_sourceProc);
                    break;
                // Pops the menu, returning to StartScreen.
                case MainMenuItems.Exit:
                    UIGroup.PopScreen();
                    break;
            }

        }


        /// <summary>
        /// Draws the dial and, unless the signal has been missing for a while, the needle angled by
        /// the tone's detune. It also draws the note name and that note's frequency above and below
        /// the needle pivot.
        /// </summary>
        private void RenderTuner(GraphicsDevice device)
        {
            #region Get Texture Positions

            var viewPort = device.Viewport;
            var size = viewPort.TitleSafeArea;
            float DrawScale = viewPort.Height / 1080f;

            #endregion

            var tunerColor = new Color(80, 80, 80);

            float angle = 0;

            SpriteBatch.Begin();

            #region Draw Tuner

            // Scales the tuner to the viewport height and centres it in the title-safe area.
            int newH = (int)(_tunerImage.Height * DrawScale);
            int newW = (int)(_tunerImage.Width * DrawScale);

            var tunerRect = new Rectangle(size.Center.X - newW / 2, size.Center.Y - newH / 2, newW, newH);

            var needleOrigin = new Vector2(tunerRect.Center.X, tunerRect.Bottom);
            // SpriteBatch takes the origin in unscaled texture pixels, so the scaled size is
            // divided back by DrawScale. For example, a 900-pixel-tall dial at 720p gives newH 600
            // and origin.Y 600 / 0.667 ≈ 900.
            var origin = new Vector2(tunerRect.Width / 2 / DrawScale, (tunerRect.Height) / DrawScale);
            SpriteBatch.Draw(_tunerImage, tunerRect, tunerColor);

            #endregion

            #region Draw Needle

            // The top entry of the sorted list is used as the loudness gate for the primary
            // frequency.
            float mag = _anaylize.FrequenciesSorted[0].Magnitude;
            bool MissingFreq = false;

            // A reading counts only if the primary frequency is nonzero and the top magnitude
            // exceeds 0.025. A good reading clears the miss counter.
            if (_anaylize.PrimaryFrequency.Hertz != 0 && mag > 0.025f)
            {
                skipCount = 0;
                _lastTone = DNA.Multimedia.Audio.Tone.FromFrequency(_anaylize.PrimaryFrequency);
            }
            else
            {
                // The last tone is held for up to 10 consecutive misses; on the 11th, the tone is
                // cleared and the needle is drawn upright with no labels. It stays that way until
                // a good reading arrives.
                skipCount++;
                if (skipCount > 10)
                {
                    _lastTone = new DNA.Multimedia.Audio.Tone();

                    MissingFreq = true;
                }
            }



            if (MissingFreq)
            {
                SpriteBatch.Draw(_needleImage, needleOrigin, null, tunerColor, 0, origin, DrawScale, SpriteEffects.None, 0f);
            }
            else
            {
                // Stops a NaN left from a previous frame from spreading through the average below.
                if (float.IsNaN(_lastAngle)) { _lastAngle = 0; }

                // Detune is scaled by π/4. For example, a detune of 0.5 gives 0.393 rad, and
                // averaging with a previous 0 gives 0.196 rad.
                angle = (float)(_lastTone.Detune * Math.PI / 4d);

                angle = (angle + _lastAngle) / 2;


                string Note = _lastTone.NoteName;
                Vector2 size2 = _bigFont.MeasureString(Note);
                SpriteBatch.DrawString(_bigFont, Note, new Vector2(needleOrigin.X - size2.X / 2, needleOrigin.Y - size2.Y), tunerColor);

                // The label is built from the base note and octave alone, so detune does not
                // change the printed frequency.
                var t = DNA.Multimedia.Audio.Tone.FromNote(_lastTone.BaseNote, _lastTone.Octive);
                int freq = (int)Math.Round(t.Frequency.Hertz);

                Note = freq + " Hz";
                size2 = _smallFont.MeasureString(Note);
                SpriteBatch.DrawString(_smallFont, Note, new Vector2(needleOrigin.X - size2.X / 2, needleOrigin.Y), tunerColor);



                // In the trial, outside the demo, the needle is drawn only for the note E; any
                // other note shows a red notice in its place. The note name and frequency are
                // still printed.
                if (DemoMode || !Guide.IsTrialMode || _lastTone.BaseNote == DNA.Multimedia.Audio.Notes.E)
                {
                    SpriteBatch.Draw(_needleImage, needleOrigin, null, tunerColor, angle, origin, DrawScale, SpriteEffects.None, 0f);
                }
                else if (!DemoMode && Guide.IsTrialMode)
                {


                    Note = "Full Mode Only";
                    size2 = _smallFont.MeasureString(Note);
                    DrawingTools.DrawOutlinedText(SpriteBatch, _smallFont,  Note,new Vector2(size.Center.X - size2.X / 2, size.Center.Y - size2.Y / 2), Color.Red, Color.Black, 1);
                }

                // Stored even when the needle was hidden, so smoothing continues across notes.
                _lastAngle = angle;
            }
            #endregion

            SpriteBatch.End();

        }

        /// <summary>
        /// Set only in demo mode by StartDSP.
        /// </summary>
        OutputProcessor _outPut;

        /// <summary>
        /// Fired by the mic processor when the headset is pulled out. It stops the chain, detaches
        /// the cached handler, and pops screens until the main menu is on top.
        /// </summary>
        private void _dsp_MicrophoneDisconnected(object sender, EventArgs e)
        {
            ShowTuner = false;
            _dsp.Stop();

            _micProc.MicrophoneDisconnected -= micDisconnectHandler;


            while (UIGroup.CurrentScreen != _mainMenu)
            {
                UIGroup.PopScreen();
            }
        }



        /// <summary>
        /// Counts consecutive frames without a usable frequency; RenderTuner compares it against
        /// 10.
        /// </summary>
        int skipCount = 0;


        /// <summary>
        /// The values 0 to 3 are stored in the menu buttons' IDs and cast back on selection.
        /// </summary>
        enum MainMenuItems : int
        {
            Play,
            Demo,
            Purchase,
            Exit
        }

        /// <summary>
        /// Draws the overlay text. A usage hint goes at the top. In the trial, two red lines go at
        /// the bottom. A Back-button Exit hint goes at the top right, and a Start-button Hide UI
        /// hint at the left, on the same row as Exit.
        /// </summary>
        private void DrawInGameUI(GraphicsDevice device)
        {
            var viewPort = device.Viewport;
            var size = viewPort.TitleSafeArea;

            SpriteBatch.Begin();
            string text;

            if (!DemoMode)
            {
                text = "Put your headset mic next to your guitar";
            }
            else
            {
                text = "You could tune your guitar like this";
            }

            Vector2 textSize = _menuFont.MeasureString(text);

            int gap = _menuFont.LineSpacing;

            DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(size.Center.X - textSize.X / 2f, size.Top), Color.Yellow, Color.Black, 2);


            if (!DemoMode && Guide.IsTrialMode)
            {
                text = "Only 'E' string tunable in trial";
                textSize = _menuFont.MeasureString(text);

                DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(size.Center.X - textSize.X / 2f, (int)(size.Bottom - textSize.Y - gap)), Color.Red, Color.Black, 2);

                text = "Press 'Start' To Puchase now";
                textSize = _menuFont.MeasureString(text);

                DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(size.Center.X - textSize.X / 2f, (int)(size.Bottom - textSize.Y)), Color.Red, Color.Black, 2);
            }




            // Three line spacings below the top edge, which is the same row the Hide UI hint
            // reaches later.
            int y = size.Top + gap * 3;

            text = " Exit";
            textSize = _menuFont.MeasureString(text);
            // Controller glyphs are scaled to the text height, keeping their aspect ratio. For
            // example, 40-pixel text and a 64×64 glyph give a scale of 0.625 and a 40-pixel width.
            float scale = textSize.Y / DNA.Drawing.ControllerImages.Back.Height;
            int width = (int)(DNA.Drawing.ControllerImages.Back.Width * scale);


            int x = (int)(size.Right - (textSize.X + width));

            text = " Exit";
            textSize = _menuFont.MeasureString(text);
            scale = textSize.Y / DNA.Drawing.ControllerImages.Back.Height;

            width = (int)(DNA.Drawing.ControllerImages.Back.Width * scale);

            SpriteBatch.Draw(DNA.Drawing.ControllerImages.Back, new Rectangle(x, y, width, (int)textSize.Y), Color.White);

            DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(x + width, y), Color.Yellow, Color.Black, 2);



            
            #region Extended Mode Check

            // The trial notice sits one row above Hide UI, because hiding the UI is unavailable in
            // the trial.
            y = size.Top + gap * 2;

            if (Guide.IsTrialMode && !DemoMode)
            {
                text = "Full Mode Only";
                textSize = _menuFont.MeasureString(text);
                scale = textSize.Y / DNA.Drawing.ControllerImages.LeftThumstick.Height;

                DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(size.X, y), Color.Yellow, Color.Black, 2);
            }

            #endregion


            // Moves to the third row below the top, level with the Exit hint.
            y += gap;

            // In the trial, outside the demo, the Hide UI label is greyed, matching the Start
            // handler, which shows the purchase box instead.
            bool hide = Guide.IsTrialMode && !DemoMode;


            text = " Hide UI";
            textSize = _menuFont.MeasureString(text);
            scale = textSize.Y / DNA.Drawing.ControllerImages.Start.Height;
            width = (int)(DNA.Drawing.ControllerImages.Start.Width * scale);

            SpriteBatch.Draw(DNA.Drawing.ControllerImages.Start, new Rectangle(size.X, y, width, (int)textSize.Y), Color.White);

            DrawingTools.DrawOutlinedText(SpriteBatch, _menuFont, text, new Vector2(size.X + width, y), hide ? Color.Gray : Color.Yellow, Color.Black, 2);

            SpriteBatch.End();
        }



        /// <summary>
        /// Back stops the chain and returns to the main menu. Start shows the purchase box in the
        /// trial, whether live or demo, and otherwise toggles ShowUI.
        /// </summary>
        void inGameUI_ProcessingPlayerInput(object sender, DNA.Input.ControllerInputEventArgs e)
        {
            var input = e.Controller.PressedButtons;

            if (input.Back)
            {
                DNA.Audio.SoundManager.Instance.PlayInstance("Click");

                ShowTuner = false;
                // The DSP is stopped before popping, so no input is processed once the tuner is
                // gone.
                _dsp.Stop();
                UIGroup.PopScreen();
            }

            if (e.Controller.PressedButtons.Start)
            {

                if (Guide.IsTrialMode)
                {
                    ShowPurchaseWarning();
                }
                else
                {
                    DNA.Audio.SoundManager.Instance.PlayInstance("Click");

                    ShowUI = !ShowUI;
                }
            }
        }






        /// <summary>
        /// Opens the main menu for the player who pressed Start, provided they are signed in.
        /// </summary>
        void StartScreen_OnStartPressed(object sender, EventArgs e)
        {
            DNA.Audio.SoundManager.Instance.PlayInstance("Click");
            var g = SignedInGamer.SignedInGamers[StartScreen.SelectedPlayer];
            if (g == null)
            {
                // Opens the sign-in guide for one pane; the player has to press Start again after
                // signing in.
                Guide.ShowSignIn(1, false);
            }
            else
            {
                _mainMenu.SelectedPlayer = StartScreen.SelectedPlayer;
                UIGroup.PushScreen(_mainMenu);
            }
        }
    }
}
