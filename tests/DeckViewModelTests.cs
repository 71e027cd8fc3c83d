/*
 * Checks that disc messages for channel 1 drive only deck 1, and that Load and Stop on the view
 * model each send one message with the channel number. Deck 2 loads through its player, so it
 * sends no message and stays stopped at zero.
 */
using DJDesk.AudioProvider;
using DJDesk.Message;
using DJDesk.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using Xunit;

namespace DJDesk.Tests
{
    public class DeckViewModelTests
    {
        [Fact]
        public void DiscMessagesDriveOnlyTheDeckOfTheirChannel()
        {
            var file = Tone.Write(3);
            var deck1 = new DeckViewModel(1);
            var deck2 = new DeckViewModel(2);
            var sent = new List<string>();
            // The true argument also delivers derived message types; the test is the recipient so
            // that its unregistering at the end stops the collecting.
            Messenger.Default.Register<SoundPlayer_LoadedFile>(this, m => sent.Add($"loaded {m.RecordChannelNo}"), true);
            Messenger.Default.Register<SoundPlayer_Stop>(this, m => sent.Add($"stop {m.RecordChannelNo}"), true);

            deck1.Load(file);
            deck2.Player.LoadSoundTrack(file);
            Messenger.Default.Send(new Record_SetCurrentTime { RecordChannelNo = 1, BeginTime = TimeSpan.FromSeconds(2) });
            Assert.Equal(2, deck1.Player.CurrentTime.TotalSeconds);
            deck1.Player.Play();
            Messenger.Default.Send(new Record_Pause { RecordChannelNo = 1 });
            Assert.Equal(PlayerStatus.Pause, deck1.Player.Status);
            Messenger.Default.Send(new Record_Resume { RecordChannelNo = 1 });
            Assert.Equal(PlayerStatus.Playing, deck1.Player.Status);
            deck1.Stop();
            // Deck 2 loaded through its player and only deck 1 stopped, so exactly these two
            // messages arrive.
            Assert.Equal(new[] { "loaded 1", "stop 1" }, sent);
            Assert.Equal(PlayerStatus.Stop, deck2.Player.Status);
            Assert.Equal(TimeSpan.Zero, deck2.Player.CurrentTime);
            Messenger.Default.Unregister(this);
        }
    }
}
