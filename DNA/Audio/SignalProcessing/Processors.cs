using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using DNA.Multimedia.Audio;

namespace DNA.Audio.SignalProcessing.Processors
{
    /// <summary>
    /// Hands on a recording in blocks of about 50 ms, starting again at its end.
    /// </summary>
    public class SourceDataProcessor : SignalProcessor<byte[]>
    {
        readonly PCMData _data;
        int _position;

        public SourceDataProcessor(PCMData data)
        {
            _data = data;
        }

        public override void Start(int sampleRate, int channels)
        {
            base.Start(_data.SampleRate, _data.Channels);
            _position = 0;
        }

        public override byte[] Process(byte[] data)
        {
            int blockAlign = 2 * Channels;
            int length = Math.Min(SampleRate / 20 * blockAlign, _data.Data.Length / blockAlign * blockAlign - _position);
            byte[] block = new byte[length];
            Array.Copy(_data.Data, _position, block, 0, length);
            _position += length;
            if (_position + blockAlign > _data.Data.Length)
            {
                _position = 0;
            }
            return block;
        }
    }

    /// <summary>
    /// Starts the microphone and hands on what it captures. A microphone that fails to give its data,
    /// or stops capturing while the chain runs, is lost: MicrophoneDisconnected is raised once.
    /// </summary>
    public class MicInputProcessor : SignalProcessor<byte[]>
    {
        readonly Microphone _microphone;
        readonly BlockingCollection<byte[]> _captured = new BlockingCollection<byte[]>();
        volatile bool _stopped;
        public event EventHandler MicrophoneDisconnected;

        public MicInputProcessor(Microphone microphone)
        {
            _microphone = microphone;
        }

        public override void Start(int sampleRate, int channels)
        {
            base.Start(_microphone.SampleRate, 1);
            _microphone.BufferDuration = TimeSpan.FromMilliseconds(100);
            _microphone.Start();
            _microphone.BufferReady += Microphone_BufferReady;
        }

        void Microphone_BufferReady(object sender, EventArgs e)
        {
            try
            {
                byte[] buffer = new byte[_microphone.GetSampleSizeInBytes(_microphone.BufferDuration)];
                Array.Resize(ref buffer, _microphone.GetData(buffer));
                _captured.Add(buffer);
            }
            catch (NoMicrophoneConnectedException)
            {
                Lost();
            }
        }

        void Lost()
        {
            _stopped = true;
            _microphone.BufferReady -= Microphone_BufferReady;
            if (MicrophoneDisconnected != null)
            {
                MicrophoneDisconnected(this, EventArgs.Empty);
            }
        }

        public override byte[] Process(byte[] data)
        {
            byte[] block;
            if (_captured.TryTake(out block, 100))
            {
                return block;
            }
            if (!_stopped && _microphone.State == MicrophoneState.Stopped)
            {
                Lost();
            }
            return null;
        }

        public override void Stop()
        {
            _stopped = true;
            _microphone.BufferReady -= Microphone_BufferReady;
            try
            {
                _microphone.Stop();
            }
            catch (NoMicrophoneConnectedException)
            {
            }
        }
    }

    /// <summary>
    /// Turns each block of 16-bit little-endian samples into floats in [-1, 1], the channels mixed to
    /// one, for each processor added; the block itself goes on unchanged.
    /// </summary>
    public class RawToRealProcessorGroup : SignalProcessor<byte[]>
    {
        readonly List<SignalProcessor<float[]>> _processors = new List<SignalProcessor<float[]>>();

        public void Add(SignalProcessor<float[]> processor)
        {
            _processors.Add(processor);
        }

        public override void Start(int sampleRate, int channels)
        {
            base.Start(sampleRate, channels);
            foreach (var processor in _processors)
            {
                processor.Start(sampleRate, 1);
            }
        }

        public override void Stop()
        {
            foreach (var processor in _processors)
            {
                processor.Stop();
            }
        }

        public override byte[] Process(byte[] data)
        {
            float[] samples = new float[data.Length / (2 * Channels)];
            for (int i = 0; i < samples.Length; i++)
            {
                float sum = 0;
                for (int c = 0; c < Channels; c++)
                {
                    sum += BitConverter.ToInt16(data, (i * Channels + c) * 2) / 32768f;
                }
                samples[i] = sum / Channels;
            }
            foreach (var processor in _processors)
            {
                processor.Process(samples);
            }
            return data;
        }
    }

    public struct FrequencyMagnitude
    {
        public Frequency Frequency;
        public float Magnitude;
    }

    /// <summary>
    /// Keeps the last WindowSize samples and, every HopSize new ones, takes their spectrum (Hann window,
    /// scaled so a full-scale sine's bin is about 1) and finds the fundamental. The results are
    /// replaced whole, so the draw thread can read them while the DSP thread works.
    /// </summary>
    public class AnaylzeProcessor : SignalProcessor<float[]>
    {
        public const int WindowSize = 8192;
        public const int HopSize = 2048;

        /// <summary>
        /// The lowest fundamental looked for, below a bass guitar's low E.
        /// </summary>
        const double MinFrequency = 40;

        /// <summary>
        /// The Hann window, the same for every analysis.
        /// </summary>
        static readonly double[] hann = Enumerable.Range(0, WindowSize)
            .Select(i => 0.5 * (1 - Math.Cos(2 * Math.PI * i / (WindowSize - 1))))
            .ToArray();

        readonly float[] _window = new float[WindowSize];
        int _sinceLast;

