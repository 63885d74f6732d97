/*
 * Gathers every animation take in an imported node tree into one clip per take name, stores that
 * table in the processed model's Tag, and serializes it for the runtime. Process walks the tree
 * with Collect before the base processor builds the model. AnimationClipsWriter writes a fixed
 * layout that the runtime reader must read in the same order: clip count; per clip its name,
 * duration ticks and channel count; per channel its name, keyframe count and each keyframe's time
 * ticks and transform.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace DNA.Content.Pipeline
{
    /// <summary>
    /// The animation takes of a model's node tree, by name; written for DNA's AnimationClipsReader.
    /// </summary>
    public class AnimationClipsContent : Dictionary<string, AnimationContent>
    {
    }

    /// <summary>
    /// A model processor that keeps the animation takes of the whole node tree in Model.Tag, which
    /// MonoGame's ModelProcessor drops.
    /// </summary>
    [ContentProcessor(DisplayName = "Animated Model - DNA")]
    public class AnimatedModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            var clips = new AnimationClipsContent();
            Collect(input, clips);
            ModelContent model = base.Process(input, context);
            model.Tag = clips;
            return model;
        }

        static void Collect(NodeContent node, AnimationClipsContent clips)
        {
            foreach (var take in node.Animations)
            {
                AnimationContent clip;
                // A take found on several nodes becomes one clip, with the duration of the first
                // node visited; parents are visited before their children.
                if (!clips.TryGetValue(take.Key, out clip))
                {
                    clip = new AnimationContent { Name = take.Key, Duration = take.Value.Duration };
                    clips.Add(take.Key, clip);
                }
                foreach (var channel in take.Value.Channels)
                {
                    // Channels are keyed by name, so a later node with a channel of the same name
                    // replaces the earlier one instead of adding a second.
                    clip.Channels[channel.Key] = channel.Value;
                }
            }
            foreach (NodeContent child in node.Children)
            {
                Collect(child, clips);
            }
        }
    }

    [ContentTypeWriter]
    public class AnimationClipsWriter : ContentTypeWriter<AnimationClipsContent>
    {
        protected override void Write(ContentWriter output, AnimationClipsContent clips)
        {
            output.Write(clips.Count);
            foreach (AnimationContent clip in clips.Values)
            {
                output.Write(clip.Name);
                output.Write(clip.Duration.Ticks);
                output.Write(clip.Channels.Count);
                foreach (var channel in clip.Channels)
                {
                    output.Write(channel.Key);
                    output.Write(channel.Value.Count);
                    foreach (AnimationKeyframe frame in channel.Value)
                    {
                        output.Write(frame.Time.Ticks);
                        output.Write(frame.Transform);
                    }
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // This string must match the runtime reader's full type name and assembly, or the
            // content cannot be loaded.
            return "DNA.Drawing.Animation.AnimationClipsReader, DNA";
        }
    }
}
