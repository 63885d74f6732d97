using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using DNA.Audio;
using DNA.Avatars;
using DNA.Drawing;
using DNA.Drawing.Animation;
using DNA.Drawing.UI;
using DNA.Drawing.UI.Controls;
using DNA.Net;

namespace DNA.AvatarLoveConnection
{
    /// <summary>
    /// The show: the host, the trial contestant who asks the questions and the audience sit on the
    /// stage, drawn from its first camera under the UI screens. The title screen stays at the bottom
    /// of the UI group, so Start after a round reaches it again and starts a new show.
    /// </summary>
    public class AvatarLoveConnectionGame : DNAGame
    {
        #region Members

        Screen showScreen = new Screen(false, false);
        ScreenGroup uiGroup = new ScreenGroup(true);
        SinglePlayerStartScreen titleScreen = new SinglePlayerStartScreen(true);
        MenuScreen pauseMenu = new MenuScreen(true);

        SpriteFont _font;
        SpriteFont _largeFont;

        StageEntity stage;
        GameShowHost host;
        TrialModeContestant trialContestant;
        List<Contestant> contestants = new List<Contestant>();

        NetworkSession session;
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Start was pressed by a signed-in gamer: the show starts once the host stops talking.
        /// </summary>
        bool showRequested = false;
        /// <summary>
        /// The verdict is due: the prize announcements follow when the host has said it.
        /// </summary>
        bool verdictDue = false;
        /// <summary>
        /// The next question waits for Start to be up: the question screen opens the pause menu
        /// while Start is held.
        /// </summary>
        bool questionDue = false;
        int lastCorrect = 0;
        int lastIncorrect = 0;

        enum PauseMenuItems : int
        {
            Resume,
            Exit
        }

        #endregion

        protected override void Initialize()
        {
            showScreen.BeforeDraw += new EventHandler<DrawEventArgs>(showScreen_BeforeDraw);
            titleScreen.BeforeDraw += new EventHandler<DrawEventArgs>(titleScreen_BeforeDraw);
            titleScreen.OnStartPressed += new EventHandler(titleScreen_OnStartPressed);
            pauseMenu.MenuItemSelected += new EventHandler<SelectedControlArgs>(pauseMenu_MenuItemSelected);

            ScreenManager.PushScreen(showScreen);
            ScreenManager.PushScreen(uiGroup);
            uiGroup.PushScreen(titleScreen);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            SoundManager.Instance.Load("Sounds");
            ControllerImages.Load(Content);
            _font = Content.Load<SpriteFont>("Fonts\\Font");
            _largeFont = Content.Load<SpriteFont>("Fonts\\LargeFont");
            Avatar.SetAnimationClips((Dictionary<string, AnimationClip>)Content.Load<Model>("AvatarAnimations").Tag);

            stage = new StageEntity(this, Content.Load<Model>("Stage"));
            host = new GameShowHost(AvatarDescription.CreateRandom());
            stage.HostSeat.Children.Add(host);
            trialContestant = new TrialModeContestant(AvatarDescription.CreateRandom());
            stage.ContestantSeat.Children.Add(trialContestant);

            // The audience is seated from the start, a dummy on each audience mark; a gamer takes a
            // dummy's seat when the show starts.
            foreach (Bone bone in stage.Skeleton)
            {
                if (bone.Name.Contains("Mark_Audience"))
                {
                    Contestant dummy = new Contestant(AvatarDescription.CreateRandom(), true);
                    stage.GetOpenSeat(dummy);
                    contestants.Add(dummy);
                }
            }

            foreach (PauseMenuItems item in Enum.GetValues(typeof(PauseMenuItems)))
            {
                ButtonControl control = new ButtonControl(item.ToString(), _largeFont);
                control.ID = (int)item;
                pauseMenu.Controls.Add(control);
            }
            pauseMenu.ClickSound = "Click";
            pauseMenu.SelectSound = "Click";

            host.GameStartedAnnouncement();
        }

        #region Show

        void titleScreen_OnStartPressed(object sender, EventArgs e)
        {
            if (trialContestant.currentState == TrialModeContestant.TrialState.GameOver)
            {
                NewShow();
                return;
            }
            if (session != null || showRequested)
            {
                return;
            }
            host.HitStartAnnouncement();
            if (SignedInGamer.SignedInGamers[titleScreen.SelectedPlayer] == null)
            {
                Guide.ShowSignIn(1, false);
            }
            else
            {
                showRequested = true;
            }
        }

        /// <summary>
        /// Seats a contestant for each gamer of a new local session in place of a dummy, then the
        /// host introduces the trial and the first question is asked.
        /// </summary>
        void StartShow()
        {
            showRequested = false;
            session = NetworkSession.Create(NetworkSessionType.Local, 1, contestants.Count);
            foreach (NetworkGamer gamer in session.AllGamers)
            {
                Contestant dummy = contestants.Find(c => c.Dummy);
                stage.ReturnSeat(dummy);
                contestants.Remove(dummy);

                Contestant contestant = new Contestant(AvatarDescription.CreateRandom(), false);
                contestant.Gamer = gamer;
                contestant.gamertag = gamer.Gamertag;
                stage.GetOpenSeat(contestant);
                contestants.Add(contestant);
            }
            host.TrialIntroAnnouncement();
            AskQuestion();
        }

