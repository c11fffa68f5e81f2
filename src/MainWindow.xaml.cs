using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

namespace OblaNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private List<VideoFile> VideoFiles = new List<VideoFile>();
        private Converter converter;
        /// <summary>
        /// Volatile because it is read from ffmpeg's reading threads through bNeedInterrupt.
        /// </summary>
        private volatile bool NeedInterrupt = false;

        public MainWindow()
        {
            InitializeComponent();
            // The converter shares this same list, not a copy.
            converter = new Converter(PrintMessage, bNeedInterrupt, ref VideoFiles);
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "Video files (*.mkv;*.flv;*.avi)|*.mkv;*.flv;*.avi";
            // ShowDialog returns null or false when cancelled.
            if (dialog.ShowDialog(this) != true) return;

            foreach (string fileName in dialog.FileNames)
            {
                VideoFile videoFile = new VideoFile(fileName, VideoFiles, this);
                VideoFiles.Add(videoFile);
                pnlVideoFiles.Children.Add(videoFile);
                converter.CreateThumbs(videoFile);
            }
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first, or a Convert after Stop would be killed on ffmpeg's first line.
            NeedInterrupt = false;
            converter.DestinationFolder = txtDestinationFolder.Text;
            foreach (VideoFile videoFile in VideoFiles)
            {
                // Rows that are done or running are skipped, so a second click starts no second
                // ffmpeg for them.
                if (videoFile.Converted || videoFile.InProgress) continue;
                videoFile.InProgress = true;
                converter.convert(videoFile);
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag. Each ffmpeg is killed when it next writes progress.
            NeedInterrupt = true;
        }

        public void RemoveVideoFile(VideoFile videoFile)
        {
            // Resources are freed before the row leaves the list and the panel.
            videoFile.FreeResourses();
            VideoFiles.Remove(videoFile);
            pnlVideoFiles.Children.Remove(videoFile);
        }

        private bool bNeedInterrupt()
        {
            return NeedInterrupt;
        }

        /// <summary>
        /// May be called from ffmpeg's reading threads, so the box is shown on the window's own.
        /// </summary>
        private void PrintMessage(string message, bool isError)
        {
            // Invoke blocks the calling thread until the box is closed.
            Dispatcher.Invoke(new Action(() => MessageBox.Show(this, message, Title, MessageBoxButton.OK,
                isError ? MessageBoxImage.Error : MessageBoxImage.Information)));
        }
    }
}
