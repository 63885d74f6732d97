// Stand-in for Xbox Live's avatar types (Microsoft.Xna.Framework.GamerServices), which MonoGame does not
// have: a description with a body type and the expression parts, with the values the games use. The console
// drew avatars with its own renderer; that renderer is not rebuilt, so nothing here draws.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male
    }

    public class AvatarDescription
    {
        static readonly Random random = new Random();

        public AvatarBodyType BodyType { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            lock (random)
            {
                return new AvatarDescription { BodyType = (AvatarBodyType)random.Next(2) };
            }
        }
    }

    public enum AvatarMouth
    {
        Neutral, Angry, Confused, Happy, Laughing, PhoneticAi, PhoneticDth, PhoneticEe, PhoneticFv, PhoneticL, PhoneticO, Sad, Shocked, Surprised
    }

    public enum AvatarEye
    {
        Neutral, Angry, Blink, Confused, Happy, Laughing, LookUp, Sad, Shocked, Sleepy, Squint, Surprised, Yawn
    }

    public enum AvatarEyebrow
    {
        Neutral, Angry, Confused, Raised, Sad
    }

    public struct AvatarExpression
    {
        public AvatarMouth Mouth;
        public AvatarEye LeftEye;
        public AvatarEye RightEye;
        public AvatarEyebrow LeftEyebrow;
        public AvatarEyebrow RightEyebrow;
    }
}
