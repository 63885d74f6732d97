namespace GuitarTuner360
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Hands control to the shared game runner with this game type and a web address
            // string.
            DNA.TASGame.Run<GuitarTunerGame>("http://www.tunermaker.example");
        }
    }
}
