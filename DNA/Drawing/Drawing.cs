/*
 * Holds drawing helpers: the arguments that screens get when drawn, an outlined-text routine that
 * MenuScreen uses for its buttons, and controller button textures kept in static fields after one
 * load from a content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DNA.Drawing
{
    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(GraphicsDevice device, GameTime gameTime)
        {
            Device = device;
            GameTime = gameTime;
        }

        public GraphicsDevice Device { get; private set; }
        public GameTime GameTime { get; private set; }
    }

    public static class DrawingTools
    {
        /// <summary>
        /// Draws the text in outlineColor shifted up to outlineWidth pixels each way, then in color on top.
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, Color outlineColor, int outlineWidth)
        {
            // With outlineWidth 2, x and y each run from -2 to 2, giving 24 offset copies in
            // outlineColor before the main text; 0 or a negative width draws only the main text.
            for (int x = -outlineWidth; x <= outlineWidth; x++)
            {
                for (int y = -outlineWidth; y <= outlineWidth; y++)
                {
                    // The centre offset is left out here because the text is drawn there in color
                    // last, so it lands on top of the outline.
                    if (x != 0 || y != 0)
                    {
                        spriteBatch.DrawString(font, text, position + new Vector2(x, y), outlineColor);
                    }
                }
            }
            spriteBatch.DrawString(font, text, position, color);
        }
    }

    /// <summary>
    /// The controller's button images, from Content/ControllerImages.
    /// </summary>
    public static class ControllerImages
    {
        public static Texture2D A;
        public static Texture2D B;
        public static Texture2D X;
        public static Texture2D Back;
        public static Texture2D Start;
        public static Texture2D LeftThumstick;

        /// <summary>
        /// The fields stay null until this runs; each name is a path under the content manager's
        /// root directory.
        /// </summary>
        public static void Load(ContentManager content)
        {
            A = content.Load<Texture2D>("ControllerImages\\A");
            B = content.Load<Texture2D>("ControllerImages\\B");
            X = content.Load<Texture2D>("ControllerImages\\X");
            Back = content.Load<Texture2D>("ControllerImages\\Back");
            Start = content.Load<Texture2D>("ControllerImages\\Start");
            LeftThumstick = content.Load<Texture2D>("ControllerImages\\LeftThumstick");
        }
    }
}
