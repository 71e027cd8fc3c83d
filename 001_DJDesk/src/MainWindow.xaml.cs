/*
 * Code-behind that shows two decks, channels 1 and 2. Each deck button acts on the deck bound to
 * the clicked element. Recording and saving go to SoundPlayer's static members, not to a deck. The
 * recording-time event comes from another thread, so the text update is posted to the window's
 * dispatcher.
 */
using DJDesk.AudioProvider;
using DJDesk.ViewModel;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace DJDesk
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Decks.ItemsSource = new[] { new DeckViewModel(1), new DeckViewModel(2) };
            // Raised on the sound device's thread.
            SoundPlayer.RecordingTime += second => Dispatcher.BeginInvoke(new Action(() => RecordedSeconds.Text = $"{second} s"));
        }

        /// <summary>
        /// Takes the deck from the sender's DataContext; a context that is not a DeckViewModel
        /// throws on the cast.
        /// </summary>
        private static DeckViewModel Deck(object sender) => (DeckViewModel)((FrameworkElement)sender).DataContext;

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Audio|*.mp3;*.wav" };
            if (dialog.ShowDialog() == true)
            {
                Deck(sender).Load(dialog.FileName);
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e) => Deck(sender).Player.Play();

        private void Pause_Click(object sender, RoutedEventArgs e) => Deck(sender).Player.Pause();

        /// <summary>
        /// Stop goes through the view model so that the stop message is sent; Play and Pause go
        /// straight to the player and send nothing.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e) => Deck(sender).Stop();

        private void Record_Click(object sender, RoutedEventArgs e) => SoundPlayer.Record();

        private void PauseRecord_Click(object sender, RoutedEventArgs e) => SoundPlayer.PauseRecord();

        private void SaveWav_Click(object sender, RoutedEventArgs e) => Save("WAV|*.wav", SoundPlayer.OutputRecordAsWav);

        private void SaveMp3_Click(object sender, RoutedEventArgs e) => Save("MP3|*.mp3", SoundPlayer.OutputRecordAsMp3);

        /// <summary>
        /// A cancelled dialog writes nothing; the stream is disposed after output returns or
        /// throws.
        /// </summary>
        private static void Save(string filter, Action<Stream> output)
        {
            var dialog = new SaveFileDialog { Filter = filter };
            if (dialog.ShowDialog() == true)
            {
                using (var stream = dialog.OpenFile())
                {
                    output(stream);
                }
            }
        }
    }
}
