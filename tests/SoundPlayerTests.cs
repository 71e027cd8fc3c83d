using DJDesk.AudioProvider;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace DJDesk.Tests
{
    public class SoundPlayerTests
    {
        [Fact]
        public void DeckLoadsPlaysPausesResumesSeeksAndStops()
        {
            var file = Tone.Write(3);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), player.SoundTrackName);
            Assert.Equal(3, player.TotalTime.TotalSeconds, 2);
            Assert.Equal(PlayerStatus.Stop, player.Status);

            player.Play();
            Thread.Sleep(500);
            player.Pause();
            var paused = player.CurrentTime;
            Assert.InRange(paused.TotalSeconds, 0.2, 1.5);
            Thread.Sleep(300);
            Assert.Equal(PlayerStatus.Pause, player.Status);
            Assert.Equal(paused, player.CurrentTime);

            player.Resume();
            Thread.Sleep(300);
            Assert.Equal(PlayerStatus.Playing, player.Status);
            Assert.True(player.CurrentTime > paused);

            player.JumpTo(TimeSpan.FromSeconds(2));
            player.SetCue(1);
            Assert.Equal(2, player.CueStore[1].TotalSeconds, 1);

            player.Stop();
            Assert.Equal(PlayerStatus.Stop, player.Status);
            Assert.Equal(TimeSpan.Zero, player.CurrentTime);

            player.UnloadSoundTrack();
            Assert.Null(player.SoundTrackName);
            Assert.Equal(TimeSpan.Zero, player.TotalTime);
            Assert.Empty(player.CueStore);
            Assert.Empty(player.FloatDatas);
        }

        [Fact]
        public void TrackThatPlayedOutIsPausedAndRewound()
        {
            var file = Tone.Write(0.2);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            player.Play();
            Thread.Sleep(800);
            // The read past the end pauses and rewinds; the CurrentTime notification it raises reads 0.
            Assert.True(player.CurrentTime > player.TotalTime);
            Assert.Equal(TimeSpan.Zero, player.CurrentTime);
            Assert.Equal(PlayerStatus.Pause, player.Status);
        }

        [Fact]
        public void LaterBpmSetsTheTempo()
        {
            // Mono at 22.05 kHz, so the deck also converts rate and channels.
            var file = Tone.Write(6, 22050, 1);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            player.SetBMP(100);
            player.SetBMP(200);
            Assert.Equal(100, player.OrginBPM);
            Assert.Equal(200, player.BPM);

            var watch = Stopwatch.StartNew();
            player.Play();
            Thread.Sleep(1000);
            var speed = player.CurrentTime.TotalSeconds / watch.Elapsed.TotalSeconds;
            player.Stop();
            Assert.InRange(speed, 1.6, 2.8);

            player.LoadSoundTrack(file);
            Assert.Equal(0, player.BPM);
            Assert.Equal(0, player.OrginBPM);
        }

        [Fact]
        public void WaveformHoldsOnePeakABlockAndLeavesThePosition()
        {
            var file = Tone.Write(1, amplitude: 0.25f);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            player.JumpTo(TimeSpan.FromSeconds(0.5));
            var peaks = player.FloatDatas;
            Assert.Equal(44100 / 1024 + 1, peaks.Length);
            Assert.All(peaks, peak => Assert.InRange(peak, 0.2f, 0.26f));
            Assert.Same(peaks, player.FloatDatas);
            Assert.Equal(0.5, player.CurrentTime.TotalSeconds, 3);
        }
    }
}
