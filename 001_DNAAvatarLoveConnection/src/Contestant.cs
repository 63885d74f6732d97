/*
 * Drives one seated avatar on a game show: it loops randomly chosen idle clips and, while the
 * cheer or booo flag is raised, plays three reaction clips before dropping back to idle. Every
 * frame OnUpdate first lets AnimateCharacter pick a clip and set animIndex, then sets the face to
 * match that clip. While the linked gamer is talking, it also swaps the mouth for a random shape
 * at short random intervals. ContestantStatusMessage carries a gamer's byte Id and a status over
 * the network as two bytes, sent reliably and in order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DNA.Drawing.Animation;
using DNA.Timers;
using DNA.Avatars;
using DNA.Net;
using DNA.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace DNA.AvatarLoveConnection
{
    /// <summary>
    /// The face is rebuilt each frame from the clip that is playing, and a talking gamer's mouth is
    /// laid over it.
    /// </summary>
    public class Contestant : Avatar
    {
        /// <summary>
        /// Read only for IsTalking, and only when Dummy is false.
        /// </summary>
        public NetworkGamer Gamer;
        /// <summary>
        /// When true, every IsTalking check is skipped, so the mouth never moves and Gamer is never
        /// touched.
        /// </summary>
        public bool Dummy;
        public bool isAudienceMember;
        public bool kickedOff;
        public string gamertag;

        /// <summary>
        /// Set from outside to start a reaction; AnimateCharacter clears both once three reaction
        /// clips have run.
        /// </summary>
        public bool booo, cheer;

        /// <summary>
        /// Parallel arrays: animIndex picks a clip and the expression at the same index goes with
        /// it. Fields left unset keep their default enum value.
        /// </summary>
        string[] inGameAnimations = new string[11];
        AvatarExpression[] inGameExpressions = new AvatarExpression[11];
        string[] boooAnimations = new string[3];
        AvatarExpression[] boooExpressions = new AvatarExpression[3];
        string[] cheerAnimations = new string[3];
        AvatarExpression[] cheerExpressions = new AvatarExpression[3];
        /// <summary>
        /// Entry 0 is the resting face used when no one is talking; a random entry is picked on
        /// each mouth tick while talking.
        /// </summary>
        AvatarExpression[] mouthLevels = new AvatarExpression[4];

        /// <summary>
        /// Reaction clips played so far, 0 to 3; idle clips don't raise it.
        /// </summary>
        int animCount;
        /// <summary>
        /// True when this frame's face came from a clip table, so the next mouth tick changes only
        /// the mouth and the eyes and brows stay.
        /// </summary>
        bool onlyMouth;
        /// <summary>
        /// Starts at 0.1 s; after each expiry it is set to a random 0.05 to 0.15 s.
        /// </summary>
        OneShotTimer mouthTimer = new OneShotTimer(TimeSpan.FromSeconds(0.1));
        Random rand = new Random();
        /// <summary>
        /// Index into whichever table supplied the current clip; the animCount &gt; 0 checks in
        /// OnUpdate keep it from indexing the three-entry reaction tables with an idle index up to
        /// 10.
        /// </summary>
        int animIndex;


        public Contestant(AvatarDescription description, bool dummy)
            : base(description)
        {
            isAudienceMember = true;
            this.Dummy = dummy;

            // AvatarExpression is a value type, so each array element already exists and its
            // fields can be set in place.
            mouthLevels[0].Mouth = AvatarMouth.Neutral;
            mouthLevels[0].LeftEye = AvatarEye.Neutral;
            mouthLevels[0].RightEye = AvatarEye.Neutral;
            mouthLevels[1].Mouth = AvatarMouth.PhoneticEe;
            mouthLevels[1].LeftEye = AvatarEye.Neutral;
            mouthLevels[1].RightEye = AvatarEye.Neutral;
            mouthLevels[2].Mouth = AvatarMouth.PhoneticDth;
            mouthLevels[2].LeftEye = AvatarEye.Neutral;
            mouthLevels[2].RightEye = AvatarEye.Neutral;
            mouthLevels[3].Mouth = AvatarMouth.Shocked;
            mouthLevels[3].LeftEye = AvatarEye.LookUp;
            mouthLevels[3].RightEye = AvatarEye.LookUp;

            inGameAnimations[0] = "Wave";
            inGameAnimations[1] = "IdleLookAround";
            inGameAnimations[2] = "IdleShiftWeight";
            inGameAnimations[3] = "Clap";
            inGameAnimations[4] = "FixShoe";
            inGameAnimations[5] = "Stretch";
            inGameAnimations[6] = "Confused";
            inGameAnimations[7] = "IdleCheckHand";
            inGameAnimations[8] = "Laugh";
            inGameAnimations[9] = "Surprised";
            inGameAnimations[10] = "Yawn";

            inGameExpressions[0].Mouth = AvatarMouth.Happy;
            inGameExpressions[0].LeftEye = AvatarEye.Happy;
            inGameExpressions[0].RightEye = AvatarEye.Happy;
            // PhoneticL marks idle clips that have no face of their own; OnUpdate skips them and
            // lets the mouth logic set the face.
            inGameExpressions[1].Mouth = AvatarMouth.PhoneticL;
            inGameExpressions[2].Mouth = AvatarMouth.PhoneticL;
            inGameExpressions[3].Mouth = AvatarMouth.Happy;
            inGameExpressions[3].LeftEye = AvatarEye.Happy;
            inGameExpressions[3].RightEye = AvatarEye.Happy;
            inGameExpressions[4].Mouth = AvatarMouth.Neutral;
            inGameExpressions[4].RightEye = AvatarEye.Blink;
            inGameExpressions[4].LeftEye = AvatarEye.Blink;
            inGameExpressions[5].Mouth = AvatarMouth.PhoneticAi;
            inGameExpressions[5].LeftEye = AvatarEye.Yawn;
            inGameExpressions[5].RightEye = AvatarEye.Yawn;
            inGameExpressions[6].Mouth = AvatarMouth.Confused;
            inGameExpressions[6].LeftEye = AvatarEye.Confused;
            inGameExpressions[6].RightEye = AvatarEye.Confused;
            inGameExpressions[6].LeftEyebrow = AvatarEyebrow.Confused;
            inGameExpressions[6].RightEyebrow = AvatarEyebrow.Confused;
            inGameExpressions[7].Mouth = AvatarMouth.Neutral;
            inGameExpressions[7].RightEye = AvatarEye.Blink;
            inGameExpressions[7].LeftEye = AvatarEye.Blink;
            inGameExpressions[8].Mouth = AvatarMouth.Laughing;
            inGameExpressions[8].LeftEye = AvatarEye.Laughing;
            inGameExpressions[8].RightEye = AvatarEye.Laughing;
            inGameExpressions[8].LeftEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[8].RightEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[9].Mouth = AvatarMouth.Shocked;
            inGameExpressions[9].LeftEye = AvatarEye.Shocked;
            inGameExpressions[9].RightEye = AvatarEye.Shocked;
            inGameExpressions[9].LeftEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[9].RightEyebrow = AvatarEyebrow.Raised;
            inGameExpressions[10].Mouth = AvatarMouth.Shocked;
            inGameExpressions[10].LeftEye = AvatarEye.Yawn;
            inGameExpressions[10].RightEye = AvatarEye.Yawn;

            boooAnimations[0] = "Angry";
            boooExpressions[0].Mouth = AvatarMouth.Angry;
            boooExpressions[0].LeftEye = AvatarEye.Angry;
            boooExpressions[0].RightEye = AvatarEye.Angry;
            boooExpressions[0].LeftEyebrow = AvatarEyebrow.Angry;
            boooExpressions[0].RightEyebrow = AvatarEyebrow.Angry;

            boooAnimations[1] = "Confused";
            // A value copy of the Confused face, so later changes to inGameExpressions[6] don't
            // reach it.
            boooExpressions[1] = inGameExpressions[6];

            boooAnimations[2] = "Cry";
            boooExpressions[2].Mouth = AvatarMouth.Sad;
            boooExpressions[2].LeftEye = AvatarEye.Sad;
            boooExpressions[2].RightEye = AvatarEye.Sad;
            boooExpressions[2].LeftEyebrow = AvatarEyebrow.Sad;
            boooExpressions[2].RightEyebrow = AvatarEyebrow.Sad;

            cheerAnimations[0] = "Celebrate";
            cheerExpressions[0] = inGameExpressions[8];
            cheerAnimations[1] = "Clap";
            cheerExpressions[1] = inGameExpressions[3];
            cheerAnimations[2] = "Laugh";
            cheerExpressions[2] = inGameExpressions[8];

            // Sitting covers every layer; AnimateCharacter then plays the gesture clips on the
            // Shared layer.
            this.Animations.Play("Sitting", (int)AnimLayers.All);
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Runs first so animIndex and animCount below refer to the clip chosen this frame.
            AnimateCharacter();

            // animCount > 0 means a reaction clip is already playing; with 0, a cheer raised
            // during an idle clip still shows the idle face until that clip ends.
            if (cheer && animCount > 0)
            {
                if (!Dummy && Gamer.IsTalking)
                {
                    AvatarExpression exp = cheerExpressions[animIndex];
                    // While talking, the clip's eyes and brows are kept with the current mouth, so
                    // the mouth-flap shape from the last tick isn't lost each frame.
                    exp.Mouth = Expression.Mouth;
                    Expression = exp;
                }
                else
                    Expression = cheerExpressions[animIndex];
                onlyMouth = true;
            }
            else if (booo && animCount > 0)
            {
                if (!Dummy && Gamer.IsTalking)
                {
                    AvatarExpression exp = boooExpressions[animIndex];
                    exp.Mouth = Expression.Mouth;
                    Expression = exp;
                }
                else
                    Expression = boooExpressions[animIndex];
                onlyMouth = true;
            }
            else if (inGameExpressions[animIndex].Mouth != AvatarMouth.PhoneticL)
            {
                if (!Dummy && Gamer.IsTalking)
                {
                    AvatarExpression exp = inGameExpressions[animIndex];
                    exp.Mouth = Expression.Mouth;
                    Expression = exp;
                }
                else
                    Expression = inGameExpressions[animIndex];
                onlyMouth = true;
            }

            // Talking: on each timer expiry, change just the mouth if a clip face was set,
            // otherwise the whole face. Silent: a clip face is kept as is, while a face-less idle
            // clip gets mouthLevels[0].
            if (!Dummy && Gamer.IsTalking)
            {
                mouthTimer.Update(gameTime.ElapsedGameTime);
                if (mouthTimer.Expired)
                {
                    mouthTimer.Reset();
                    // E.g. NextDouble 0.5 gives 0.5 * 0.1 + 0.05 = 0.1 s until the next mouth
                    // change.
                    mouthTimer.MaxTime = TimeSpan.FromSeconds(rand.NextDouble() * 0.1 + 0.05);

                    // The mouth goes on a copy of the current face, since changing a field of the
                    // Expression property's returned value wouldn't change the avatar.
                    if (onlyMouth)
                    {
                        AvatarExpression exp = Expression;
                        exp.Mouth = mouthLevels[rand.Next(mouthLevels.Length)].Mouth;
                        Expression = exp;
                        onlyMouth = false;
                    }
                    else
                        Expression = mouthLevels[rand.Next(mouthLevels.Length)];
                }
            }
            else if (onlyMouth)
                onlyMouth = false;
            else
                Expression = mouthLevels[0];

            // Called last so the base update sees the expression set this frame.
            base.OnUpdate(gameTime);
        }

        void AnimateCharacter()
        {
            // A new clip is chosen only when the Shared layer is empty or its clip has ended, so
            // every clip plays through before the next pick.
            if (this.Animations[(int)AnimLayers.Shared] == null || this.Animations[(int)AnimLayers.Shared].Finished)
            {
                // A reaction lasts three clips; e.g. counts 1, 2, 3, then once the third has
                // finished the count returns to 0 and the flag clears, so this pick is idle.
                if (animCount > 2)
                {
                    animCount = 0;
                    cheer = false;
                    booo = false;
                }
                if (cheer)
                {
                    animIndex = rand.Next(cheerAnimations.Length);
                    AnimationPlayer player = this.Animations.Play(cheerAnimations[animIndex], (int)AnimLayers.Shared);
                    player.PingPong = true;
                    animCount++;
                }
                else if (booo)
                {
                    animIndex = rand.Next(boooAnimations.Length);
                    AnimationPlayer player = this.Animations.Play(boooAnimations[animIndex], (int)AnimLayers.Shared);
                    player.PingPong = true;
                    animCount++;
                }
                else
                {
                    // Idle picks leave animCount alone, so the idle loop runs until a flag is
                    // raised.
                    animIndex = rand.Next(inGameAnimations.Length);
                    AnimationPlayer player = this.Animations.Play(inGameAnimations[animIndex], (int)AnimLayers.Shared);
                    player.PingPong = true;
                }
            }
        }
    }

    public class ContestantStatusMessage : Message
    {
        /// <summary>
        /// Backed by byte so the status fits in the single byte that SendData writes.
        /// </summary>
        public enum StatusState : byte { Contestant, PickedForDate, IsContestant, KickedOff, KickedOffMessage };

        public byte ID;
        public StatusState Status;

        /// <summary>
        /// Fills the shared send instance with the target gamer's Id and status, then sends it from
        /// the given local gamer.
        /// </summary>
        public static void Send(LocalNetworkGamer from, NetworkGamer contestant, StatusState stat)
        {
            ContestantStatusMessage message = GetSendInstance<ContestantStatusMessage>();
            // Holding the lock while filling and sending stops another sender that locks the same
            // instance from changing ID or Status before DoSend.
            lock (message)
            {
                message.ID = contestant.Id;
                message.Status = stat;
                message.DoSend(from);
            }
        }
        private ContestantStatusMessage()
        {
        }


        /// <summary>
        /// Reliable and in order, so receivers get every status change in the order it was sent.
        /// </summary>
        protected override SendDataOptions SendDataOptions { get { return SendDataOptions.Reliable | SendDataOptions.InOrder; } }

        /// <summary>
        /// Reads in the same order SendData writes: ID byte first, then the status byte.
        /// </summary>
        protected override void RecieveData(PacketReader reader)
        {
            this.ID = reader.ReadByte();
            this.Status = (StatusState)reader.ReadByte();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(ID);
            writer.Write((byte)Status);
        }
    }
}
