/*
 * Records the shared mix output and manages one deck of a multi-deck player. Recording hooks the
 * mixer's byte-read event and buffers every byte it delivers in a static list, which is later
 * written out as WAV or MP3 and then cleared. All players share one static WaveOut that plays the
 * mixer, so each player's Play, Resume, Pause and Stop change only its own base state. A 50 ms
 * dispatcher timer drives CurrentTime change notifications for data binding while the player is
 * playing.
 */
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace DJDesk.AudioProvider
{
    public class SoundPlayer : DJWaveProvider, INotifyPropertyChanged
    {
        #region 录音
        /// <summary>
        /// Static, so it holds one recording of the mix for all players; it grows until an export
        /// clears it.
        /// </summary>
        private static List<byte> _WaveInSamples;
        public static event Action<int> RecordingTime;
        public static bool Recording { get; set; }

        internal static void Record()
        {
            Recording = true;
            MixingWaveProvider.OnReadByte += MixingWaveProvider_OnReadByte;
        }

        private static void MixingWaveProvider_OnReadByte(byte[] obj)
        {

            _WaveInSamples.AddRange(obj);
            // Integer division gives whole seconds: with AverageBytesPerSecond 176400 and 400000
            // bytes buffered, it reports 2.
            var second = _WaveInSamples.Count / MixingWaveProvider.WaveFormat.AverageBytesPerSecond;
            RecordingTime?.Invoke(second);

        }

        internal static void PauseRecord()
        {
            MixingWaveProvider.OnReadByte -= MixingWaveProvider_OnReadByte;
            Recording = false;
        }

        internal static void OutputRecordAsWav(Stream stream)
        {
            // Recording is stopped before writing so the buffer cannot grow during the export.
            PauseRecord();
            // With nothing recorded the stream is left untouched.
            if (_WaveInSamples.Count == 0) return;
            using (var waveFileWriter = new WaveFileWriter(stream, MixingWaveProvider.InputWaveFormat))
            {
                waveFileWriter.Write(_WaveInSamples.ToArray(), 0, _WaveInSamples.Count);
                waveFileWriter.Flush();
                _WaveInSamples.Clear();

            }

        }

        internal static void OutputRecordAsMp3(Stream stream)
        {
            PauseRecord();
            if (_WaveInSamples.Count == 0) return;
            // The third argument is the MP3 bitrate in kbps.
            using (var waveFileWriter = new LameMP3FileWriter(stream, MixingWaveProvider.InputWaveFormat, 256))
            {
                waveFileWriter.Write(_WaveInSamples.ToArray(), 0, _WaveInSamples.Count);
                waveFileWriter.Flush();
                _WaveInSamples.Clear();

            }

        }
        #endregion
        private readonly DispatcherTimer positionTimer = new DispatcherTimer(DispatcherPriority.Render);
        private static WaveOut waveOut;
        private static List<SoundPlayer> soundPlayers;

        public static void MixEffectSound(string file)
        {
            // The path is the application base directory with the file name appended directly, so
            // the name must not start with a separator the base already ends with.
            if (File.Exists($"{AppDomain.CurrentDomain.BaseDirectory}{file}"))
            {
                // A volume of 2 doubles the sample amplitude before the effect is mixed in with
                // whatever decks are playing.
                AudioFileReader audioFileReader = new AudioFileReader($"{AppDomain.CurrentDomain.BaseDirectory}{file}") { Volume = 2 };
                MixingWaveProvider.AddInputStream(audioFileReader);
            }


        }

        static SoundPlayer()
        {
            _WaveInSamples = new List<byte>();
            soundPlayers = new List<SoundPlayer>();
            // This single output device plays the mixer for every SoundPlayer, with about 200 ms
            // of buffering.
            waveOut = new WaveOut
            {
                DesiredLatency = 200
            };

            waveOut.Init(MixingWaveProvider);

        }

        private TimeSpan currentTime;

        public SoundPlayer()
        {
            // Every instance is registered so Stop can check whether all decks have stopped.
            soundPlayers.Add(this);

            positionTimer.Interval = TimeSpan.FromMilliseconds(50);
            positionTimer.Tick += positionTimer_Tick;

        }

        public TimeSpan CurrentTime
        {
            get
            {

                // Reading this getter also enforces the track end: past TotalTime it pauses and
                // rewinds to zero.
                currentTime = GetCurrentPosition();

                if (currentTime > TotalTime)
                {
                    Pause();
                    this.JumpTo(TimeSpan.Zero);
                }

                return currentTime;
            }
            set
            {
                // Calls the base directly, so a set raises no PropertyChanged, unlike JumpTo.
                base.JumpTo(value);
            }
        }
        public TimeSpan TotalTime => GetSoundTrackDuration();
        public string SoundTrackName => GetSoundTrackName();

        public float[] FloatDatas {
            get
            {
                // Recomputed through the base on every read, not cached here.
                return GetSoundTrackData();
            }
         
        }

        public float BPM => GetBPM();
        /// <summary>
        /// An unset original BPM reads as 0.
        /// </summary>
        public float OriginBPM => originBPM ?? 0;
        public Dictionary<int, TimeSpan> CueStore => cueStore;

        public event Action<PlayerStatus> OnStatusChanged;

        public void CompressWaveFromData()
        {
            // Reads the property only to run the waveform computation for its side effect.
            _ = FloatDatas;
        }

        private void positionTimer_Tick(object sender, EventArgs e)
        {
            // Notifications go out only while playing, so the bound position stops updating when
            // paused or stopped.
            if (Status == PlayerStatus.Playing)
            {
                RaisePropertyChanged(nameof(CurrentTime));
            }


        }
        public override void JumpTo(TimeSpan timeSpan)
        {
            base.JumpTo(timeSpan);

            RaisePropertyChanged(nameof(CurrentTime));
        }
        public override void Play()
        {
            base.Play();

            waveOut.Play();

            positionTimer.Start();

            OnStatusChanged?.Invoke(Status);


        }
        public override void SetBPM(float bpm)
        {
            base.SetBPM(bpm);
            RaisePropertyChanged(nameof(BPM));
        }

        public override void SetCue(int cue)
        {
            base.SetCue(cue);
            RaisePropertyChanged(nameof(CueStore));
        }


        public override void Resume()
        {
            base.Resume();

            // The shared device may already be playing for another deck, so it is only restarted
            // when paused or stopped.
            if (waveOut.PlaybackState == PlaybackState.Paused || waveOut.PlaybackState == PlaybackState.Stopped)
            {

                waveOut.Play();
            }

            positionTimer.Start();
            OnStatusChanged?.Invoke(Status);
        }

        public override void Pause()
        {
            // The shared device is left running so other decks keep sounding.
            base.Pause();

            positionTimer.Stop();

            OnStatusChanged?.Invoke(Status);
        }

        public override void Stop()
        {
            base.Stop();

            // The shared device stops only when every registered player is stopped and the device
            // is not paused.
            if (waveOut.PlaybackState != PlaybackState.Paused && soundPlayers.All(v => v.Status == PlayerStatus.Stop))
            {
                waveOut.Stop();

            }

            positionTimer.Stop();

            OnStatusChanged?.Invoke(Status);
        }

        public override void UnloadSoundTrack()
        {
            base.UnloadSoundTrack();

            positionTimer.Stop();
            OnStatusChanged?.Invoke(Status);
            RaisePropertyChanged(nameof(SoundTrackName));
            RaisePropertyChanged(nameof(TotalTime));
            RaisePropertyChanged(nameof(CurrentTime));
            RaisePropertyChanged(nameof(CueStore));
            RaisePropertyChanged(nameof(FloatDatas));
        }


       private async void GetFloatAsync() {

            // The waveform work runs on the thread pool; the notification after the await runs
            // back on the calling context.
            await Task.Run(()=> { GetSoundTrackData(); });

            RaisePropertyChanged(nameof(FloatDatas));
        }
        public override void LoadSoundTrack(string fileName)
        {
            base.LoadSoundTrack(fileName);

            RaisePropertyChanged(nameof(CurrentTime));
            RaisePropertyChanged(nameof(TotalTime));
            RaisePropertyChanged(nameof(SoundTrackName));
            // Not awaited, so FloatDatas is announced later, after the notifications below.
            GetFloatAsync();
            RaisePropertyChanged(nameof(BPM));
            OnStatusChanged?.Invoke(Status);
        }

        #region 设置属性改变通知
        private void RaisePropertyChanged([CallerMemberName] string name = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
