using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Linq;

namespace DJDesk.AudioProvider
{
    /// <summary>
    /// The one mix of every deck and effect sound, given to the output as 16-bit PCM, 44.1 kHz, stereo.
    /// With nothing playing it gives silence, so the output goes on.
    /// </summary>
    public class DJMixingWaveProvider : IWaveProvider
    {
        private readonly MixingSampleProvider mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)) { ReadFully = true };
        private readonly IWaveProvider output;
        private Action<byte[]> onReadByte;

        public DJMixingWaveProvider()
        {
            output = new SampleToWaveProvider16(mixer);
        }

        // A copy of each block the output reads, in InputWaveFormat, made only while subscribed.
        // Unsubscribing waits for a running handler.
        public event Action<byte[]> OnReadByte
        {
            add { lock (mixer) onReadByte += value; }
            remove { lock (mixer) onReadByte -= value; }
        }

        public WaveFormat InputWaveFormat => output.WaveFormat;

        public WaveFormat WaveFormat => output.WaveFormat;

        // A source that ends, such as an effect sound, drops out.
        public void AddInputStream(ISampleProvider input)
        {
            input = input.WaveFormat.Channels == 1 ? new MonoToStereoSampleProvider(input) : input;
            mixer.AddMixerInput(input.WaveFormat.SampleRate == 44100 ? input : new WdlResamplingSampleProvider(input, 44100));
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var read = output.Read(buffer, offset, count);
            lock (mixer)
            {
                onReadByte?.Invoke(new ArraySegment<byte>(buffer, offset, read).ToArray());
            }
            return read;
        }
    }
}
