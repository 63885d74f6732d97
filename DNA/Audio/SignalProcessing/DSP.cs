using System;
using System.Collections.Generic;
using System.Threading;

namespace DNA.Audio.SignalProcessing
{
    /// <summary>
    /// One stage of a DSP chain. Process takes the block of the stage before (null for the first
    /// stage) and returns the block for the next one, or null when it has nothing this round.
    /// </summary>
    public abstract class SignalProcessor<T>
    {
        public int SampleRate;
        public int Channels;

        /// <summary>
        /// Called in chain order when the DSP starts, with the format of the stage before; a source
        /// sets its own.
        /// </summary>
        public virtual void Start(int sampleRate, int channels)
        {
            SampleRate = sampleRate;
            Channels = channels;
        }

        public virtual void Stop()
        {
        }

        public abstract T Process(T data);
    }

    /// <summary>
    /// Runs blocks of 16-bit little-endian PCM through Processors, in order, on a background thread
    /// from Start until Stop.
    /// </summary>
    public class DSP
    {
        public List<SignalProcessor<byte[]>> Processors = new List<SignalProcessor<byte[]>>();
        Thread _thread;
        volatile bool _running;

        /// <summary>
        /// Starts every processor, then the thread; a processor's exception (such as
        /// NoMicrophoneConnectedException) comes out of here.
        /// </summary>
        public void Start()
        {
            int sampleRate = 0, channels = 0;
            foreach (var processor in Processors)
            {
                processor.Start(sampleRate, channels);
                sampleRate = processor.SampleRate;
                channels = processor.Channels;
            }
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "DSP" };
            _thread.Start();
        }

        void Run()
        {
            while (_running)
            {
                byte[] block = null;
                foreach (var processor in Processors)
                {
                    block = processor.Process(block);
                    if (block == null || !_running)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops every processor and the thread, waiting for it unless called from it.
        /// </summary>
        public void Stop()
        {
            _running = false;
            foreach (var processor in Processors)
            {
                processor.Stop();
            }
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
        }
    }
}
