/*
 * Drives a seated game-show host avatar. Each announcement method stops the current cue, starts a
 * named sound and usually marks the host as talking. OnUpdate runs every frame: it fires delayed
 * announcements, clears the talking flag when the cue ends, keeps a random idle animation on the
 * Shared layer and flaps the mouth while talking. The announcement methods and OnUpdate share
 * soundPlaying, IsTalking, introduced and the say flags. Callers queue a verdict by setting
 * sayPositive or sayNegative, and OnUpdate plays it once GameOverTimer expires.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

using DNA;
using DNA.Avatars;
using DNA.Timers;
using DNA.Drawing;
using DNA.Drawing.Animation;
using DNA.Audio;

namespace DNA.AvatarLoveConnection
{
	public class GameShowHost : Avatar
	{
		/// <summary>
		/// Cue from the latest announcement; StopSound, NewOnScreenAnnouncement and OnUpdate read
		/// its IsPlaying to know when speech has ended.
		/// </summary>
		public Cue soundPlaying;
		/// <summary>
		/// Once true, OnUpdate stops advancing introduceTimer and HitStartAnnouncement skips the
		/// host introduction.
		/// </summary>
		bool introduced = false;
		/// <summary>
		/// Set by callers; while true, OnUpdate advances GameOverTimer and plays the positive line
		/// on expiry, clearing the flag.
		/// </summary>
		public bool sayPositive = false;
		public bool sayNegative = false;
		/// <summary>
		/// Set by ShowOverAnnouncement so that OnUpdate chains the announcer prize cue after the
		/// host's prize line stops.
		/// </summary>
		bool sayPrize = false;

		/// <summary>
		/// Advances only while introduced is false; after 9 seconds of game time OnUpdate plays the
		/// host introduction.
		/// </summary>
		OneShotTimer introduceTimer = new OneShotTimer(TimeSpan.FromSeconds(9));
		/// <summary>
		/// Shared by the positive and negative paths; if both flags are set it is advanced twice
		/// per frame.
		/// </summary>
		public OneShotTimer GameOverTimer = new OneShotTimer(TimeSpan.FromSeconds(3));

		/// <summary>
		/// Lip-sync frames from neutral to shocked; index 0 is the resting face used when the host
		/// is silent, and index 3 also gives sleepy eyes.
		/// </summary>
		AvatarExpression[] mouthLevels = new AvatarExpression[4];
		/// <summary>
		/// Starts at 0.1 s; after each expiry OnUpdate re-rolls it to between 0.05 and 0.15 s.
		/// </summary>
		OneShotTimer mouthTimer = new OneShotTimer(TimeSpan.FromSeconds(.1));

		/// <summary>
		/// Paired with inGameExpressions by index: entry i is an idle animation and the face shown
		/// while it plays.
		/// </summary>
		string[] inGameAnimations = new string[8];
		/// <summary>
		/// Entries whose Mouth is PhoneticL (indices 1, 2 and 5) are never applied by OnUpdate, so
		/// lip sync or the neutral face shows instead.
		/// </summary>
		AvatarExpression[] inGameExpressions = new AvatarExpression[8];

		bool IsTalking = false;
		/// <summary>
		/// True when OnUpdate applied an idle face this frame, so lip sync swaps only the mouth,
		/// and silence keeps that face instead of resetting to neutral.
		/// </summary>
		bool onlyMouth = false;

		/// <summary>
		/// Current idle, indexing both inGameAnimations and inGameExpressions.
		/// </summary>
		int animIndex = 0;
		
		Random rand = new Random();

		public GameShowHost(AvatarDescription description)
			: base(description)
		{
			// The elements are structs set in place; fields left unset keep their default values.
			mouthLevels[0].Mouth = AvatarMouth.Neutral;
			mouthLevels[0].LeftEye = AvatarEye.Neutral;
			mouthLevels[0].RightEye = AvatarEye.Neutral;

			mouthLevels[1].Mouth = AvatarMouth.PhoneticO;
			mouthLevels[1].LeftEye = AvatarEye.Neutral;
			mouthLevels[1].RightEye = AvatarEye.Neutral;

			mouthLevels[2].Mouth = AvatarMouth.PhoneticAi;
			mouthLevels[2].LeftEye = AvatarEye.Neutral;
			mouthLevels[2].RightEye = AvatarEye.Neutral;

			mouthLevels[3].Mouth = AvatarMouth.Shocked;
			mouthLevels[3].LeftEye = AvatarEye.Sleepy;
			mouthLevels[3].RightEye = AvatarEye.Sleepy;

			inGameAnimations[0] = "Wave";
			inGameExpressions[0].Mouth = AvatarMouth.Happy;
			inGameExpressions[0].LeftEye = AvatarEye.Happy;
			inGameExpressions[0].RightEye = AvatarEye.Happy;

			inGameAnimations[1] = "IdleLookAround";
			inGameExpressions[1].Mouth = AvatarMouth.PhoneticL;

			inGameAnimations[2] = "IdleShiftWeight";
			inGameExpressions[2].Mouth = AvatarMouth.PhoneticL;

			inGameAnimations[3] = "Clap";
			inGameExpressions[3].Mouth = AvatarMouth.Happy;
			inGameExpressions[3].LeftEye = AvatarEye.Happy;
			inGameExpressions[3].RightEye = AvatarEye.Happy;

			inGameAnimations[4] = "Confused";
			inGameExpressions[4].Mouth = AvatarMouth.Confused;
			inGameExpressions[4].LeftEye = AvatarEye.Confused;
			inGameExpressions[4].RightEye = AvatarEye.Confused;
			inGameExpressions[4].LeftEyebrow = AvatarEyebrow.Confused;
			inGameExpressions[4].RightEyebrow = AvatarEyebrow.Confused;

			inGameAnimations[5] = "IdleCheckHand";
			inGameExpressions[5].Mouth = AvatarMouth.PhoneticL;

			inGameAnimations[6] = "Laugh";
			inGameExpressions[6].Mouth = AvatarMouth.Laughing;
			inGameExpressions[6].LeftEye = AvatarEye.Laughing;
			inGameExpressions[6].RightEye = AvatarEye.Laughing;
			inGameExpressions[6].LeftEyebrow = AvatarEyebrow.Raised;
			inGameExpressions[6].RightEyebrow = AvatarEyebrow.Raised;

			inGameAnimations[7] = "Surprised";
			inGameExpressions[7].Mouth = AvatarMouth.Shocked;
			inGameExpressions[7].LeftEye = AvatarEye.Shocked;
			inGameExpressions[7].RightEye = AvatarEye.Shocked;
			inGameExpressions[7].LeftEyebrow = AvatarEyebrow.Raised;
			inGameExpressions[7].RightEyebrow = AvatarEyebrow.Raised;
			
			// Sitting runs on the All layer; the random idle animations play on the Shared layer
			// above it.
			Animations.Play("Sitting", (int)AnimLayers.All);
		}

		#region announcements
		/// <summary>
		/// Trial mode plays the trial intro; a full game plays the same Host2 cue that
		/// ShowStartedAnnoucement uses.
		/// </summary>
		public void TrialIntroAnnouncement()
		{
			StopSound();
			if (Guide.IsTrialMode)
				soundPlaying = SoundManager.Instance.PlayInstance("TrialIntro");
			else
				soundPlaying = SoundManager.Instance.PlayInstance("Host2");

			IsTalking = true;
		}
		public void GameStartedAnnouncement()
		{
			StopSound();
			soundPlaying = SoundManager.Instance.PlayInstance("intro");
		}
		public void IntroduceHostAnnouncement()
		{
			StopSound();
			soundPlaying = SoundManager.Instance.PlayInstance("AnnounceHost");
		}
		/// <summary>
		/// Always silences the current cue, but plays the introduction only the first time; that
		/// introduction does not set IsTalking, so no lip sync runs for it.
		/// </summary>
		public void HitStartAnnouncement()
		{
			StopSound();
			if (!introduced)
			{
				introduced = true;
				IntroduceHostAnnouncement();
			}
		}
		public void HitPlayAnnouncement()
		{
			StopSound();
		}
		/// <summary>
		/// Marks the host introduced so the delayed introduction cannot cut into this line.
		/// </summary>
		public void HitBeOnShowAnnouncement()
		{
			StopSound();
			introduced = true;

			soundPlaying = SoundManager.Instance.PlayInstance("HostTellUs");
			IsTalking = true;
		}
		/// <summary>
		/// Clears pending verdict flags so a verdict queued earlier is not spoken during the new
		/// show.
		/// </summary>
		public void ShowStartedAnnoucement()
		{
			StopSound();

			soundPlaying = SoundManager.Instance.PlayInstance("Host2");
			IsTalking = true;

			sayNegative = false;
			sayPositive = false;
		}
		/// <summary>
		/// Does not interrupt: if a cue is still playing, the next-contestant line is skipped
		/// entirely.
		/// </summary>
		public void NewOnScreenAnnouncement()
		{
			if (soundPlaying == null || !soundPlaying.IsPlaying)
			{
				soundPlaying = SoundManager.Instance.PlayInstance("HostNextContestant");
				IsTalking = true;
			}
		}
		public void ShowOverAnnouncement()
		{
			StopSound();
			soundPlaying = SoundManager.Instance.PlayInstance("HostPrize");
			IsTalking = true;
			sayPrize = true;
		}
		public void PositiveAnnouncement()
		{
			StopSound();
			soundPlaying = SoundManager.Instance.PlayInstance("HostPositive");
			IsTalking = true;
		}
		public void NegativeAnouncement()
		{
			StopSound();
			soundPlaying = SoundManager.Instance.PlayInstance("HostNegative");
			IsTalking = true;
		}

        /// <summary>
        /// Stops immediately; soundPlaying still holds the stopped cue, so later IsPlaying checks
        /// read false.
        /// </summary>
        public void StopSound()
        {
            if (soundPlaying != null && soundPlaying.IsPlaying)
                soundPlaying.Stop(AudioStopOptions.Immediate);
        }
		#endregion

		/// <summary>
		/// Order matters: announcement state and IsTalking are settled first, then the idle is
		/// chosen, then the face is built from both.
		/// </summary>
		protected override void OnUpdate(GameTime gameTime)
		{
			if (!introduced)
			{
				introduceTimer.Update(gameTime.ElapsedGameTime);
				if (introduceTimer.Expired)
				{
					introduced = true;
					IntroduceHostAnnouncement();
				}
			}
			// The follow-up is spoken by the announcer, so IsTalking is cleared and the host's
			// mouth stops moving.
			if (sayPrize && !soundPlaying.IsPlaying)
			{
				soundPlaying = SoundManager.Instance.PlayInstance("AnnouncerPrize");
				sayPrize = false;
				IsTalking = false;
			}
			if (sayPositive)
			{
				GameOverTimer.Update(gameTime.ElapsedGameTime);
				if (GameOverTimer.Expired)
				{
					sayPositive = false;
					PositiveAnnouncement();
				}
			}
			if (sayNegative)
			{
				GameOverTimer.Update(gameTime.ElapsedGameTime);
				if (GameOverTimer.Expired)
				{
					sayNegative = false;
					NegativeAnouncement();
				}
			}

			if (IsTalking && !soundPlaying.IsPlaying)
			{
				IsTalking = false;
			}

			AnimateCharacter();

			// Idle faces are reapplied every frame; while talking, the current lip-sync mouth is
			// kept and only eyes and brows come from the idle face.
			if (inGameExpressions[animIndex].Mouth != AvatarMouth.PhoneticL)
			{
				if (IsTalking)
				{
					AvatarExpression e = inGameExpressions[animIndex];
					e.Mouth = Expression.Mouth;

					Expression = e;
				}
				else
				{
					Expression = inGameExpressions[animIndex];
				}
				onlyMouth = true;
			}

			if (IsTalking)
			{
				mouthTimer.Update(gameTime.ElapsedGameTime);
				if (mouthTimer.Expired)
				{
					mouthTimer.Reset();

					// Example: NextDouble returning 0.4 gives 0.4 × 0.1 + 0.05 = 0.09 s until the
					// next mouth change.
					mouthTimer.MaxTime = TimeSpan.FromSeconds(rand.NextDouble() * .1 + .05);
					// With an idle face present only the mouth changes; otherwise the whole
					// mouthLevels entry, eyes included, replaces the face.
					if (onlyMouth)
					{
						AvatarExpression e = Expression;
						e.Mouth = mouthLevels[rand.Next(mouthLevels.Length)].Mouth;
						Expression = e;
						onlyMouth = false;
					}
					else
						Expression = mouthLevels[rand.Next(mouthLevels.Length)];
				}
			}
			else if (onlyMouth)
			{
				// Silent with an idle face applied: the face is left as is.
				onlyMouth = false;
			}
			else
			{
				// Silent with no idle face: return to the neutral resting face.
				Expression = mouthLevels[0];
			}
			base.OnUpdate(gameTime);
		}

		private void AnimateCharacter()
		{
			// A new random idle starts on the Shared layer whenever none is playing or the last one
			// finished.
			if (Animations[(int)AnimLayers.Shared] == null || Animations[(int)AnimLayers.Shared].Finished)
			{
				// Uniform pick among all eight idles, so the same one can repeat.
				animIndex = rand.Next(inGameAnimations.Length);

				AnimationPlayer p = Animations.Play(inGameAnimations[animIndex], (int)AnimLayers.Shared);
				p.PingPong = true;
			}
		}
	}
}
