using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DNA.Drawing.Animation
{
    public struct Keyframe
    {
        public TimeSpan Time;
        public Matrix Transform;
    }

    /// <summary>
    /// A take of a model: its duration and, for each bone it moves, keyframes in time order.
    /// </summary>
    public class AnimationClip
    {
        public string Name;
        public TimeSpan Duration;
        public Dictionary<string, Keyframe[]> Channels = new Dictionary<string, Keyframe[]>();
    }

    /// <summary>
    /// Plays a clip: once, looping, or forward then back (PingPong, ending after twice its duration).
    /// </summary>
    public class AnimationPlayer
    {
        public readonly AnimationClip Clip;
        public bool Looping;
        public bool PingPong;
        TimeSpan _time;
        bool _playing;

        public AnimationPlayer(AnimationClip clip)
        {
            Clip = clip;
        }

        public void Play()
        {
            _time = TimeSpan.Zero;
            _playing = true;
        }

        TimeSpan Length
        {
            get { return PingPong ? Clip.Duration + Clip.Duration : Clip.Duration; }
        }

        public bool Finished
        {
            get { return !Looping && _time >= Length; }
        }

        public void Update(TimeSpan elapsed)
        {
            if (!_playing)
            {
                return;
            }
            _time += elapsed;
            if (Looping && Length > TimeSpan.Zero)
            {
                _time = TimeSpan.FromTicks(_time.Ticks % Length.Ticks);
            }
            else if (_time > Length)
            {
                _time = Length;
            }
        }

        /// <summary>
        /// Where in the clip the player is: PingPong's second half runs back from the end.
        /// </summary>
        public TimeSpan ClipTime
        {
            get { return _time > Clip.Duration ? Clip.Duration + Clip.Duration - _time : _time; }
        }

        /// <summary>
        /// Sets each moved bone to its transform at ClipTime, between the keyframes around it.
        /// </summary>
        public void Pose(Skeleton skeleton)
        {
            TimeSpan time = ClipTime;
            foreach (var channel in Clip.Channels)
            {
                Bone bone = skeleton[channel.Key];
                Keyframe[] frames = channel.Value;
                if (bone == null || frames.Length == 0)
                {
                    continue;
                }
                int next = Array.FindIndex(frames, f => f.Time > time);
                if (next <= 0)
                {
                    bone.Transform = frames[next < 0 ? frames.Length - 1 : 0].Transform;
                    continue;
                }
                Keyframe a = frames[next - 1], b = frames[next];
                float amount = (float)((time - a.Time).TotalSeconds / (b.Time - a.Time).TotalSeconds);
                bone.Transform = Matrix.Lerp(a.Transform, b.Transform, amount);
            }
        }
    }

    /// <summary>
    /// Reads the clips that DNA.Content.Pipeline writes into a model's Tag.
    /// </summary>
    public class AnimationClipsReader : ContentTypeReader<Dictionary<string, AnimationClip>>
    {
        protected override Dictionary<string, AnimationClip> Read(ContentReader input, Dictionary<string, AnimationClip> existingInstance)
        {
            var clips = new Dictionary<string, AnimationClip>();
            for (int count = input.ReadInt32(); count > 0; count--)
            {
                var clip = new AnimationClip { Name = input.ReadString(), Duration = TimeSpan.FromTicks(input.ReadInt64()) };
                for (int channels = input.ReadInt32(); channels > 0; channels--)
                {
                    string bone = input.ReadString();
                    var frames = new Keyframe[input.ReadInt32()];
                    for (int i = 0; i < frames.Length; i++)
                    {
                        frames[i] = new Keyframe { Time = TimeSpan.FromTicks(input.ReadInt64()), Transform = input.ReadMatrix() };
                    }
                    clip.Channels[bone] = frames;
                }
                clips[clip.Name] = clip;
            }
            return clips;
        }
    }
}
