/*
 * Wraps the stage model. The constructor hangs seat, audience and camera entities off named
 * skeleton bones, starts the model's animation clip and binds a 512x384 render target as the
 * SCREEN mesh's texture. Each update copies the camera bones' current transforms to the cameras so
 * they follow the animated clip. Audience seats form a pool that GetOpenSeat draws from at random
 * and ReturnSeat refills.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DNA.Drawing;
using DNA.Drawing.Animation;

namespace DNA.AvatarLoveConnection
{
	public class StageEntity : ModelEntity
	{
		/// <summary>
		/// Same order as cameraNames; OnUpdate relies on index i matching.
		/// </summary>
		public List<Camera> cameras = new List<Camera>();
		public RenderTarget2D offScreenTarget;
		public Entity ContestantSeat;
		public Entity HostSeat;
        public AnimationPlayer movingCamera;

		List<Entity> AudienceSeats = new List<Entity>();
		
		/// <summary>
		/// Each name must be a bone in the skeleton; index i pairs with fieldOfViews[i].
		/// </summary>
		string[] cameraNames = 
		{
			"Camera_AllThree",
			"Camera_Host",
			"Camera_CloseUp",
			"Camera_Audience1",
			"Camera_Audience2",
			"Camera_Audience3",
			"Camera_LongShot",
			"Camera_Dolly",
		};

		/// <summary>
		/// Degrees, converted with Angle.FromDegrees.
		/// </summary>
		float[] fieldOfViews =
		{
			55f,
			50f,
			40f,
			40f,
			40f,
			55f,
			45f,
			45f,
		};

		Random rand = new Random();
		public StageEntity( AvatarLoveConnectionGame game, Model model)
			: base(model)
		{
			ContestantSeat = new Entity();
			ContestantSeat.LocalToParent = this.Skeleton["Mark_Contestant"].Transform;

			HostSeat = new Entity();
			HostSeat.LocalToParent = this.Skeleton["Mark_Host"].Transform;

			Children.Add(ContestantSeat);
			Children.Add(HostSeat);

            // The clip animates the camera bones that OnUpdate copies every frame.
            movingCamera = PlayClip("Take 001",false);
            movingCamera.Play();
            for (int i = 0; i < Skeleton.Count; i++)
            {
                // Every bone whose name contains Mark_Audience becomes a free seat.
                if (Skeleton[i].Name.Contains("Mark_Audience"))
                {
                    Entity e = new Entity();
                    e.LocalToParent= Skeleton[i].Transform;
                    AudienceSeats.Add(e);
                    Children.Add(e);
                }
            }
			for (int i = 0; i < cameraNames.Length; i++)
			{
				PerspectiveCamera c;

				c = new PerspectiveCamera();
				c.FieldOfView = Angle.FromDegrees( fieldOfViews[i]);
				cameras.Add(c);
				c.Name = cameraNames[i];
				
				this.Children.Add(c);

				c.LocalToParent = this.Skeleton[cameraNames[i]].Transform;
			}

			for (int i = 0; i < model.Meshes.Count; i++)
			{
				ModelMesh mm = model.Meshes[i];
				
				if (mm.Name == "SCREEN")
				{
					foreach (Effect effect in mm.Effects)
					{
						EffectParameter param = effect.Parameters["diffuseTexture"];

						if (param != null)
						{
							// Created for each SCREEN effect that has a diffuseTexture parameter;
							// with several, each gets its own target and the field keeps the last.
							offScreenTarget = new RenderTarget2D(game.GraphicsDevice, 512, 384, false,
						SurfaceFormat.Color, DepthFormat.Depth16);
							param.SetValue(offScreenTarget);
						}
					}
				}
			}
		}
		/// <summary>
		/// Removes the chosen seat from the pool so no two avatars share it; with the pool empty,
		/// indexing the list throws.
		/// </summary>
		public void GetOpenSeat(Entity avatar)
		{
			Entity seat = AudienceSeats[rand.Next(AudienceSeats.Count)];
			AudienceSeats.Remove(seat);
			seat.Children.Add(avatar);
		}
		/// <summary>
		/// Expects the avatar to be parented to a seat from GetOpenSeat; the parent is read before
		/// detaching.
		/// </summary>
		public void ReturnSeat(Entity avatar)
		{
			AudienceSeats.Add(avatar.Parent);
			avatar.RemoveFromParent();
		}
		protected override void OnUpdate(GameTime gameTime)
		{
			for (int i = 0; i < cameras.Count; i++)
			{
				cameras[i].LocalToParent = this.Skeleton[cameraNames[i]].Transform;
			}
			base.OnUpdate(gameTime);
		}
	}
}
