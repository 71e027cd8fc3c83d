/*
 * Drives a SoundPlayer through play, pause, resume, seek, cue, playing out and stop on a generated
 * tone. It also checks the tempo after a second BPM on a mono 22.05 kHz file. Playback runs in
 * real time, so the test waits with sleeps and checks within wide ranges.
 */
using DJDesk.AudioProvider;
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace DJDesk.Tests
{
    public class SoundPlayerTests
    {
        [Fact]
        public void DeckPlaysPausesResumesSeeksPlaysOutAndStops()
        {
            var file = Tone.Write(3);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);

            player.Play();
            Thread.Sleep(500);
            player.Pause();
            Thread.Sleep(100);
            var paused = player.CurrentTime;
            // After 0.5 s of play, the range 0.2 to 1.5 leaves room for start-up delay.
            Assert.InRange(paused.TotalSeconds, 0.2, 1.5);
            Thread.Sleep(300);
            // The waveform, one peak for each 1024 frames, is read without moving the position.
            Assert.Equal(3 * 44100 / 1024 + 1, player.FloatDatas.Length);
            // A 440 Hz cycle spans about 100 frames, so each 1024-frame block holds a crest near
            // the 0.5 amplitude.
            Assert.All(player.FloatDatas, peak => Assert.InRange(peak, 0.45f, 0.51f));
            // Neither the peak read nor the 300 ms spent paused moved the position.
            Assert.Equal(paused, player.CurrentTime);

            player.Resume();
            Thread.Sleep(300);
            Assert.True(player.CurrentTime > paused);

            player.JumpTo(TimeSpan.FromSeconds(2));
            player.SetCue(1);
            // Compared to one decimal place.
            Assert.Equal(2, player.CueStore[1].TotalSeconds, 1);

            // Played out: the read past the end pauses and rewinds.
            player.JumpTo(TimeSpan.FromSeconds(2.8));
            // 0.2 s of the 3 s track is left, so 600 ms runs past the end.
            Thread.Sleep(600);
            Assert.True(player.CurrentTime > player.TotalTime);
            Assert.Equal(TimeSpan.Zero, player.CurrentTime);
            Assert.Equal(PlayerStatus.Pause, player.Status);

            player.Resume();
            Thread.Sleep(200);
            player.Stop();
            Assert.Equal(PlayerStatus.Stop, player.Status);
            Assert.Equal(TimeSpan.Zero, player.CurrentTime);
        }

        [Fact]
        public void LaterBpmSetsTheTempo()
        {
            // Mono at 22.05 kHz: the deck also converts rate and channels.
            var file = Tone.Write(6, 22050, 1);
            var player = new SoundPlayer();
            player.LoadSoundTrack(file);
            player.SetBPM(100);
            player.SetBPM(200);
            // The first BPM is kept as the origin.
            Assert.Equal(100, player.OriginBPM);
            Assert.Equal(200, player.BPM);

            var watch = Stopwatch.StartNew();
            player.Play();
            Thread.Sleep(1000);
            var speed = player.CurrentTime.TotalSeconds / watch.Elapsed.TotalSeconds;
            player.Stop();
            // 200 over 100 BPM doubles the speed, measured in track seconds; 1.6 to 2.8 leaves
            // room for timing.
            Assert.InRange(speed, 1.6, 2.8);
        }
    }
}
