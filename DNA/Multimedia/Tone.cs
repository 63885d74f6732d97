using System;

namespace DNA.Multimedia.Audio
{
    public enum Notes
    {
        C,
        CSharp,
        D,
        DSharp,
        E,
        F,
        FSharp,
        G,
        GSharp,
        A,
        ASharp,
        B
    }

    public struct Frequency
    {
        public double Hertz;

        public static Frequency FromHertz(double hertz)
        {
            return new Frequency { Hertz = hertz };
        }
    }

    /// <summary>
    /// A note of equal temperament (A4 = 440 Hz) and how far a heard frequency is from it. A new Tone
    /// is no note: no name and 0 Hz.
    /// </summary>
    public class Tone
    {
        static readonly string[] names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        public Notes BaseNote;
        public int Octive;
        public Frequency Frequency;

        /// <summary>
        /// How far Frequency is from the note, from -1 to 1: ±1 is half a semitone flat or sharp.
        /// </summary>
        public float Detune;

        public string NoteName
        {
            get { return Frequency.Hertz > 0 ? names[(int)BaseNote] : ""; }
        }

        /// <summary>
        /// The nearest note to the frequency, with the detune of the frequency from it.
        /// </summary>
        public static Tone FromFrequency(Frequency frequency)
        {
            // Semitones from C0, where A4 is 57 semitones above C0.
            double semitones = 12 * Math.Log2(frequency.Hertz / 440.0) + 57;
            int nearest = (int)Math.Round(semitones);
            return new Tone
            {
                BaseNote = (Notes)(((nearest % 12) + 12) % 12),
                Octive = (int)Math.Floor(nearest / 12.0),
                Frequency = frequency,
                Detune = (float)((semitones - nearest) * 2),
            };
        }

        /// <summary>
        /// The note's exact pitch.
        /// </summary>
        public static Tone FromNote(Notes note, int octave)
        {
            int semitones = octave * 12 + (int)note;
            return new Tone
            {
                BaseNote = note,
                Octive = octave,
                Frequency = Frequency.FromHertz(440.0 * Math.Pow(2, (semitones - 57) / 12.0)),
            };
        }
    }
}
