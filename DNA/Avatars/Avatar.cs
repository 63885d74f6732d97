using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DNA.Drawing;
using DNA.Drawing.Animation;

namespace DNA.Avatars
{
    public enum AnimLayers
    {
        All = 0,
        Shared = 1
    }

    /// <summary>
    /// An avatar in the scene: its description, its face, and layers of clip players advanced each
    /// update. The console's renderer drew avatars; it is not rebuilt, so an avatar draws nothing.
    /// </summary>
    public class Avatar : Entity
    {
        static Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();

        public readonly AvatarDescription Description;
        public AvatarExpression Expression;
        public readonly AvatarAnimations Animations = new AvatarAnimations();

        public Avatar(AvatarDescription description)
        {
            Description = description;
        }

        /// <summary>
        /// The avatar clips every avatar plays from, by name; set once after loading them.
        /// </summary>
        public static void SetAnimationClips(Dictionary<string, AnimationClip> avatarClips)
        {
            clips = avatarClips;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            Animations.Update(gameTime.ElapsedGameTime);
            base.OnUpdate(gameTime);
        }

        public class AvatarAnimations
        {
            readonly List<AnimationPlayer> _layers = new List<AnimationPlayer>();

            /// <summary>
            /// The player on that layer, or null.
            /// </summary>
            public AnimationPlayer this[int layer]
            {
                get { return layer < _layers.Count ? _layers[layer] : null; }
            }

            /// <summary>
            /// Starts the avatar clip of that name on the layer, replacing what played there.
            /// </summary>
            public AnimationPlayer Play(string name, int layer)
            {
                while (_layers.Count <= layer)
                {
                    _layers.Add(null);
                }
                var player = new AnimationPlayer(clips[name]);
                player.Play();
                _layers[layer] = player;
                return player;
            }

            internal void Update(TimeSpan elapsed)
            {
                foreach (AnimationPlayer player in _layers)
                {
                    if (player != null)
                    {
                        player.Update(elapsed);
                    }
                }
            }
        }
    }
}
