using System;

namespace DNA.Timers
{
    /// <summary>
    /// Counts elapsed time up to MaxTime, then stays expired until Reset.
    /// </summary>
    public class OneShotTimer
    {
        public TimeSpan MaxTime;
        public TimeSpan ElapsedTime;

        public OneShotTimer(TimeSpan maxTime)
        {
            MaxTime = maxTime;
        }

        public bool Expired
        {
            get { return ElapsedTime >= MaxTime; }
        }

        public void Update(TimeSpan elapsed)
        {
            ElapsedTime += elapsed;
        }

        public void Reset()
        {
            ElapsedTime = TimeSpan.Zero;
        }
    }
}
