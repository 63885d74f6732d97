/*
 * Checks the show's rules and the engine parts under them without running the game loop: answer
 * scoring, an empty question list, a status message sent through a local session, the animation
 * player's end rules and entity parenting. Each test builds only the objects it needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DNA.AvatarLoveConnection;
using DNA.Avatars;
using DNA.Drawing;
using DNA.Drawing.Animation;
using DNA.Drawing.UI;
using DNA.Net;
using DNA.Reflection;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class ShowRulesTests
    {
        [Fact]
        public void AnAnswerScoresTheDotProductOfItsWeightsAndTheTraits()
        {
            var question = new Question("Q", new[] { "a", "b", "c" }, new[]
            {
                new[] { 2, 0, 1, 0, 0, 0 },
                new[] { 1, 1, 1, 1, 1, 1 },
                new[] { -1, 0, 0, 0, 0, -1 },
            });
            int[] traits = { 3, 5, 4, 0, 0, 0 };
            // Answer 0 scores 2·3 + 1·4 = 10, answer 1 sums the traits 3 + 5 + 4 = 12, and answer
            // 2 scores -1·3 = -3.
            Assert.Equal(10, question.AnswerQuestion(0, traits));
            Assert.Equal(12, question.AnswerQuestion(1, traits));
            Assert.Equal(-3, question.AnswerQuestion(2, traits));
        }

        [Fact]
        public void WithNoQuestionLeftTheRoundIsLost()
        {
            // Registers one-second Sitting and Wave clips before a contestant is built.
            Avatar.SetAnimationClips(new[] { "Sitting", "Wave" }.ToDictionary(n => n, n => new AnimationClip { Name = n, Duration = TimeSpan.FromSeconds(1) }));
            var contestant = new TrialModeContestant(AvatarDescription.CreateRandom());
            contestant.Get<List<Question>>("Questions").Clear();
            var group = new ScreenGroup(false);
            // With no question to ask, the round counts as five wrong answers and no question
            // screen is shown.
            contestant.AskQuestion(group, new MenuScreen(false), null, null, null);
            Assert.Equal(5, contestant.IncorrectQuestions);
            Assert.Equal(TrialModeContestant.TrialState.QuestionAnswered, contestant.currentState);
            Assert.Null(group.CurrentScreen);
        }

        [Fact]
        public void AStatusMessageReachesEveryLocalGamerWithItsIdAndStatus()
        {
            GameDriver.Reset();
            // Two sign-ins put profiles on controllers One and Two, and the session takes both,
            // since its limit is min(2, 8) = 2.
            Guide.ShowSignIn(1, false);
            Guide.ShowSignIn(1, false);
            CommonAssembly.Initalize();
            var session = NetworkSession.Create(NetworkSessionType.Local, 2, 8);
            // Gamer 0 sends a status about gamer 1. SendData queues the bytes for every local
            // gamer, the sender included, so each of the two inboxes holds one packet.
            ContestantStatusMessage.Send(session.LocalGamers[0], session.LocalGamers[1], ContestantStatusMessage.StatusState.KickedOff);

            // One reader serves both gamers because Fill empties it before writing each packet.
            var reader = new PacketReader();
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);
                var message = Assert.IsType<ContestantStatusMessage>(Message.GetMessage(reader));
                Assert.Same(session.LocalGamers[0], sender);
                Assert.Equal(session.LocalGamers[1].Id, message.ID);
                Assert.Equal(ContestantStatusMessage.StatusState.KickedOff, message.Status);
                // Each inbox held exactly one packet, so it is empty after one receive.
                Assert.False(gamer.IsDataAvailable);
            }
            GameDriver.Reset();
        }

        [Fact]
        public void APlayerFinishesAtTheEndOrAfterThePingPongBackAndPosesBetweenKeyframes()
        {
            var clip = new AnimationClip { Name = "Move", Duration = TimeSpan.FromSeconds(2) };
            clip.Channels["Arm"] = new[]
            {
                new Keyframe { Time = TimeSpan.Zero, Transform = Matrix.Identity },
                new Keyframe { Time = TimeSpan.FromSeconds(2), Transform = Matrix.CreateTranslation(4, 0, 0) },
            };
            var skeleton = new Skeleton { new Bone { Name = "Arm", Transform = Matrix.Identity } };

            var once = new AnimationPlayer(clip);
            once.Play();
            once.Update(TimeSpan.FromSeconds(0.5));
            once.Pose(skeleton);
            // The clip moves the arm from 0 to 4 over two seconds, so at 0.5 s the arm is a
            // quarter of the way, at x = 1.
            Assert.Equal(new Vector3(1, 0, 0), skeleton["Arm"].Transform.Translation);
            // 0.5 + 1.5 = 2 s reaches the clip's end, and a player that neither loops nor
            // ping-pongs stops there.
            once.Update(TimeSpan.FromSeconds(1.5));
            Assert.True(once.Finished);

            var pingPong = new AnimationPlayer(clip) { PingPong = true };
            pingPong.Play();
            pingPong.Update(TimeSpan.FromSeconds(3.5));
            Assert.False(pingPong.Finished);
            pingPong.Pose(skeleton);
            // Ping-pong runs 2 s forward and 1.5 s back, landing at 0.5 s in the clip, so the arm
            // is again at x = 1.
            Assert.Equal(new Vector3(1, 0, 0), skeleton["Arm"].Transform.Translation);
            pingPong.Update(TimeSpan.FromSeconds(0.5));
            // Another 0.5 s brings it back to the start, which finishes a ping-pong play.
            Assert.True(pingPong.Finished);

            var looping = new AnimationPlayer(clip) { Looping = true };
            looping.Play();
            looping.Update(TimeSpan.FromSeconds(5));
            Assert.False(looping.Finished);
            // Looping wraps 5 s in a 2 s clip to 1 s.
            Assert.Equal(TimeSpan.FromSeconds(1), looping.ClipTime);
        }

        [Fact]
        public void AChildFollowsItsMovedParentAndHasOneParentAtATime()
        {
            var parent = new Entity { LocalToParent = Matrix.CreateTranslation(1, 0, 0) };
            var child = new Entity { LocalToParent = Matrix.CreateTranslation(0, 2, 0) };
            parent.Children.Add(child);
            // The world transform follows the parent's current matrix, so the earlier translation
            // (1, 0, 0) no longer counts.
            parent.LocalToParent = Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(5, 0, 0);
            Vector3 world = child.WorldTransform.Translation;
            // Child (0, 2, 0) turned 90° about Z becomes (-2, 0, 0), and the parent's move by 5
            // gives (3, 0, 0). Four decimal places allow for float rounding in the rotation.
            Assert.Equal(3, world.X, 4);
            Assert.Equal(0, world.Y, 4);

            var other = new Entity();
            // Adding the child to another entity takes it out of its first parent's children.
            other.Children.Add(child);
            Assert.Empty(parent.Children);
            Assert.Same(other, child.Parent);
            child.RemoveFromParent();
            Assert.Null(child.Parent);
            Assert.Empty(other.Children);
        }
    }
}