        /// <summary>
        /// The spectrum's bins, strongest first.
        /// </summary>
        public FrequencyMagnitude[] FrequenciesSorted = new FrequencyMagnitude[WindowSize / 2];

        public Frequency PrimaryFrequency;

        public override float[] Process(float[] data)
        {
            int n = Math.Min(data.Length, WindowSize);
            Array.Copy(_window, n, _window, 0, WindowSize - n);
            Array.Copy(data, data.Length - n, _window, WindowSize - n, n);
            _sinceLast += data.Length;
            if (_sinceLast >= HopSize)
            {
                _sinceLast = 0;
                Analyze();
            }
            return data;
        }

        void Analyze()
        {
            double[] re = new double[WindowSize];
            double[] im = new double[WindowSize];
            for (int i = 0; i < WindowSize; i++)
            {
                re[i] = _window[i] * hann[i];
            }
            FFT(re, im);

            float[] magnitudes = new float[WindowSize / 2];
            for (int i = 0; i < magnitudes.Length; i++)
            {
                magnitudes[i] = (float)(Math.Sqrt(re[i] * re[i] + im[i] * im[i]) * 4 / WindowSize);
            }
            double binWidth = (double)SampleRate / WindowSize;
            var sorted = Enumerable.Range(0, magnitudes.Length)
                .Select(i => new FrequencyMagnitude { Frequency = Frequency.FromHertz(i * binWidth), Magnitude = magnitudes[i] })
                .OrderByDescending(f => f.Magnitude)
                .ToArray();

            int minBin = (int)Math.Ceiling(MinFrequency / binWidth);
            int peak = minBin;
            for (int i = minBin; i < magnitudes.Length - 1; i++)
            {
                if (magnitudes[i] > magnitudes[peak])
                {
                    peak = i;
                }
            }

            // A low string's second or third harmonic can outweigh its fundamental: the lowest
            // whole fraction of the peak that is itself a peak of at least a tenth of its height is
            // taken as the fundamental.
            int fundamental = peak;
            for (int divisor = 2; peak / (double)divisor >= minBin; divisor++)
            {
                int bin = LocalPeak(magnitudes, (int)Math.Round(peak / (double)divisor));
                if (bin >= minBin && magnitudes[bin] >= magnitudes[peak] * 0.1f)
                {
                    fundamental = bin;
                }
            }

            PrimaryFrequency = magnitudes[peak] > 0 ? Frequency.FromHertz(Interpolate(magnitudes, fundamental) * binWidth) : new Frequency();
            FrequenciesSorted = sorted;
        }

        /// <summary>
        /// The bin next to bin (or bin itself) that is higher than both its neighbours, or -1.
        /// </summary>
        static int LocalPeak(float[] magnitudes, int bin)
        {
            for (int i = Math.Max(bin - 1, 1); i <= bin + 1 && i < magnitudes.Length - 1; i++)
            {
                if (magnitudes[i] > magnitudes[i - 1] && magnitudes[i] >= magnitudes[i + 1])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The peak's position between bins, from a parabola through the log magnitudes around it.
        /// </summary>
        static double Interpolate(float[] magnitudes, int bin)
        {
            if (bin < 1 || bin >= magnitudes.Length - 1)
            {
                return bin;
            }
            double a = Math.Log(magnitudes[bin - 1] + 1e-12), b = Math.Log(magnitudes[bin] + 1e-12), c = Math.Log(magnitudes[bin + 1] + 1e-12);
            double denominator = a - 2 * b + c;
            return denominator == 0 ? bin : bin + 0.5 * (a - c) / denominator;
        }

        /// <summary>
        /// In-place radix-2 FFT; the length is a power of two.
        /// </summary>
        static void FFT(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = -2 * Math.PI / length;
                for (int k = 0; k < length / 2; k++)
                {
                    double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                    for (int i = 0; i < n; i += length)
                    {
                        int a = i + k, b = i + k + length / 2;
                        double tr = re[b] * wr - im[b] * wi, ti = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the blocks at the chain's rate. The game's thread submits them as the sound needs them;
    /// with WaitForOutput the chain waits while a few blocks are still waiting, so a recording plays at
    /// its own speed.
    /// </summary>
    public class OutputProcessor : SignalProcessor<byte[]>
    {
        public bool WaitForOutput;
        readonly ConcurrentQueue<byte[]> _blocks = new ConcurrentQueue<byte[]>();
        DynamicSoundEffectInstance _instance;
        volatile bool _stopped;

        public override void Start(int sampleRate, int channels)
        {
            base.Start(sampleRate, channels);
            _instance = new DynamicSoundEffectInstance(sampleRate, channels == 2 ? AudioChannels.Stereo : AudioChannels.Mono);
            _instance.BufferNeeded += Instance_BufferNeeded;
            _instance.Play();
        }

        /// <summary>
        /// When no block is ready, a short silence keeps the sound asking for more.
        /// </summary>
        void Instance_BufferNeeded(object sender, EventArgs e)
        {
            byte[] block;
            if (!_blocks.TryDequeue(out block))
            {
                block = new byte[SampleRate / 100 * 2 * Channels];
            }
            _instance.SubmitBuffer(block);
        }

        public override byte[] Process(byte[] data)
        {
            while (WaitForOutput && !_stopped && _blocks.Count >= 3)
            {
                Thread.Sleep(5);
            }
            _blocks.Enqueue(data);
            return data;
        }

        public override void Stop()
        {
            _stopped = true;
            _instance.BufferNeeded -= Instance_BufferNeeded;
            _instance.Stop();
        }
    }
}
