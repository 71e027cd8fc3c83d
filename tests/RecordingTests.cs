/*
 * Records the mix through SoundPlayer's static members while a deck plays a generated tone. It
 * then checks the saved WAV's format, length and level, the MP3's header and size, and an effect
 * sound mixed over a silent deck.
 */
using DJDesk.AudioProvider;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DJDesk.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// Reads up to 1 &lt;&lt; 20 samples, about 11.9 s of 44.1 kHz stereo, from a copy of the
        /// stream and returns the largest absolute sample.
        /// </summary>
        private static float Peak(MemoryStream wav)
        {
            var samples = new float[1 << 20];
            return samples.Take(new WaveFileReader(new MemoryStream(wav.ToArray())).ToSampleProvider().Read(samples, 0, 1 << 20)).Max(Math.Abs);
        }

        [Fact]
        public void MixIsRecordedAsWavThenMp3()
        {
            var file = Tone.Write(5);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            var seconds = new List<int>();
            SoundPlayer.RecordingTime += seconds.Add;
            player.Play();
            SoundPlayer.Record();
            Thread.Sleep(1300);
            var wav = new MemoryStream();
            SoundPlayer.OutputRecordAsWav(wav);
            SoundPlayer.RecordingTime -= seconds.Add;
            var recorded = new WaveFileReader(new MemoryStream(wav.ToArray()));
            Assert.Equal(new WaveFormat(44100, 16, 2), recorded.WaveFormat);
            Assert.Equal(0, seconds[0]);
            // 176400 is 44100 frames * 2 channels * 2 bytes, one second of audio, so this gives
            // whole seconds; 1.3 s of recording should give 1 to 3.
            Assert.InRange(recorded.Length / 176400, 1, 3);
            Assert.Equal(seconds.Last(), recorded.Length / 176400);
            // The tone's amplitude is 0.5.
            Assert.InRange(Peak(wav), 0.4f, 0.6f);
            // A second save right after the first is expected to write nothing.
            var empty = new MemoryStream();
            SoundPlayer.OutputRecordAsWav(empty);
            Assert.Equal(0, empty.Length);

            var watch = Stopwatch.StartNew();
            SoundPlayer.Record();
            Thread.Sleep(1000);
            var mp3 = new MemoryStream();
            SoundPlayer.OutputRecordAsMp3(mp3);
            player.Stop();
            var bytes = mp3.ToArray();
            // MPEG-1 Layer III, 256 kbps, 44.1 kHz: 32000 bytes a second.
            Assert.Equal(new[] { 0xFF, 0xFB, 0xD0 }, new[] { bytes[0], bytes[1], bytes[2] & 0xFC });
            // Dividing by 32000 gives seconds of MP3, which must lie between 0.8 and the elapsed
            // time plus 0.2.
            Assert.InRange(bytes.Length / 32000.0, 0.8, watch.Elapsed.TotalSeconds + 0.2);
        }

        [Fact]
        public void EffectSoundIsMixedOverTheDecks()
        {
            // The deck is silent, so the peak comes from the effect alone: amplitude 0.3 at volume
            // 2 gives about 0.6.
            var silence = Tone.Write(3, amplitude: 0);
            // Written to the base directory and passed to MixEffectSound by file name only.
            var effect = Tone.Write(0.5, amplitude: 0.3f, folder: AppDomain.CurrentDomain.BaseDirectory);
            var player = new SoundPlayer();
            player.LoadSoundTrack(silence);
            player.Play();
            SoundPlayer.Record();
            // A missing file is expected not to throw, since the test goes on.
            SoundPlayer.MixEffectSound("missing.wav");
            SoundPlayer.MixEffectSound(Path.GetFileName(effect));
            Thread.Sleep(1000);
            var wav = new MemoryStream();
            SoundPlayer.OutputRecordAsWav(wav);
            player.Stop();
            File.Delete(effect);
            // At volume 2.
            Assert.InRange(Peak(wav), 0.5f, 0.7f);
        }
    }
}
