using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace OblaNo
{
    /// <summary>
    /// Starts ffmpeg for a queued VideoFile without waiting for it, and reads the progress that
    /// ffmpeg writes to standard error into that row.
    /// </summary>
    public class ExecuteCommandHelper
    {
        public delegate void dPrintMessage(string message, bool isError);
        public delegate bool dbNeedInterrupt();

        private dPrintMessage PrintMessage;
        private dbNeedInterrupt bNeedInterrupt;
        private List<VideoFile> VideoFiles;

        private static Regex durationRegex = new Regex(@"Duration: (\d+:\d+:\d+\.\d+)");
        private static Regex timeRegex = new Regex(@"time=(\d+:\d+:\d+\.\d+)");
        private static Regex bitrateRegex = new Regex(@"bitrate=\s*(\S+)");

        public ExecuteCommandHelper(dPrintMessage _PrintMessage, dbNeedInterrupt _bNeedInterrupt, ref List<VideoFile> videoFiles)
        {
            this.PrintMessage = _PrintMessage;
            this.bNeedInterrupt = _bNeedInterrupt;
            this.VideoFiles = videoFiles;
        }

        public void RunCommand(string command, string arguments, VideoFile videoFile)
        {
            try
            {
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo(command, arguments);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.ErrorDataReceived += (sender, e) => ReadProgress(process, e.Data, videoFile);
                process.Start();
                process.BeginErrorReadLine();
                videoFile.ConvertProcess = process;
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString(), true);
            }
        }

        /// <summary>
        /// Called on a pool thread for each line; ffmpeg ends its progress lines with "\r", which
        /// the reader also takes as a line end.
        /// </summary>
        private void ReadProgress(Process process, string line, VideoFile videoFile)
        {
            if (line == null) return;
            try
            {
                if (bNeedInterrupt())
                {
                    process.Kill();
                    return;
                }

                Match match = durationRegex.Match(line);
                if (match.Success)
                    videoFile.VideoDuration = TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                match = timeRegex.Match(line);
                if (match.Success)
                    videoFile.CurrentTime = TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                match = bitrateRegex.Match(line);
                if (match.Success)
                    videoFile.KBPSec = match.Groups[1].Value;
            }
            catch { } // the process may have exited already, or a figure not be a time
        }
    }
}
