/*
 * One deck as a sample source of the shared mix. The mixer's reading thread calls Read while the
 * window's thread loads, seeks and sets the status. Load, Unload, JumpTo and Read take one lock,
 * so a track is never swapped or moved during a read. Read maps the track's frames to mix frames
 * by linear interpolation, at a step that joins the rate ratio and the tempo.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DJDesk.AudioProvider
{
    // One deck. It feeds the shared mix from its construction, silence unless playing.
    public class DJWaveProvider : ISampleProvider
    {
        /// <summary>
        /// Static, so every deck in the process feeds one mix.
        /// </summary>
        protected static DJMixingWaveProvider MixingWaveProvider { get; } = new DJMixingWaveProvider();

        private readonly object locker = new object();
        private AudioFileReader reader;
        /// <summary>
        /// Built anew for each track and computed on the first GetSoundTrackData; null while no
        /// track is loaded.
        /// </summary>
        private Lazy<float[]> soundTrackData;
        private float[] source = new float[0];
        // The play position in frames of the track; while playing it runs on past the end.
        private double position;
        private float bpm;
        protected float? originBPM;
        protected Dictionary<int, TimeSpan> cueStore = new Dictionary<int, TimeSpan>();

        public DJWaveProvider()
        {
            MixingWaveProvider.AddInputStream(this);
        }

        public PlayerStatus Status { get; private set; }

        public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

        /// <summary>
        /// The file is opened before the lock is taken, so a slow open does not hold up Read, and
        /// if the open throws, the loaded track stays.
        /// </summary>
        public virtual void LoadSoundTrack(string fileName)
        {
            var track = new AudioFileReader(fileName);
            lock (locker)
            {
                Close();
                reader = track;
                soundTrackData = new Lazy<float[]>(() => ReadPeaks(fileName));
            }
        }

        public virtual void UnloadSoundTrack()
        {
            lock (locker)
            {
                Close();
            }
        }

        /// <summary>
        /// Callers hold locker; the next track starts stopped at zero, with no BPM and no cues.
        /// </summary>
        private void Close()
        {
            reader?.Dispose();
            reader = null;
            soundTrackData = null;
            bpm = 0;
            originBPM = null;
            cueStore.Clear();
            Status = PlayerStatus.Stop;
            position = 0;
        }

        public virtual void Play() => Status = reader == null ? Status : PlayerStatus.Playing;

        public virtual void Resume() => Play();

        public virtual void Pause() => Status = PlayerStatus.Pause;

        public virtual void Stop()
        {
            Status = PlayerStatus.Stop;
            JumpTo(TimeSpan.Zero);
        }

        public virtual void JumpTo(TimeSpan timeSpan)
        {
            lock (locker)
            {
                // The position is in frames, not seconds: 2 s of a 22050 Hz track gives 2 * 22050
                // = 44100. Nothing bounds it, and past the end Read plays silence.
                position = timeSpan.TotalSeconds * (reader?.WaveFormat.SampleRate ?? 0);
            }
        }

        // The first BPM of a track is its original; a later one plays it at bpm / originBPM of its speed.
        public virtual void SetBPM(float bpm)
        {
            // Close resets originBPM, so calling this with 100 and then 200 on one track plays it
            // at a speed of 2.
            originBPM = originBPM ?? bpm;
            this.bpm = bpm;
        }

        public float GetBPM() => bpm;

        public virtual void SetCue(int cue) => cueStore[cue] = GetCurrentPosition();

        public TimeSpan GetCurrentPosition() => TimeSpan.FromSeconds(position / (reader?.WaveFormat.SampleRate ?? 1));

        public TimeSpan GetSoundTrackDuration() => reader?.TotalTime ?? TimeSpan.Zero;

        public string GetSoundTrackName() => reader == null ? null : Path.GetFileNameWithoutExtension(reader.FileName);

        // The waveform: the peak of each 1024 frames, read once for each track by a reader of its own.
        public float[] GetSoundTrackData() => soundTrackData?.Value ?? new float[0];

        private static float[] ReadPeaks(string fileName)
        {
            var peaks = new List<float>();
            using (var peakReader = new AudioFileReader(fileName))
            {
                var block = new float[1024 * peakReader.WaveFormat.Channels];
                int read;
                while ((read = peakReader.Read(block, 0, block.Length)) > 0)
                {
                    // The last, partial block counts only the samples read. For example, 3 s at
                    // 44.1 kHz is 132300 frames: 129 full blocks and one partial, so 130 peaks.
                    peaks.Add(block.Take(read).Max(v => Math.Abs(v)));
                }
            }
            return peaks.ToArray();
        }

        // The track at the mix's rate and at its tempo while playing, else silence.
        public int Read(float[] buffer, int offset, int count)
        {
            Array.Clear(buffer, offset, count);
            lock (locker)
            {
                if (Status != PlayerStatus.Playing)
                {
                    // Returning count, not 0, keeps this input in the MixingSampleProvider, which
                    // drops an input that returns less than it asked for.
                    return count;
                }
                var format = reader.WaveFormat;
                var channels = format.Channels;
                // Track frames for each mix frame.
                var step = (double)format.SampleRate / WaveFormat.SampleRate * (bpm > 0 ? bpm / originBPM.Value : 1);
                // bpm is nonzero only after SetBPM, which also sets originBPM. A 22050 Hz track at
                // 200 over 100 BPM steps 22050 / 44100 * 2 = 1 track frame per mix frame.
                var first = (long)position;
                // count holds stereo samples, so it is count / 2 mix frames; the 2 extra track
                // frames cover the truncation and the partner of the last frame's interpolation.
                // For position 10.5, step 0.5 and count 8: (int)(0.5 + 2) + 2 = 4 frames.
                var needed = ((int)(position - first + step * count / 2) + 2) * channels;
                if (source.Length < needed)
                {
                    source = new float[needed];
                }
                var read = 0;
                // Past the end nothing is read, so the zeroed source gives silence while the
                // position keeps running.
                if (first * format.BlockAlign < reader.Length)
                {
                    reader.Position = first * format.BlockAlign;
                    for (int n = 1; read < needed && n > 0; read += n)
                    {
                        n = reader.Read(source, read, needed - read);
                    }
                }
                // Zeroes the unread tail, so the last frames fade toward silence rather than
                // toward stale samples.
                Array.Clear(source, read, source.Length - read);
                for (var i = offset; i < offset + count; position += step)
                {
                    var index = (int)(position - first);
                    var fraction = (float)(position - first - index);
                    // A mono track plays on both channels.
                    for (var c = 0; c < 2; c++, i++)
                    {
                        // Math.Min sends a mono track's only channel to both sides; a track with
                        // more channels gives only its first two.
                        var a = source[index * channels + Math.Min(c, channels - 1)];
                        buffer[i] = a + (source[(index + 1) * channels + Math.Min(c, channels - 1)] - a) * fraction;
                    }
                }
            }
            return count;
        }
    }
}
