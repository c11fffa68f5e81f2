/*
 * Shows one queued video as a WPF row with its name, size, a preview still and the conversion
 * status. Converter writes Size, the screenshot paths and the output path into this object, and
 * ConvertProcess, CurrentTime, VideoDuration and KBPSec are set from outside as well. A 500 ms
 * DispatcherTimer reads all of these and redraws the status, the progress bar and the buttons. The
 * preview image changes on every other tick. FreeResourses stops the timer, stops the encoder and
 * removes the stills when the row is taken away.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace OblaNo
{
    /// <summary>
    /// Interaction logic for VideoFile.xaml
    /// </summary>
    public partial class VideoFile : UserControl
    {
        #region Fields

        public List<VideoFile> ParentList;
        public MainWindow ParentWindow;

        #region Properties

        public string FullPath { get; set; }
        public string ConvertedVideoFullPath { get; set; }

        /// <summary>
        /// Zero means the row shows "Ready"; Converter sets it to the source size before it starts
        /// and puts it back to 0 when disk space is short.
        /// </summary>
        public long Size { get; set; }
        public TimeSpan CurrentTime { get; set; }
        public TimeSpan VideoDuration { get; set; }
        public string KBPSec { get; set; }
        public List<string> ScreenShots = new List<string>();

        /// <summary>
        /// The index of the still shown last; it is moved on before each read.
        /// </summary>
        private int ActiveScreenShot = 0;

        public bool Converted = false;
        public bool InProgress = false;

        public System.Diagnostics.Process ConvertProcess = null;
        private int dots = 0;
        private int TimerCallCount = 0;
        private DispatcherTimer timer;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent has to run before SetImage and the labels are used, because they use
        /// controls defined in XAML; the file must exist, since its length is read here.
        /// </summary>
        public VideoFile(String fullPath, List<VideoFile> parentList, MainWindow parentWindow)
        {
            FullPath = fullPath;
            ParentList = parentList;
            ParentWindow = parentWindow;

            InitializeComponent();

            SetImage();
            lblFileName.Content = GetShortFileName();

            long size = new System.IO.FileInfo(fullPath).Length;
            lblSize.Content = string.Format(new FileSizeFormatProvider(), "File size: {0:fs}", size);

            //Setup timer for both bisy indicator when working and progress status
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Tick += new EventHandler(dispatcherTimer_Tick);
            // A 500 ms tick drives the status text and the dot animation, and every second tick
            // changes the preview.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Start();
        }

        #endregion

        #region Functions
        private string GetShortFileName()
        {
            string ret;
            ret = System.IO.Path.GetFileName(FullPath);
            // Names longer than 30 characters become the first 20 characters, "..." and the last
            // 8, which is 31 in all.
            if (ret.Length > 30)
                ret = ret.Substring(0, 20) + "..." + ret.Substring(ret.Length - 8);
            return ret;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.RemoveVideoFile(this);
        }

        private string GetNextScreenShot()
        {
            if (ScreenShots.Count > 0)
            {
                // The index moves on before the read, so with five stills the reads go 1, 2, 3, 4,
                // 0, and so on.
                ActiveScreenShot++;
                // Resets once the index passes the last still; with a single still it always
                // returns index 0.
                if (ActiveScreenShot >= ScreenShots.Count) ActiveScreenShot = 0;
                if (ActiveScreenShot < ScreenShots.Count)
                    return ScreenShots[ActiveScreenShot];
            }
            return string.Empty;
        }

        private void SetImage()
        {
            string photoPath = string.Empty;

            //Get any shot
            for (int i = 0; i < ScreenShots.Count; i++)
            {
                // Tries at most one full round of stills and stops at the first file that exists
                // and is not empty; stills that ffmpeg has not written yet are skipped.
                photoPath = GetNextScreenShot();
                if (photoPath != string.Empty && File.Exists(photoPath) && new System.IO.FileInfo(photoPath).Length > 0)
                    break;
                else
                    photoPath = string.Empty;

            }

            // With no usable still, the icon packed into the application is shown instead.
            if (photoPath == string.Empty)
                photoPath = "pack://application:,,,/MKVConverter;component/images/VideoIcon.png";

            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(photoPath);
                // OnLoad reads the whole image at EndInit, so the stills can later be deleted
                // while they are shown; any loading error is ignored and the old image stays.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                imgScreenShot.Source = bitmap;
            }
            catch { }
        }

        public Converter.ConvertMode ConvertMode
        {
            get
            {
                // The choice comes from the extension and the "MP4" item in the drop-down; an AVI
                // with any other choice, or an unknown extension, gives mkv2avi, which Converter
                // sends to its AVI branch.
                if (Path.GetExtension(FullPath).ToLower() == ".mkv")
                {
                    if ((ddlConvertTo.SelectedItem as ComboBoxItem).Content.ToString() == "MP4") return Converter.ConvertMode.mkv2mp4;
                    else return Converter.ConvertMode.mkv2avi;
                }
                else if (Path.GetExtension(FullPath).ToLower() == ".flv")
                {
                    if ((ddlConvertTo.SelectedItem as ComboBoxItem).Content.ToString() == "MP4") return Converter.ConvertMode.flv2mp4;
                    else return Converter.ConvertMode.flv2avi;

                }
                else if (Path.GetExtension(FullPath).ToLower() == ".avi")
                {
                    if ((ddlConvertTo.SelectedItem as ComboBoxItem).Content.ToString() == "MP4")
                        return Converter.ConvertMode.avi2mp4;
                }

                return Converter.ConvertMode.mkv2avi;
            }
        }

        /// <summary>
        /// Checks failure first: an exited process with a non-zero code shows "Failed". Any other
        /// exit, or 100 percent reached, shows "Completed", turns on the open buttons and sets
        /// Converted. Otherwise the progress is drawn.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            TimerCallCount++;
            if (Size > 0)
            {
                // A process that has exited with an error code, or was stopped, counts as failed.
                if (ConvertProcess != null && ConvertProcess.HasExited && ConvertProcess.ExitCode != 0)
                {
                    lblStatus.Content = "Failed";
                    lblStatus2.Visibility = System.Windows.Visibility.Hidden;
                }
                else if ((ConvertProcess != null && ConvertProcess.HasExited) || ProcentCompleted() == 100)
                {
                    lblStatus.Content = "Completed";
                    progressBar1.Value = 100;
                    lblStatus2.Content = string.Empty;
                    lblStatus2.Visibility = System.Windows.Visibility.Hidden;
                    btnOpenFile.Visibility = System.Windows.Visibility.Visible;
                    btnOpenFolder.Visibility = System.Windows.Visibility.Visible;

                    Converted = true;
                }
                else
                {
                    progressBar1.Value = ProcentCompleted();
                    lblStatus.Content = "Converting" + GetDots();
                    lblStatus2.Content = ProcentCompleted().ToString() + "%  " + KBPSec;
                    lblStatus2.Visibility = System.Windows.Visibility.Visible;
                    btnOpenFile.Visibility = System.Windows.Visibility.Hidden;
                    btnOpenFolder.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                lblStatus.Content = "Ready";
                lblStatus2.Content = string.Empty;
                lblStatus2.Visibility = System.Windows.Visibility.Hidden;
                btnOpenFile.Visibility = System.Windows.Visibility.Hidden;
                btnOpenFolder.Visibility = System.Windows.Visibility.Hidden;
            }

            //Set images every second
            if (TimerCallCount % 2 == 0)
                SetImage();
        }

        private int ProcentCompleted()
        {
            if (Size > 0 && VideoDuration.TotalSeconds > 0)
            {
                // The percentage is the time done over the total time, so 45 s of 180 s gives 25;
                // values above 100 are held at 100, and a zero duration gives 0.
                int perc = Convert.ToInt32(CurrentTime.TotalSeconds * 100 / VideoDuration.TotalSeconds);
                if (perc > 100)
                    perc = 100;
                return perc;
            }
            return 0;
        }

        private String GetDots()
        {
            // Cycles 1, 2, 3, 1 and always returns three characters.
            dots++;
            if (dots > 3)
                dots = 1;

            if (dots == 1)
                return ".  ";
            else if (dots == 2)
                return ".. ";
            else
                return "...";
        }

        /// <summary>
        /// Stops the row's timer, kills a running encoder and deletes its stills; all errors are
        /// swallowed so removal can go on.
        /// </summary>
        public void FreeResourses()
        {
            #region

            timer.Stop();
            try
            {
                // Only a process still running is killed; all still files are then deleted.
                if (ConvertProcess != null && ConvertProcess.HasExited == false)
                {
                    ConvertProcess.Kill();
                }

                foreach (string item in ScreenShots)
                {
                    if (File.Exists(item))
                        File.Delete(item);
                }
            }
            catch { }
            #endregion    
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start is given the converted file's path, and the folder button gives it the
            // folder of that path; both do nothing until convert has set the path.
            if (!String.IsNullOrEmpty(ConvertedVideoFullPath))
                System.Diagnostics.Process.Start(ConvertedVideoFullPath);
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(ConvertedVideoFullPath))
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(ConvertedVideoFullPath));
        }
        #endregion
    }
}
