/*
 * Runs ffmpeg.exe from the application folder to turn MKV, FLV or AVI files into MP4 or AVI, and
 * to grab still frames for previews. convert checks free disk space first, then works out the
 * source folder, name and extension from the path and picks an output folder, then runs one ffmpeg
 * command chosen by the file's ConvertMode. Progress lives on the shared VideoFile: Size is set
 * before the run starts, and ConvertedVideoFullPath is set after the command call. Every ffmpeg
 * run goes through the single RunCommand helper, which holds the same VideoFiles list the caller
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace OblaNo
{    
    public class Converter
    {
        #region Fields

        public ExecuteCommandHelper RunCommand;
        private ExecuteCommandHelper.dPrintMessage PrintMessage;

        /// <summary>
        /// Holds the caller's list reference, which the constructor hands on by ref to the
        /// ExecuteCommandHelper.
        /// </summary>
        private List<VideoFile> VideoFiles = null;

        private string appDirectory;
        //others
        private static string[] subTypes = { "srt", "ssa", "ass" };
        /// <summary>
        /// These static arrays, together with subTypes, are passed by reference to the mediainfo
        /// instance built in the constructor; convert and CreateThumbs only check movieTypes.
        /// </summary>
        private static string[] audioTypes = { "dts", "ac3", "mp3", "mp2", "aac", "pcm", "wav" };
        private static string[] videoTypes = { "h264", "cmp" };
        private static string[] subLangs = { "", ".en", ".eng", ".chs", ".cht", ".gb" };

        //movie files
        private static string[] movieTypes = { "mkv", "flv", "avi" };

        /// <summary>
        /// convert has its own branches for mkv2mp4, avi2mp4 and flv2mp4; mkv2avi and flv2avi both
        /// go to the final AVI branch.
        /// </summary>
        public enum ConvertMode { mkv2mp4 = 0, mkv2avi = 1, flv2mp4 = 2, flv2avi = 3, avi2mp4 = 4 }

        /// <summary>
        /// An empty string means each output goes in the same folder as its source.
        /// </summary>
        public string DestinationFolder { get; set; }
        public int debugMode { get; set; }
        private static string MP4EXT = ".mp4", AVIEXT = ".avi";
        private mediainfo MI = null;
        #endregion

        #region Constructors

        /// <summary>
        /// The print and interrupt delegates are passed straight to the ExecuteCommandHelper;
        /// debugMode starts at 0 and DestinationFolder starts empty.
        /// </summary>
        public Converter(ExecuteCommandHelper.dPrintMessage _PrintMessage, ExecuteCommandHelper.dbNeedInterrupt _bNeedInterrupt,
           ref List<VideoFile> videoFiles)
        {
            appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            this.VideoFiles = videoFiles;
            RunCommand = new ExecuteCommandHelper(_PrintMessage, _bNeedInterrupt, ref this.VideoFiles);
            this.PrintMessage = _PrintMessage;
            debugMode = 0;
            DestinationFolder = "";
            MI = new mediainfo(ref subTypes, ref audioTypes, ref videoTypes, ref subLangs);
        }

        #endregion

        public void convert(VideoFile videoFile)
        {
            #region convert movie file
            try
            {
                // Size is stored in 1024-byte units, and any value above 0 makes the row's timer
                // treat the file as being converted.
                long mSize = FileSize(videoFile.FullPath) / 1024;
                videoFile.Size = mSize;
                string spaceCheckPath = DestinationFolder == "" ? videoFile.FullPath : DestinationFolder;
                // The output drive must have free space of at least 2.5 times the source size, so
                // a 700 MB source needs 1750 MB free; when the free space cannot be read it counts
                // as 0 and the check fails.
                if (AvailableDiskSpace(spaceCheckPath) < FileSize(videoFile.FullPath) * 2.5)
                {
                    PrintMessage("Not enough disk space in " + DestinationFolder + " (" + mSize + "M needed)", true);
                    videoFile.Size = 0; // back to "Ready", not shown as completed
                    return;
                }

                string fullPath = videoFile.FullPath;
                // The path is split by hand on the last backslash and last dot, so "C:\v\a.mkv"
                // gives the folder "C:\v\", the name "a" and the extension "mkv"; a path where the
                // last dot comes before the last backslash is skipped without a message.
                int splitPath = fullPath.LastIndexOf("\\");
                int splitExt = fullPath.LastIndexOf(".");

                if (!(splitPath > 0 && splitExt > 0 && splitExt > splitPath - 1))
                    return;
                string justPath = fullPath.Substring(0, splitPath + 1);
                string justName = fullPath.Substring(splitPath + 1, splitExt - splitPath - 1);
                string justExt = fullPath.Substring(splitExt + 1).ToLower();

                if (!movieTypes.Contains(justExt)) return;

                string pathDest = DestinationFolder;

                // When no destination is set, the output goes next to the source; a trailing
                // backslash is then added so the name can be appended straight on.
                if (pathDest == "")
                {
                    pathDest = justPath;
                }

                //append "\" if not attached
                if (pathDest[pathDest.Length - 1] != '\\') pathDest += '\\';

                //create directory if not exist
                if (!Directory.Exists(pathDest))
                {
                    Directory.CreateDirectory(pathDest);
                }
                #endregion
                // For MKV to MP4, the audio and video streams are copied into the new container
                // without being re-encoded.
                if (videoFile.ConvertMode == ConvertMode.mkv2mp4)
                {
                    string nfullPath = pathDest + justName + MP4EXT;
                    DeleteFile(nfullPath);//remove existing file first;
                    RunCommand.RunCommand(appDirectory + "ffmpeg.exe",
                        " -i \"" + fullPath + "\" -vcodec copy -acodec copy \"" + nfullPath + "\"", videoFile);
                    // The open-file and open-folder buttons on the row use this path.
                    videoFile.ConvertedVideoFullPath = nfullPath;
                }

                else if (videoFile.ConvertMode == ConvertMode.avi2mp4)
                {
                    string nfullPath = pathDest + justName + MP4EXT;

                    MovieInfo info = new MovieInfo();
                    getMediaInfo(info, videoFile.FullPath);

                    DeleteFile(nfullPath);//remove existing file first;

                    RunCommand.RunCommand(appDirectory + "ffmpeg.exe",
                        " -i \"" + fullPath + "\" -vcodec copy -acodec copy \"" + nfullPath + "\"", videoFile);
                    videoFile.ConvertedVideoFullPath = nfullPath;
                }

                else if (videoFile.ConvertMode == ConvertMode.flv2mp4)
                {
                    string nfullPath = pathDest + justName + MP4EXT;
                    MovieInfo info = new MovieInfo();
                    getMediaInfo(info, videoFile.FullPath);

                    DeleteFile(nfullPath);//remove existing file first;

                    // Only when the reported codec string is "2" or "4" is the FLV re-encoded with
                    // -sameq; any other codec is stream-copied as in the MKV case.
                    if (info.vi.movieCodec == "2" || info.vi.movieCodec == "4")
                    {
                        RunCommand.RunCommand(appDirectory + "ffmpeg.exe", " -i \"" + fullPath + "\" -sameq \"" + nfullPath + "\"", videoFile);
                        videoFile.ConvertedVideoFullPath = nfullPath;
                    }
                    else
                    {
                        RunCommand.RunCommand(appDirectory + "ffmpeg.exe",
                            " -i \"" + fullPath + "\" -vcodec copy -acodec copy \"" + nfullPath + "\"", videoFile);
                        videoFile.ConvertedVideoFullPath = nfullPath;
                    }
                }

                else
                {
                    // Output to AVI is always re-encoded: -sameq for video, two-channel MP3 via
                    // libmp3lame for audio, and -g 1, which makes every frame a keyframe.
                    string nfullPath = pathDest + justName + AVIEXT;
                    DeleteFile(nfullPath); //remove existing file first;
                    RunCommand.RunCommand(appDirectory + "ffmpeg.exe", " -i \"" +
                    fullPath + "\" -sameq -acodec libmp3lame -ac 2 -g 1 \"" + nfullPath + "\"", videoFile);
                    videoFile.ConvertedVideoFullPath = nfullPath;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one raised by DeleteFile, is reported through
                // PrintMessage with the error flag, and convert then ends without setting an
                // output path.
                PrintMessage(e.ToString(), true);
            }
        }

        /// <summary>
        /// Uses the same path checks as convert, then makes five JPEG stills at 4, 8, 12, 16 and 20
        /// seconds into the video.
        /// </summary>
        public void CreateThumbs(VideoFile videoFile)
        {
            #region convert file
            try
            {
                string fullPath = videoFile.FullPath;
                int splitPath = fullPath.LastIndexOf("\\");
                int splitExt = fullPath.LastIndexOf(".");

                if (!(splitPath > 0 && splitExt > 0 && splitExt > splitPath - 1))
                    return;
                string justPath = fullPath.Substring(0, splitPath + 1);
                string justName = fullPath.Substring(splitPath + 1, splitExt - splitPath - 1);
                string justExt = fullPath.Substring(splitExt + 1).ToLower();

                if (!movieTypes.Contains(justExt)) return;

                videoFile.ScreenShots.Clear();

                //Make screen shots
                for (int i = 1; i <= 5; i++)
                {
                    // Each still gets a new GUID name in the temp folder, and its path is added
                    // before ffmpeg runs; SetImage on the row skips paths whose file is missing or
                    // empty.
                    string photoPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
                    videoFile.ScreenShots.Add(photoPath);

                    // -ss comes before -i, so ffmpeg seeks in the input before it decodes, and -y
                    // overwrites the target file.
                    RunCommand.RunCommand(appDirectory + "ffmpeg.exe",
                        " -ss " + (i * 4) + " -i \"" + fullPath + "\" -vcodec mjpeg -vframes 1 -an -f rawvideo -y \"" + photoPath + "\"", videoFile);

                }
            }
            catch (Exception e)
            {
                PrintMessage(e.ToString(), true);
            }

            #endregion
        }

        #region common functions

        /// <summary>
        /// Removes the target only when it exists; any IO error is thrown again, so it reaches
        /// convert's catch.
        /// </summary>
        private void DeleteFile(string name)
        {
            try
            {
                FileInfo fi = new FileInfo(name);
                if (fi.Exists)
                    fi.Delete();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Keeps only the first two characters, such as "C:", to name the drive, so this relies on
        /// a path that starts with a drive letter; on failure it writes to the console and returns
        /// 0.
        /// </summary>
        private long AvailableDiskSpace(string path)
        {
            if (path.Length >= 2)
                path = path.Substring(0, 2); //first two charactores are like C:

            try
            {
                DriveInfo driveInfo = new DriveInfo(path);
                return driveInfo.AvailableFreeSpace;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }

            return 0;
        }

        private bool FileExist(string fullPath)
        {
            FileInfo fi = new FileInfo(fullPath);
            return fi.Exists;
        }

        /// <summary>
        /// Returns 0 when the file cannot be read, which leaves mSize and the required space at 0.
        /// </summary>
        private long FileSize(string fullPath)
        {
            try
            {
                FileInfo fi = new FileInfo(fullPath);
                return fi.Length;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }

            return 0;
        }

        #endregion

        #region call method of class MediaInfo
        /// <summary>
        /// Fills the given MovieInfo in place through the shared mediainfo instance.
        /// </summary>
        public void getMediaInfo(MovieInfo info, String mediaName)
        {
            MI.getMediaInfo(info, mediaName);
        }

        #endregion
    }
}
