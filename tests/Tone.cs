using NAudio.Wave;
using System;
using System.IO;
using System.Threading;

namespace DJDesk.Tests
{
    internal static class Tone
    {
        /// <summary>
        /// Writes a 440 Hz sine as 16-bit PCM WAV, and readies the sound output for a test.
        /// </summary>
        public static string Write(double seconds, int rate = 44100, int channels = 2, float amplitude = 0.5f, string folder = null)
        {
            // NAudio's WaveOut picks a function callback only with no synchronization context.
            SynchronizationContext.SetSynchronizationContext(null);
            var file = Path.Combine(folder ?? Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            using (var writer = new WaveFileWriter(file, new WaveFormat(rate, 16, channels)))
            {
                for (var i = 0; i < seconds * rate * channels; i++)
                {
                    writer.WriteSample(amplitude * (float)Math.Sin(2 * Math.PI * 440 * (i / channels) / rate));
                }
            }
            return file;
        }
    }
}