        /// <summary>
        /// A new contestant, with new hidden traits, takes the seat of the last one.
        /// </summary>
        void NewShow()
        {
            trialContestant.RemoveFromParent();
            trialContestant = new TrialModeContestant(AvatarDescription.CreateRandom());
            stage.ContestantSeat.Children.Add(trialContestant);
            lastCorrect = 0;
            lastIncorrect = 0;

            host.ShowStartedAnnoucement();
            host.NewOnScreenAnnouncement();
            AskQuestion();
        }

        void AskQuestion()
        {
            questionDue = true;
        }

        void AskQuestionNow()
        {
            questionDue = false;
            trialContestant.questionScreen.SelectedPlayer = titleScreen.SelectedPlayer;
            pauseMenu.SelectedPlayer = titleScreen.SelectedPlayer;
            trialContestant.AskQuestion(uiGroup, pauseMenu, SpriteBatch, _font, _largeFont);
        }

        /// <summary>
        /// The audience cheers a good answer and boos a bad one; once the answer's two seconds
        /// have passed, five good answers win, five bad ones lose, else the next question comes.
        /// </summary>
        void UpdateRound()
        {
            if (trialContestant.CorrectQuestions > lastCorrect || trialContestant.IncorrectQuestions > lastIncorrect)
            {
                bool good = trialContestant.CorrectQuestions > lastCorrect;
                foreach (Contestant contestant in contestants)
                {
                    contestant.cheer = good;
                    contestant.booo = !good;
                }
                lastCorrect = trialContestant.CorrectQuestions;
                lastIncorrect = trialContestant.IncorrectQuestions;
            }

            if (trialContestant.currentState != TrialModeContestant.TrialState.QuestionAnswered || !trialContestant.questionInputTimer.Expired)
            {
                return;
            }
            if (trialContestant.CorrectQuestions >= 5 || trialContestant.IncorrectQuestions >= 5)
            {
                bool won = trialContestant.CorrectQuestions >= 5;
                trialContestant.currentState = TrialModeContestant.TrialState.GameOver;
                host.GameOverTimer.Reset();
                host.sayPositive = won;
                host.sayNegative = !won;
                verdictDue = true;
                foreach (LocalNetworkGamer gamer in session.LocalGamers)
                {
                    ContestantStatusMessage.Send(gamer, gamer, won ? ContestantStatusMessage.StatusState.PickedForDate : ContestantStatusMessage.StatusState.KickedOff);
                }
            }
            else
            {
                AskQuestion();
            }
        }

        /// <summary>
        /// Applies each gamer's status messages to that gamer's contestant.
        /// </summary>
        void ReceiveMessages()
        {
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(packetReader, out sender);
                    ContestantStatusMessage message = Message.GetMessage(packetReader) as ContestantStatusMessage;
                    Contestant contestant = message == null ? null : contestants.Find(c => !c.Dummy && c.Gamer.Id == message.ID);
                    if (contestant == null)
                    {
                        continue;
                    }
                    if (message.Status == ContestantStatusMessage.StatusState.PickedForDate)
                    {
                        contestant.cheer = true;
                    }
                    else if (message.Status == ContestantStatusMessage.StatusState.KickedOff)
                    {
                        contestant.kickedOff = true;
                        contestant.booo = true;
                    }
                }
            }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            stage.Update(gameTime);

            if (showRequested && !host.soundPlaying.IsPlaying)
            {
                StartShow();
            }
            if (session == null)
            {
                return;
            }
            if (trialContestant.currentState != TrialModeContestant.TrialState.GameOver)
            {
                UpdateRound();
            }
            if (questionDue && InputManager.Controllers[(int)titleScreen.SelectedPlayer].CurrentState.IsButtonUp(Buttons.Start))
            {
                AskQuestionNow();
            }
            ReceiveMessages();
            if (verdictDue && !host.sayPositive && !host.sayNegative && !host.soundPlaying.IsPlaying)
            {
                verdictDue = false;
                host.ShowOverAnnouncement();
            }
        }

        #endregion

        #region Screens

        void pauseMenu_MenuItemSelected(object sender, SelectedControlArgs e)
        {
            switch ((PauseMenuItems)e.Control.ID)
            {
                case PauseMenuItems.Resume:
                    pauseMenu.PopMe();
                    break;
                case PauseMenuItems.Exit:
                    Exit();
                    break;
            }
        }

        /// <summary>
        /// The studio screen shows the close-up camera; the show is seen from the first camera.
        /// </summary>
        void showScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            if (stage.offScreenTarget != null)
            {
                e.Device.SetRenderTarget(stage.offScreenTarget);
                e.Device.Clear(Color.Black);
                stage.Draw(e.Device, stage.cameras[2]);
                e.Device.SetRenderTarget(null);
            }
            e.Device.DepthStencilState = DepthStencilState.Default;
            stage.Draw(e.Device, stage.cameras[0]);
        }

        void titleScreen_BeforeDraw(object sender, DrawEventArgs e)
        {
            if (session != null && trialContestant.currentState != TrialModeContestant.TrialState.GameOver)
            {
                return;
            }
            Rectangle safe = e.Device.Viewport.TitleSafeArea;
            string text = "Press Start";
            Vector2 size = _largeFont.MeasureString(text);
            SpriteBatch.Begin();
            DrawingTools.DrawOutlinedText(SpriteBatch, _largeFont, text, new Vector2(safe.Center.X - size.X / 2, safe.Bottom - size.Y), Color.Yellow, Color.Black, 2);
            SpriteBatch.End();
        }

        #endregion
    }
}
