using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Runs a game frame by frame and presses player one's buttons through the controller stand-in.
    /// </summary>
    static class GameDriver
    {
        public static void Frames(this Game game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                game.RunOneFrame();
            }
        }

        public static void Press(this Game game, Buttons buttons)
        {
            KeyboardController.TestButtons = buttons;
            game.RunOneFrame();
            KeyboardController.TestButtons = 0;
            game.RunOneFrame();
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most the given seconds.
        /// </summary>
        public static bool Until(this Game game, Func<bool> condition, double seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                game.RunOneFrame();
            }
            return true;
        }

        public static T Get<T>(this object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// Disposes the game but not the sound system: Game.Dispose shuts it down, and MonoGame does not
        /// bring it back whole for the next game of the same process. The programs run one game a process.
        /// </summary>
        public static void Close(this Game game)
        {
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
            object initialized = state.GetValue(null);
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
            game.Dispose();
            state.SetValue(null, initialized);
        }

        /// <summary>
        /// Nobody signed in, the trial in force and no button held.
        /// </summary>
        public static void Reset()
        {
            foreach (var gamer in SignedInGamer.SignedInGamers.ToArray())
            {
                SignedInGamer.SignOut(gamer.PlayerIndex);
            }
            Guide.SimulateTrialMode = true;
            KeyboardController.TestButtons = 0;
        }
    }
}
