/*
 * Relays between a SoundPlayer and the default Messenger. Load and Stop act on the player first
 * and then announce it with the channel number. Every deck receives each disc message and acts
 * only when the number matches its own.
 */
using DJDesk.AudioProvider;
using DJDesk.Message;
using GalaSoft.MvvmLight.Messaging;

namespace DJDesk.ViewModel
{
    // A deck of the window: its channel's player, driven by its channel's Record disc.
    public class DeckViewModel
    {
        public DeckViewModel(int channelNo)
        {
            ChannelNo = channelNo;
            Messenger.Default.Register<Record_Pause>(this, OnRecordPause);
            Messenger.Default.Register<Record_Resume>(this, OnRecordResume);
            Messenger.Default.Register<Record_SetCurrentTime>(this, OnRecordSetCurrentTime);
        }

        public int ChannelNo { get; }

        public SoundPlayer Player { get; } = new SoundPlayer();

        /// <summary>
        /// The message goes out only after the load succeeds; if the load throws, nothing is sent.
        /// </summary>
        public void Load(string fileName)
        {
            Player.LoadSoundTrack(fileName);
            Messenger.Default.Send(new SoundPlayer_LoadedFile { RecordChannelNo = ChannelNo });
        }

        public void Stop()
        {
            Player.Stop();
            Messenger.Default.Send(new SoundPlayer_Stop { RecordChannelNo = ChannelNo });
        }

        private void OnRecordPause(Record_Pause message)
        {
            if (message.RecordChannelNo == ChannelNo)
            {
                Player.Pause();
            }
        }

        private void OnRecordResume(Record_Resume message)
        {
            if (message.RecordChannelNo == ChannelNo)
            {
                Player.Resume();
            }
        }

        private void OnRecordSetCurrentTime(Record_SetCurrentTime message)
        {
            if (message.RecordChannelNo == ChannelNo)
            {
                // Sets the player's time directly rather than through JumpTo.
                Player.CurrentTime = message.BeginTime;
            }
        }
    }
}
