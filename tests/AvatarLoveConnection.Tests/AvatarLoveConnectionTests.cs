/*
 * Drives the whole game through its frame loop and checks the show from outside: sign-in, question
 * rounds, pausing, avatar gestures and the stage's seats. Each test gets a fresh game from the
 * constructor and closes it in Dispose. The helpers read the game's fields by name through Get,
 * and they turn the hidden scoring into the button to press, so a round can be won or lost on
 * purpose. Input reaches the game as player one's pad, either through Press or by holding
 * KeyboardController.TestButtons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DNA.AvatarLoveConnection;
using DNA.Avatars;
using DNA.Drawing;
using DNA.Drawing.UI;
using DNA.Net;
using DNA.Reflection;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which matters here because signed-in
    /// gamers, TestButtons and the message registry are static and shared by every game.
    /// </summary>
    [Collection("Game")]
    public class AvatarLoveConnectionTests : IDisposable
    {
        readonly AvatarLoveConnectionGame _game;

        public AvatarLoveConnectionTests()
        {
            GameDriver.Reset();
            // Message ids must be assigned before the game sends or reads any message, since
            // DoSend writes the index of the type in the registered list.
            CommonAssembly.Initalize();
            _game = new AvatarLoveConnectionGame();
            // Two frames let the game build its stage and start the intro before any test looks at
            // it.
            _game.Frames(2);
        }

        public void Dispose()
        {
            _game.Close();
        }

        StageEntity Stage { get { return _game.Get<StageEntity>("stage"); } }
        GameShowHost Host { get { return _game.Get<GameShowHost>("host"); } }
        TrialModeContestant Trial { get { return _game.Get<TrialModeContestant>("trialContestant"); } }
        List<Contestant> Contestants { get { return _game.Get<List<Contestant>>("contestants"); } }
        /// <summary>
        /// Single throws if there is no non-dummy contestant or more than one, so this fails before
        /// the show has started.
        /// </summary>
        Contestant Player { get { return Contestants.Single(c => !c.Dummy); } }
        Screen Top { get { return _game.Get<ScreenGroup>("uiGroup").CurrentScreen; } }

        void StartShow()
        {
            // The first Start signs player one in and opens the single-player start screen; the
            // second starts the show.
            _game.Press(Buttons.Start);
            _game.Press(Buttons.Start);
            Assert.True(_game.Until(() => Top == Trial.questionScreen, 3));
        }

        /// <summary>
        /// The button of the answer scoring highest (best) or lowest against the hidden traits.
        /// </summary>
        Buttons Answer(bool best)
        {
            int score;
            return Answer(best, out score);
        }

        Buttons Answer(bool best, out int score)
        {
            // Uses the contestant's own question list, current index and hidden traits, so the
            // button is chosen by the same scoring the game applies.
            var questions = Trial.Get<List<Question>>("Questions");
            var question = questions[Trial.Get<int>("currentQuestionIndex")];
            var traits = Trial.Get<int[]>("PersonalityValues");
            var scores = Enumerable.Range(0, 3).Select(i => question.AnswerQuestion(i, traits)).ToList();
            score = best ? scores.Max() : scores.Min();
            // Buttons X, A and B stand for answers 0, 1 and 2. For scores [10, 12, -3], best gives
            // 12 at index 1, which is A, and worst gives -3, which is B. On a tie, IndexOf picks
            // the first.
            return new[] { Buttons.X, Buttons.A, Buttons.B }[scores.IndexOf(score)];
        }

        /// <summary>
        /// Answers each question as it comes until the round is over.
        /// </summary>
        void PlayRound(bool best)
        {
            // Each pass waits for either the next question or the end of the round, and presses
            // only when a question is on top. The Until assert fails the test if neither comes
            // within the limit.
            while (Trial.currentState != TrialModeContestant.TrialState.GameOver)
            {
                Assert.True(_game.Until(() => Top == Trial.questionScreen || Trial.currentState == TrialModeContestant.TrialState.GameOver, 4));
                if (Top == Trial.questionScreen)
                {
                    _game.Press(Answer(best));
                }
            }
        }

        /// <summary>
        /// A stopped cue counts as null, so a comparison matches only the sound that is playing
        /// now.
        /// </summary>
        string Cue(Cue cue) { return cue.IsPlaying ? cue.Name : null; }

        [Fact]
        public void StartBuildsTheStageAndTheHostIntroducesHimselfAfterNineSeconds()
        {
            Assert.Same(Stage.HostSeat, Host.Parent);
            Assert.Same(Stage.ContestantSeat, Trial.Parent);
            // A dummy counts only when its parent's parent is the stage, meaning it sits in one of
            // the stage's seats.
            Assert.Equal(6, Contestants.Count(c => c.Dummy && c.Parent != null && c.Parent.Parent == Stage));
            Assert.Equal("intro", Cue(Host.soundPlaying));
            Assert.True(_game.Until(() => Cue(Host.soundPlaying) == "AnnounceHost", 13));
        }

        [Fact]
        public void StartSignsInAndStartsTheShow()
        {
            _game.Press(Buttons.Start);
            // The first Start alone signs in and shows the start screen; the gamertag of that
            // profile becomes the player's name.
            Assert.NotNull(SignedInGamer.SignedInGamers[PlayerIndex.One]);
            Assert.IsType<SinglePlayerStartScreen>(Top);

            _game.Press(Buttons.Start);
            Assert.True(_game.Until(() => Top == Trial.questionScreen, 3));
            Assert.Equal(SignedInGamer.SignedInGamers[PlayerIndex.One].Gamertag, Player.gamertag);
            Assert.Equal(6, Contestants.Count);
            Assert.Equal(TrialModeContestant.TrialState.QuestionAsked, Trial.currentState);
        }

        [Fact]
        public void AnAnswerIsScoredVoicedAndCheeredOnceThenTheNextQuestionFollows()
        {
            StartShow();
            // The question screen takes a button only after seeing each one released, one a pass.
            _game.Frames(3);
            int score;
            int questions = Trial.Get<List<Question>>("Questions").Count;
            // The button is held through TestButtons rather than pressed, so it stays down for the
            // following frames as the question screen requires.
            KeyboardController.TestButtons = Answer(true, out score);
            _game.Frames(2);
            // A score of zero counts as neither correct nor incorrect, and no one cheers or boos.
            Assert.Equal(score > 0 ? 1 : 0, Trial.CorrectQuestions);
            Assert.Equal(score < 0 ? 1 : 0, Trial.IncorrectQuestions);
            // The voiced reaction is the body type followed by the result, for example Male with a
            // positive score gives MalePositive.
            Assert.Equal(Trial.bodyType + (score > 0 ? "Positive" : score < 0 ? "Negative" : "Neutral"), Cue(Trial.soundPlaying));
            Assert.All(Contestants, c => Assert.Equal((score > 0, score < 0), (c.cheer, c.booo)));

            // The button is still held when the next question comes two seconds later.
            Assert.True(_game.Until(() => Top == Trial.questionScreen, 3));
            _game.Frames(5);
            KeyboardController.TestButtons = 0;
            // Each asked question leaves the list, so one answer shortens it by one.
            Assert.Equal(questions - 1, Trial.Get<List<Question>>("Questions").Count);
        }

        [Fact]
        public void FiveGoodAnswersWinTheDateAndThePrize()
        {
            StartShow();
            PlayRound(true);
            Assert.Equal(5, Trial.CorrectQuestions);
            // One more frame lets the player's reaction be set after the last answer.
            _game.Frames(1);
            Assert.True(Player.cheer);
            Assert.True(_game.Until(() => Cue(Host.soundPlaying) == "HostPositive", 6));
            Assert.True(_game.Until(() => Cue(Host.soundPlaying) == "HostPrize", 3));
            Assert.True(_game.Until(() => Cue(Host.soundPlaying) == "AnnouncerPrize", 3));
        }

        [Fact]
        public void FiveBadAnswersLoseAndStartBeginsANewShow()
        {
            StartShow();
            PlayRound(false);
            Assert.True(Trial.IncorrectQuestions >= 5);
            _game.Frames(1);
            // Only the player is kicked off after a lost round; the dummies stay seated.
            Assert.True(Player.kickedOff);
            Assert.All(Contestants.Where(c => c.Dummy), c => Assert.False(c.kickedOff));
            Assert.True(_game.Until(() => Cue(Host.soundPlaying) == "HostNegative", 6));

            var first = Trial;
            _game.Press(Buttons.Start);
            Assert.True(_game.Until(() => Top == Trial.questionScreen, 3));
            // A new show brings in a new trial contestant in the same seat, and the old one is
            // taken off the stage.
            Assert.NotSame(first, Trial);
            Assert.Same(Stage.ContestantSeat, Trial.Parent);
            Assert.Null(first.Parent);
        }

        [Fact]
        public void StartDuringAQuestionPausesResumeReturnsAndExitQuits()
        {
            StartShow();
            var pause = _game.Get<MenuScreen>("pauseMenu");
            _game.Press(Buttons.Start);
            Assert.Same(pause, Top);
            // A on the pause menu resumes; no answer is counted for the question that was showing.
            _game.Press(Buttons.A);
            Assert.Same(Trial.questionScreen, Top);
            Assert.Equal(0, Trial.CorrectQuestions + Trial.IncorrectQuestions);

            bool exiting = false;
            _game.Exiting += delegate { exiting = true; };
            _game.Press(Buttons.Start);
            // DPadDown moves to the second menu item, whose A raises the game's Exiting event.
            _game.Press(Buttons.DPadDown);
            _game.Press(Buttons.A);
            Assert.True(exiting);
        }

        [Fact]
        public void AvatarsGestureMoveTheirLipsWhileTalkingAndReactToAnAnswerForThreeClips()
        {
            StartShow();
            _game.Frames(2);
            Assert.All(Contestants.Cast<Avatar>().Concat(new Avatar[] { Host, Trial }), a => Assert.NotNull(a.Animations[(int)AnimLayers.Shared]));

            // With IsTalking set, the player's mouth should change over the 40 frames just as the
            // host's does while he speaks.
            Player.Gamer.IsTalking = true;
            var hostMouths = new HashSet<AvatarMouth>();
            var playerMouths = new HashSet<AvatarMouth>();
            for (int i = 0; i < 40; i++)
            {
                _game.RunOneFrame();
                hostMouths.Add(Host.Expression.Mouth);
                playerMouths.Add(Player.Expression.Mouth);
            }
            Assert.True(hostMouths.Count > 1);
            Assert.True(playerMouths.Count > 1);

            // An answer's cheer or boo lasts three clips, each with its face, then the gestures are idle.
            _game.Frames(3);
            int score;
            Buttons button = Answer(true, out score);
            // A positive answer is used if one exists; otherwise the worst answer is pressed, so
            // the dummies react in some way.
            _game.Press(score > 0 ? button : Answer(false));
            var dummy = Contestants.First(c => c.Dummy);
            var faces = dummy.Get<AvatarExpression[]>(dummy.cheer ? "cheerExpressions" : "boooExpressions");
            var clip = dummy.Animations[(int)AnimLayers.Shared];
            int clips = 0;
            // Counts changes of the dummy's shared clip. During changes one to three each face
            // must match the reaction clip being played; the fourth change is the return to idle
            // gestures.
            Assert.True(_game.Until(() =>
            {
                if (dummy.Animations[(int)AnimLayers.Shared] != clip)
                {
                    clip = dummy.Animations[(int)AnimLayers.Shared];
                    clips++;
                }
                if (clips > 0 && clips < 4)
                {
                    Assert.Equal(faces[dummy.Get<int>("animIndex")], dummy.Expression);
                }
                return clips == 4;
            }, 35));
            Assert.False(dummy.cheer || dummy.booo);
        }

        [Fact]
        public void TheStageSkeletonComesFromThePlaceholderAndUnknownClipsFail()
        {
            // The stage's skeleton bones give the seat marks and camera placements; an unknown
            // clip name throws instead of playing nothing.
            Assert.Equal(new Vector3(-2, 0, 0), Stage.Skeleton["Mark_Host"].Transform.Translation);
            Assert.Equal(6, Stage.Skeleton.Count(b => b.Name.StartsWith("Mark_Audience")));
            Assert.Equal(Stage.Skeleton["Camera_AllThree"].Transform, Stage.cameras[0].LocalToParent);
            Assert.Throws<KeyNotFoundException>(() => Stage.PlayClip("Take 002", false));
        }

        [Fact]
        public void TheStageGivesEachSeatOnceAndTakesItBack()
        {
            var stage = new StageEntity(_game, _game.Content.Load<Model>("Stage"));
            var avatars = Enumerable.Range(0, 6).Select(i => new Entity()).ToList();
            avatars.ForEach(stage.GetOpenSeat);
            Assert.Equal(6, avatars.Select(a => a.Parent).Distinct().Count());
            // With all six seats taken, a seventh request throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => stage.GetOpenSeat(new Entity()));

            var seat = avatars[0].Parent;
            stage.ReturnSeat(avatars[0]);
            Assert.Null(avatars[0].Parent);
            var late = new Entity();
            // A returned seat is free again, and the next request gets that same seat.
            stage.GetOpenSeat(late);
            Assert.Same(seat, late.Parent);
        }
    }
}
