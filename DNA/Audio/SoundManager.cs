using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace DNA.Audio
{
    /// <summary>
    /// The game's XACT sounds: one engine, wave bank and sound bank, updated each frame.
    /// </summary>
    public class SoundManager
    {
        public static readonly SoundManager Instance = new SoundManager();

        AudioEngine _engine;
        WaveBank _waveBank;
        SoundBank _soundBank;

        /// <summary>
        /// Opens Content/name.xgs, .xwb and .xsb.
        /// </summary>
        public void Load(string name)
        {
            string path = Path.Combine("Content", name);
            _engine = new AudioEngine(path + ".xgs");
            _waveBank = new WaveBank(_engine, path + ".xwb");
            _soundBank = new SoundBank(_engine, path + ".xsb");
        }

        /// <summary>
        /// Plays the cue and hands it back so the caller can follow or stop it.
        /// </summary>
        public Cue PlayInstance(string name)
        {
            Cue cue = _soundBank.GetCue(name);
            cue.Play();
            return cue;
        }

        public void Update()
        {
            if (_engine != null)
            {
                _engine.Update();
            }
        }
    }

    /// <summary>
    /// 16-bit PCM samples, interleaved when there are two channels.
    /// </summary>
    public class PCMData
    {
        public int SampleRate;
        public int Channels;
        public byte[] Data;

        /// <summary>
        /// Reads a RIFF/WAVE file of 16-bit PCM, mono or stereo; anything else throws InvalidDataException.
        /// </summary>
        public static PCMData LoadWav(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (new string(reader.ReadChars(4)) != "RIFF")
            {
                throw new InvalidDataException("Not a RIFF file");
            }
            reader.ReadInt32();
            if (new string(reader.ReadChars(4)) != "WAVE")
            {
                throw new InvalidDataException("Not a WAVE file");
            }
            PCMData pcm = null;
            while (true)
            {
                string chunk = new string(reader.ReadChars(4));
                int length = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    byte[] format = reader.ReadBytes(length + (length & 1));
                    int channels = BitConverter.ToInt16(format, 2);
                    if (BitConverter.ToInt16(format, 0) != 1 || BitConverter.ToInt16(format, 14) != 16 || channels < 1 || channels > 2)
                    {
                        throw new InvalidDataException("Only 16-bit PCM, mono or stereo, is supported");
                    }
                    pcm = new PCMData { Channels = channels, SampleRate = BitConverter.ToInt32(format, 4) };
                }
                else if (chunk == "data")
                {
                    if (pcm == null)
                    {
                        throw new InvalidDataException("The data chunk comes before the format chunk");
                    }
                    pcm.Data = reader.ReadBytes(length);
                    return pcm;
                }
                else
                {
                    reader.ReadBytes(length + (length & 1));
                }
            }
        }
    }
}
