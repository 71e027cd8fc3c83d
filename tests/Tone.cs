/*
 * Test helper that writes a sine tone to a new, randomly named WAV file and returns its path.
 * Callers choose the length, rate, channel count, amplitude and folder; the folder defaults to the
 * temp folder.
 */
using NAudio.Wave;
using System;
using System.IO;
using System.Threading;

namespace DJDesk.Tests
{
    internal static class Tone
    {
        // A 440 Hz sine as a 16-bit WAV file.
        public static string Write(double seconds, int rate = 44100, int channels = 2, float amplitude = 0.5f, string folder = null)
        {
            // So that NAudio's WaveOut picks a function callback.
            SynchronizationContext.SetSynchronizationContext(null);
            var file = Path.Combine(folder ?? Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            using (var writer = new WaveFileWriter(file, new WaveFormat(rate, 16, channels)))
            {
                // i counts interleaved samples and i / channels is the frame, so all channels of a
                // frame get the same value; 3 s at 44100 stereo is 264600 samples.
                for (var i = 0; i < seconds * rate * channels; i++)
                {
                    writer.WriteSample(amplitude * (float)Math.Sin(2 * Math.PI * 440 * (i / channels) / rate));
                }
            }
            return file;
        }
    }
}
