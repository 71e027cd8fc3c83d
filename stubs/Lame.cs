// Stand-in for NAudio.Lame, which NuGet does not serve here: the members SoundPlayer calls.
// LAME itself (libmp3lame.so.0) encodes the 16-bit PCM written to it into MP3 frames.
using NAudio.Wave;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : IDisposable
    {
        private const string Lame = "libmp3lame.so.0";
        [DllImport(Lame)] private static extern IntPtr lame_init();
        [DllImport(Lame)] private static extern int lame_set_in_samplerate(IntPtr lame, int rate);
        [DllImport(Lame)] private static extern int lame_set_num_channels(IntPtr lame, int channels);
        [DllImport(Lame)] private static extern int lame_set_brate(IntPtr lame, int kbps);
        [DllImport(Lame)] private static extern int lame_init_params(IntPtr lame);
        [DllImport(Lame)] private static extern int lame_encode_buffer_interleaved(IntPtr lame, short[] pcm, int frames, byte[] mp3, int size);
        [DllImport(Lame)] private static extern int lame_encode_flush(IntPtr lame, byte[] mp3, int size);
        [DllImport(Lame)] private static extern int lame_close(IntPtr lame);

        private readonly Stream stream;
        private readonly int channels;
        private readonly IntPtr lame = lame_init();

        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
        {
            stream = outStream;
            channels = format.Channels;
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, channels);
            lame_set_brate(lame, bitRate);
            lame_init_params(lame);
        }

        /// <summary>
        /// Every byte pair is taken as one 16-bit sample, whatever the format's encoding, whereas
        /// NAudio.Lame also accepts IEEE float input.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            var pcm = new short[count / 2];
            Buffer.BlockCopy(buffer, offset, pcm, 0, pcm.Length * 2);
            var mp3 = new byte[pcm.Length * 5 / 4 + 7200];
            stream.Write(mp3, 0, lame_encode_buffer_interleaved(lame, pcm, pcm.Length / channels, mp3, mp3.Length));
        }

        // Writes the frames still held in the encoder.
        public void Flush()
        {
            var mp3 = new byte[7200];
            stream.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
        }

        public void Dispose() => lame_close(lame);
    }
}
