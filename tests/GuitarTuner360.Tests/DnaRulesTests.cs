/*
 * Checks the audio and screen library rules in isolation, without running a game: WAV loading,
 * note naming from frequency, pitch analysis, sample conversion, looping playback and screen
 * stacking. Wav and Signal build the inputs in memory, Analyze feeds a signal through a fresh
 * analyzer the way a live capture would, and Collector and Recorder capture what the processors
 * and screens pass on or report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DNA.Audio;
using DNA.Audio.SignalProcessing;
using DNA.Audio.SignalProcessing.Processors;
using DNA.Drawing.UI;
using DNA.Input;
using DNA.Multimedia.Audio;
using Xunit;

namespace Tests
{
    public class DnaRulesTests
    {
        /// <summary>
        /// Writes a minimal RIFF/WAVE file with a 16-byte fmt chunk at 22050 Hz, so each test can
        /// vary only the format tag, channel count and bit depth.
        /// </summary>
        static byte[] Wav(short format, short channels, short bits, byte[] data)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write("RIFF".ToCharArray());
            // RIFF size counts everything after this field: 4 bytes of "WAVE", 24 of fmt chunk and
            // 8 of data header, hence 36 plus the data.
            writer.Write(36 + data.Length);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write(format);
            writer.Write(channels);
            writer.Write(22050);
            // Byte rate and block align follow from the arguments; for 2 channels of 16 bits they
            // are 88200 and 4.
            writer.Write(22050 * channels * bits / 8);
            writer.Write((short)(channels * bits / 8));
            writer.Write(bits);
            writer.Write("data".ToCharArray());
            writer.Write(data.Length);
            writer.Write(data);
            return stream.ToArray();
        }

        [Fact]
        public void LoadWavReadsSixteenBitPcmAndRefusesTheRest()
        {
            byte[] samples = { 1, 0, 2, 0, 3, 0, 4, 0 };
            // Eight bytes at 2 channels and 16 bits make two frames, and the bytes must come back
            // unchanged.
            PCMData pcm = PCMData.LoadWav(new MemoryStream(Wav(1, 2, 16, samples)));
            Assert.Equal(2, pcm.Channels);
            Assert.Equal(22050, pcm.SampleRate);
            Assert.Equal(samples, pcm.Data);

            // Rejected in turn: 8-bit samples, a format tag other than 1, and a stream too short
            // to hold a header.
            Assert.Throws<InvalidDataException>(() => PCMData.LoadWav(new MemoryStream(Wav(1, 1, 8, samples))));
            Assert.Throws<InvalidDataException>(() => PCMData.LoadWav(new MemoryStream(Wav(3, 1, 16, samples))));
            Assert.Throws<InvalidDataException>(() => PCMData.LoadWav(new MemoryStream(new byte[12])));
        }

        [Fact]
        public void ToneFindsTheNearestNoteAndItsDetune()
        {
            Tone e2 = Tone.FromFrequency(Frequency.FromHertz(82.41));
            Assert.Equal(("E", 2), (e2.NoteName, e2.Octive));
            Assert.InRange(e2.Detune, -0.01f, 0.01f);

            // A quarter of a semitone sharp of A4 is half of the way to the next note's border.
            Tone sharp = Tone.FromFrequency(Frequency.FromHertz(440 * Math.Pow(2, 0.25 / 12)));
            // Detune runs from -1 to 1 across half a semitone each way, so 0.25 semitone reads as
            // 0.5 and 0.4 semitone flat reads as -0.8.
            Assert.Equal(("A", 4), (sharp.NoteName, sharp.Octive));
            Assert.Equal(0.5f, sharp.Detune, 3);

            Tone flat = Tone.FromFrequency(Frequency.FromHertz(185 * Math.Pow(2, -0.4 / 12)));
            Assert.Equal(("F#", 3), (flat.NoteName, flat.Octive));
            Assert.Equal(-0.8f, flat.Detune, 2);

            // FromNote goes the other way, from note and octave back to the pitch.
            Assert.Equal(82.41, Tone.FromNote(Notes.E, 2).Frequency.Hertz, 2);
            Assert.Equal(261.63, Tone.FromNote(Notes.C, 4).Frequency.Hertz, 2);
            Assert.Equal("", new Tone().NoteName);
        }

        static float[] Signal(params (double Hertz, double Amplitude)[] partials)
        {
            // One window plus one hop of samples at 44100 Hz, enough for the analyzer to have a
            // full window to examine.
            var samples = new float[AnaylzeProcessor.WindowSize + AnaylzeProcessor.HopSize];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)partials.Sum(p => p.Amplitude * Math.Sin(2 * Math.PI * p.Hertz * i / 44100));
            }
            return samples;
        }

        static AnaylzeProcessor Analyze(float[] samples)
        {
            var analyzer = new AnaylzeProcessor();
            analyzer.Start(44100, 1);
            // Feeds 1024-sample blocks as a capture would; Take shortens the last block when the
            // length is not a multiple of 1024.
            for (int i = 0; i < samples.Length; i += 1024)
            {
                analyzer.Process(samples.Skip(i).Take(1024).ToArray());
            }
            return analyzer;
        }

        [Fact]
        public void TheAnalyzerScalesAFullScaleSineToOne()
        {
            var analyzer = Analyze(Signal((440, 1)));
            // The strongest bin's magnitude must come out near 1 for an amplitude of 1, and the
            // primary frequency within half a hertz.
            Assert.InRange(analyzer.FrequenciesSorted[0].Magnitude, 0.85f, 1.05f);
            Assert.InRange(analyzer.PrimaryFrequency.Hertz, 439.5, 440.5);
        }

        [Fact]
        public void TheAnalyzerFindsTheFundamentalUnderStrongerHarmonics()
        {
            // The second harmonic is four times the fundamental, so it tops the sorted bins, yet
            // the primary must still be the 82.41 Hz fundamental.
            var analyzer = Analyze(Signal((82.41, 0.1), (164.82, 0.4), (247.23, 0.3)));
            Assert.InRange(analyzer.FrequenciesSorted[0].Frequency.Hertz, 160, 170);
            Assert.InRange(analyzer.PrimaryFrequency.Hertz, 82, 83);

            // The third harmonic strongest, and nothing at one and a half times the fundamental.
            analyzer = Analyze(Signal((110, 0.1), (330, 0.5)));
            // Halving the strongest peak would give 165 Hz here; the analyzer must reach 110
            // instead.
            Assert.InRange(analyzer.PrimaryFrequency.Hertz, 109.5, 110.5);

            // Silence yields 0 Hz rather than a spurious pitch.
            Assert.Equal(0, Analyze(new float[AnaylzeProcessor.WindowSize]).PrimaryFrequency.Hertz);
        }

        /// <summary>
        /// Records every sample block it is handed and passes it on unchanged, so a test can see a
        /// group's output.
        /// </summary>
        class Collector : SignalProcessor<float[]>
        {
            public readonly List<float> Samples = new List<float>();

            public override float[] Process(float[] data)
            {
                Samples.AddRange(data);
                return data;
            }
        }

        [Fact]
        public void RawToRealMixesSixteenBitChannelsIntoOne()
        {
            var collector = new Collector();
            var group = new RawToRealProcessorGroup();
            group.Add(collector);
            group.Start(44100, 2);
            // Two frames of two 16-bit channels: the group must return the raw block itself, hand
            // its children one float per frame and report a single channel.
            byte[] block = { 0x00, 0x80, 0x00, 0x80, 0xFF, 0x7F, 0x00, 0x00 };
            Assert.Same(block, group.Process(block));
            Assert.Equal(new[] { -1f, 32767 / 65536f }, collector.Samples);
            Assert.Equal(1, collector.Channels);
        }

        [Fact]
        public void TheSourceHandsOnTheRecordingInBlocksAndStartsAgainAtItsEnd()
        {
            // At 800 Hz mono the source hands out 60 bytes a call, so three calls read all 100
            // bytes and then the first 80 again after wrapping.
            var data = new PCMData { SampleRate = 800, Channels = 1, Data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray() };
            var source = new SourceDataProcessor(data);
            source.Start(0, 0);
            var read = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                read.AddRange(source.Process(null));
            }
            Assert.Equal(data.Data.Concat(data.Data.Take(80)), read);
        }

        /// <summary>
        /// Logs its draws, input turns and deactivations into a list shared with other screens,
        /// tagged with its name, so a test can check their order across a group.
        /// </summary>
        class Recorder : Screen
        {
            public readonly List<string> Log;

            public Recorder(string name, bool drawBehind, List<string> log)
                : base(true, drawBehind)
            {
                Log = log;
                BeforeDraw += delegate { log.Add("draw " + name); };
                ProcessingInput += delegate { log.Add("input " + name); };
                DeActivated += delegate { log.Add("off " + name); };
            }
        }

        [Fact]
        public void AScreenGroupDrawsBehindOnlyWhereTheTopAllowsAndGivesInputToTheTop()
        {
            // Pushing b deactivates a and pushing c deactivates b. Drawing starts from c because
            // it draws behind, reaches b, and stops there because b does not, so a is never drawn;
            // only c gets input.
            var log = new List<string>();
            var group = new ScreenGroup(false);
            group.PushScreen(new Recorder("a", false, log));
            group.PushScreen(new Recorder("b", false, log));
            var c = new Recorder("c", true, log);
            group.PushScreen(c);
            group.Draw(null, null);
            group.ProcessInput(new InputManager());
            Assert.Equal(new[] { "off a", "off b", "draw b", "draw c", "input c" }, log);

            log.Clear();
            // After popping, b is on top again and, since it does not draw behind, is the only one
            // drawn.
            c.PopMe();
            group.Draw(null, null);
            group.ProcessInput(new InputManager());
            Assert.Equal(new[] { "off c", "draw b", "input b" }, log);
        }
    }
}
