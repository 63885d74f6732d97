/*
 * Holds one question with three answers and a weight row for each answer. It draws them at the
 * bottom of the title-safe area with a controller button icon beside each answer, and scores a
 * chosen answer against a character's personality values. AskQuestion must supply the sprite batch
 * and fonts before questionScreen_BeforeDraw runs, because drawing uses them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DNA.Avatars;
using DNA.Audio;
using DNA.Drawing;
using DNA.Drawing.Animation;

namespace DNA.AvatarLoveConnection
{
    class Question
    {
        string QuestionAsked;
        string[] Answers;
        /// <summary>
        /// Indexed [answer][trait]; each row used needs at least numberPersonalities entries.
        /// </summary>
        int[][] PersonalityValues;

        SpriteBatch SpriteBatch;
        SpriteFont Font;
        SpriteFont LargeFont;

        /// <summary>
        /// Trait count used by AnswerQuestion; CharacterPersonalityValues needs at least this many
        /// entries.
        /// </summary>
        int numberPersonalities = 6;

        public Question(string question, string[] answers, int[][] personalityValues) 
        {
            QuestionAsked = question;
            Answers = answers;
            PersonalityValues = personalityValues;
        }

        public void questionScreen_BeforeDraw(DrawEventArgs e)
        {
            Rectangle titleSafeArea = e.Device.Viewport.TitleSafeArea;

            Vector2 text = Font.MeasureString("OK");
            // Icons are scaled to the text line height; for example, 30 px text with a 60 px tall,
            // 60 px wide A icon gives scale 0.5 and a 30 px width.
            float scale = text.Y / ControllerImages.A.Height;
            int aSize = (int)(ControllerImages.A.Width * scale);

            // The average width of the three answers centres the answer block; only answers 0 to 2
            // are ever drawn.
            float Length = Font.MeasureString(Answers[0]).X + Font.MeasureString(Answers[1]).X + Font.MeasureString(Answers[2]).X;
            Length = Length / 3f;

            int left = titleSafeArea.Center.X - (int)(Length / 2.0f);

            SpriteBatch.Begin();

            DrawingTools.DrawOutlinedText(SpriteBatch, LargeFont, QuestionAsked, new Vector2(titleSafeArea.Center.X - LargeFont.MeasureString(QuestionAsked).X / 2.0f, titleSafeArea.Bottom - (text.Y * 3f + LargeFont.MeasureString("OK").Y)), Color.White, Color.Black, 1);
            // Rows stack upward from the bottom edge: X three lines up, A two, B one, with the
            // question one large-font line above the X row.
            SpriteBatch.Draw(ControllerImages.X, new Rectangle(left, (int)(titleSafeArea.Bottom - text.Y * 3f), aSize, (int)text.Y), Color.White);
            DrawingTools.DrawOutlinedText(SpriteBatch, Font, Answers[0], new Vector2(left + aSize, titleSafeArea.Bottom - text.Y * 3f), Color.White, Color.Black, 1);

            SpriteBatch.Draw(ControllerImages.A, new Rectangle(left, (int)(titleSafeArea.Bottom - text.Y * 2f), aSize, (int)text.Y), Color.White);
            DrawingTools.DrawOutlinedText(SpriteBatch, Font, Answers[1], new Vector2(left + aSize, titleSafeArea.Bottom - text.Y * 2f), Color.White, Color.Black, 1);

            SpriteBatch.Draw(ControllerImages.B, new Rectangle(left, (int)(titleSafeArea.Bottom - text.Y), aSize, (int)text.Y ), Color.White);
            DrawingTools.DrawOutlinedText(SpriteBatch, Font, Answers[2], new Vector2(left + aSize, titleSafeArea.Bottom - text.Y), Color.White, Color.Black, 1);

            SpriteBatch.End();
        }
        public void AskQuestion(SpriteBatch spriteBatch, SpriteFont font, SpriteFont largefont)
        {
            SpriteBatch = spriteBatch;
            Font = font;
            LargeFont = largefont;
        }
        /// <summary>
        /// Dot product of the answer's weight row with the character's values; for example, row
        /// {2,0,1,0,0,0} with character {3,5,1,4,0,2} gives 6 + 0 + 1 = 7.
        /// </summary>
        public int AnswerQuestion( int AnswerIndex, int[] CharacterPersonalityValues)
        {
            int outval = 0;
            for (int m = 0; m < numberPersonalities; m++)
            {
                outval += PersonalityValues[AnswerIndex][m] * CharacterPersonalityValues[m];
            }
            return outval;
        }
    }
}
