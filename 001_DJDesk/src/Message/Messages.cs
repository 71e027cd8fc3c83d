/*
 * Messages passed through the MVVM Light Messenger between decks and Record discs; each receiver
 * compares RecordChannelNo with its own channel.
 */
using System;

namespace DJDesk.Message
{
    public class SoundPlayer_LoadedFile
    {
        public int RecordChannelNo { get; set; }
    }

    public class SoundPlayer_Stop
    {
        public int RecordChannelNo { get; set; }
    }

    public class Record_Pause
    {
        public int RecordChannelNo { get; set; }
    }

    public class Record_Resume
    {
        public int RecordChannelNo { get; set; }
    }

    public class Record_SetCurrentTime
    {
        public int RecordChannelNo { get; set; }

        public TimeSpan BeginTime { get; set; }
    }
}
