/*
 * Entry point: initialises the shared assembly support, then runs the game loop with
 * AvatarLoveConnectionGame as the game type.
 */
using DNA;
using DNA.Avatars;
using DNA.Drawing;
using DNA.Reflection;

namespace DNA.AvatarLoveConnection
{
    #region Program


    static class Program
    {
        #region Main
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            CommonAssembly.Initalize();
            DNAGame.Run<AvatarLoveConnectionGame>("www.game-studio.example");
        }

        #endregion
    }

    #endregion
}
