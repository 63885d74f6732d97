// Stand-in for Xbox Live's gamer services (Microsoft.Xna.Framework.GamerServices), which MonoGame does
// not have. It is not the real service: one local profile signs in, the Guide's message box is written to
// standard output and answered with its focus button, and the marketplace shows the offer and never sells,
// so the game stays in trial mode unless a test's own call sets SimulateTrialMode to false.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    /// <summary>
    /// What StartGamerServices adds to the game's components; the stand-in needs no work each frame.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Unpaid: true until a test's own call sets it to false.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// Signs the local profile (named after the OS user) in on the first free controller.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (SignedInGamer.SignedInGamers[i] == null)
                {
                    SignedInGamer.SignedInGamers.Add(new SignedInGamer(Environment.UserName, i));
                    return;
                }
            }
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[Guide] " + title + ": " + text + " [" + string.Join("] [", buttons) + "] -> " + focusButton);
            var result = new MessageBoxResult(focusButton, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxResult)result).Button;
        }

        /// <summary>
        /// Shows the offer; the stand-in never completes a purchase.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Guide] Marketplace: full game offered to " + player + "; not purchased");
        }

        class MessageBoxResult : IAsyncResult
        {
            public readonly int? Button;

            public MessageBoxResult(int? button, object state)
            {
                Button = button;
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class Gamer
    {
        public Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>
        /// The machine's default microphone counts as this gamer's headset.
        /// </summary>
        public bool IsHeadset(Microphone microphone)
        {
            return microphone != null && microphone == Microphone.Default;
        }

        /// <summary>
        /// Signs the gamer on that controller out, as pulling the profile would; for tests.
        /// </summary>
        public static void SignOut(PlayerIndex playerIndex)
        {
            var gamer = SignedInGamers[playerIndex];
            if (gamer != null)
            {
                SignedInGamers.Remove(gamer);
                if (SignedOut != null)
                {
                    SignedOut(null, new SignedOutEventArgs(gamer));
                }
            }
        }
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index]
        {
            get { return Find(g => g.PlayerIndex == index); }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
