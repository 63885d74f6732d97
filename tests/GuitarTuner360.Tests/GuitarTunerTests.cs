/*
 * Drives a full tuner game through its menus with scripted button presses and checks which screen
 * is on top, the tones it detects and the messages it writes. Each test gets a new game, built
 * after the shared sign-in, trial and button state is reset and with console output captured, and
 * torn down afterwards. Private game fields are read by reflection through Get, and Until lets
 * tests wait on real-time audio with a time limit.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using DNA.Drawing.UI;
using DNA.Multimedia.Audio;
using GuitarTuner360;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, which matters because the button
    /// state and sign-ins are static.
    /// </summary>
    [Collection("Game")]
    public class GuitarTunerTests : IDisposable
    {
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _output = new StringWriter();
        readonly GuitarTunerGame _game;

        /// <summary>
        /// The console is redirected before the game is built so that all of its messages are
        /// captured; two frames bring up the first screen.
        /// </summary>
        public GuitarTunerTests()
        {
            GameDriver.Reset();
            Console.SetOut(_output);
            _game = new GuitarTunerGame();
            _game.Frames(2);
        }

        /// <summary>
        /// The DSP exists only once the tuner has run, so it is stopped first if present, before
        /// the game is disposed.
        /// </summary>
        public void Dispose()
        {
            var dsp = _game.Get<DNA.Audio.SignalProcessing.DSP>("_dsp");
            if (dsp != null)
            {
                dsp.Stop();
            }
            _game.Close();
            Console.SetOut(_console);
        }

        /// <summary>
        /// The screen on top of the game's UI group, compared by reference with named screen
        /// fields.
        /// </summary>
        Screen Top { get { return _game.Get<ScreenGroup>("UIGroup").CurrentScreen; } }
        Screen Screen(string name) { return _game.Get<Screen>(name); }
        Tone LastTone { get { return _game.Get<Tone>("_lastTone"); } }

        /// <summary>
        /// The first Start signs player one in and the second opens the main menu.
        /// </summary>
        void OpenMenu()
        {
            _game.Press(Buttons.Start);
            _game.Press(Buttons.Start);
        }

        /// <summary>
        /// Moves down from the first item item times, then selects; 0 is Start, 1 Play Demo, 2
        /// Purchase, 3 Exit.
        /// </summary>
        void Choose(int item)
        {
            for (int i = 0; i < item; i++)
            {
                _game.Press(Buttons.DPadDown);
            }
            _game.Press(Buttons.A);
        }

        [Fact]
        public void StartsOnTheStartScreenOverTheAdScreen()
        {
            Assert.Same(Screen("StartScreen"), Top);
            _game.Press(Buttons.Back);
            Assert.Same(Screen("AdScreen"), Top);
        }

        [Fact]
        public void StartSignsInThenOpensTheMenu()
        {
            _game.Press(Buttons.Start);
            Assert.NotNull(SignedInGamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One]);
            Assert.Same(Screen("StartScreen"), Top);

            _game.Press(Buttons.Start);
            var menu = _game.Get<MenuScreen>("_mainMenu");
            Assert.Same(menu, Top);
            Assert.Equal(new[] { "Start", "Play Demo", "Purchase", "Exit" }, menu.Controls.ConvertAll(c => c.Text));
        }

        [Fact]
        public void StartTunesTheHeadsetMicrophone()
        {
            OpenMenu();
            Choose(0);
            Assert.Same(Screen("inGameUIScreen"), Top);
            // The headset input plays a recorded low E string, so the tuner must settle on E2 at
            // about 82 Hz within three seconds.
            Assert.True(_game.Until(() => LastTone.NoteName == "E", 3));
            Assert.Equal(2, LastTone.Octive);
            Assert.Equal(82, (int)Math.Round(Tone.FromNote(LastTone.BaseNote, LastTone.Octive).Frequency.Hertz));
        }

        [Fact]
        public void PlayDemoFollowsTheRecordedStrings()
        {
            OpenMenu();
            Choose(1);
            Assert.Same(Screen("inGameUIScreen"), Top);
            // The demo recording moves from the E string to the A string.
            Assert.True(_game.Until(() => LastTone.NoteName == "E", 2));
            Assert.True(_game.Until(() => LastTone.NoteName == "A", 3));
        }

        [Fact]
        public void PurchaseShowsTheMarketplaceAndTheTrialStays()
        {
            OpenMenu();
            Choose(2);
            // One more frame lets the marketplace call write its message; the menu keeps all four
            // items because the trial stays in force.
            _game.Frames(1);
            Assert.Contains("Marketplace", _output.ToString());
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(4, _game.Get<MenuScreen>("_mainMenu").Controls.Count);
        }

        [Fact]
        public void StartInTheTunerOffersThePurchaseInTheTrialAndHidesTheUIInFullMode()
        {
            OpenMenu();
            Choose(1);
            // In the trial, Start in the tuner shows the full-mode notice and offers the purchase
            // instead of hiding the UI.
            _game.Press(Buttons.Start);
            Assert.Contains("Full Mode Only", _output.ToString());
            Assert.Contains("Marketplace", _output.ToString());
            Assert.True(_game.Get<bool>("ShowUI"));

            // With the trial lifted, the same press hides the UI.
            Guide.SimulateTrialMode = false;
            _game.Press(Buttons.Start);
            Assert.False(_game.Get<bool>("ShowUI"));

            _game.Press(Buttons.Back);
            Assert.Same(_game.Get<MenuScreen>("_mainMenu"), Top);
            Assert.False(_game.Get<bool>("ShowTuner"));
        }

        [Fact]
        public void ExitWalksBackToTheAdScreenWhoseStartQuits()
        {
            bool exiting = false;
            // Back steps from the start screen to the ad screen, and Start there raises Exiting.
            _game.Exiting += delegate { exiting = true; };
            OpenMenu();
            Choose(3);
            Assert.Same(Screen("StartScreen"), Top);
            _game.Press(Buttons.Back);
            Assert.Same(Screen("AdScreen"), Top);
            _game.Press(Buttons.Back);
            Assert.Same(Screen("StartScreen"), Top);
            _game.Press(Buttons.Back);
            _game.Press(Buttons.Start);
            Assert.True(exiting);
        }

        [Fact]
        public void ALostMicrophoneReturnsToTheMenuAndSigningOutToTheStartScreen()
        {
            OpenMenu();
            Choose(0);
            // Stopping the microphone while tuning must bring the menu back within two seconds.
            Microphone.Default.Stop();
            Assert.True(_game.Until(() => Top == _game.Get<MenuScreen>("_mainMenu"), 2));

            // Unplugged after the menu's check: ALSA can't open the stand-in without its recording.
            string recording = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH")), "E2.raw");
            // Moving away the recording next to the ALSA configuration makes the microphone fail
            // to open when Start is chosen.
            File.Move(recording, recording + ".unplugged");
            try
            {
                Choose(0);
            }
            finally
            {
                // Put back even if Choose throws, so later tests can still open the microphone.
                File.Move(recording + ".unplugged", recording);
            }
            Assert.Same(_game.Get<MenuScreen>("_mainMenu"), Top);
            Assert.False(_game.Get<bool>("ShowTuner"));

            Choose(0);
            Assert.Same(Screen("inGameUIScreen"), Top);
            Assert.True(_game.Until(() => LastTone.NoteName == "E", 3));
            // Signing out takes effect at once, without running a frame, and leaves the tuner off.
            SignedInGamer.SignOut(Microsoft.Xna.Framework.PlayerIndex.One);
            Assert.Same(Screen("StartScreen"), Top);
            Assert.False(_game.Get<bool>("ShowTuner"));
        }
    }
}
