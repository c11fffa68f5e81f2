using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace OblaNo
{
    /// <summary>
    /// Reads a media file's streams with the MediaInfo command-line program, MediaInfo.exe next to
    /// the application, and subtitle files beside the movie into a MovieInfo.
    /// </summary>
    public class mediainfo
    {
        /// <summary>
        /// The arrays are kept, not copied, so the caller's later changes show here.
        /// </summary>
        private string[] subTypes;
        private string[] audioTypes;
        private string[] videoTypes;
        private string[] subLangs;

        // Type names by the start of MediaInfo's Format and Format profile, e.g. "MPEG Audio Layer 3".
        private static Dictionary<string, string> formatTypes = new Dictionary<string, string>
        {
            { "AVC", "h264" }, { "MPEG-4 Visual", "cmp" },
            { "AC-3", "ac3" }, { "DTS", "dts" }, { "MPEG Audio Layer 3", "mp3" }, { "MPEG Audio Layer 2", "mp2" },
            { "AAC", "aac" }, { "PCM", "pcm" },
            { "UTF-8", "srt" }, { "SubRip", "srt" }, { "SSA", "ssa" }, { "ASS", "ass" }
        };

        public mediainfo(ref string[] subTypes, ref string[] audioTypes, ref string[] videoTypes, ref string[] subLangs)
        {
            this.subTypes = subTypes;
            this.audioTypes = audioTypes;
            this.videoTypes = videoTypes;
            this.subLangs = subLangs;
        }

        /// <summary>
        /// Runs MediaInfo and waits for it, then replaces info's track lists.
        /// </summary>
        public void getMediaInfo(MovieInfo info, String mediaName)
        {
            // The name is quoted so a path with spaces stays one argument.
            ProcessStartInfo startInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "MediaInfo.exe", "\"" + mediaName + "\"");
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall MediaInfo.
                info.allMediainfo = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            info.mediaName = mediaName;
            info.audioInfoList = new List<MovieInfo.AudioInfo>();
            info.subInfoList = new List<MovieInfo.SubtitleInfo>();
            Dictionary<string, string> video = null;

            // Sections are parted by blank lines: a title such as "Audio #2", then "Name : value" lines.
            foreach (string section in info.allMediainfo.Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] lines = section.Trim('\n').Split('\n');
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string line in lines)
                {
                    int split = line.IndexOf(':');
                    // A line with no ':' or starting with one is skipped, and only the first value
                    // of a repeated name is kept.
                    if (split > 0 && !fields.ContainsKey(line.Substring(0, split).Trim()))
                        fields.Add(line.Substring(0, split).Trim(), line.Substring(split + 1).Trim());
                }

                // Only the first Video section is used.
                if (lines[0].StartsWith("Video") && video == null)
                    video = fields;
                else if (lines[0].StartsWith("Audio"))
                {
                    MovieInfo.AudioInfo audio = new MovieInfo.AudioInfo();
                    audio.audioID = Field(fields, "ID");
                    audio.srcAudioExt = TypeOf(fields, audioTypes);
                    audio.audioSampleRate = Field(fields, "Sampling rate");
                    audio.srcAudioChannel = Field(fields, "Channel(s)");
                    audio.language = Field(fields, "Language");
                    info.audioInfoList.Add(audio);
                }
                else if (lines[0].StartsWith("Text"))
                {
                    MovieInfo.SubtitleInfo sub = new MovieInfo.SubtitleInfo();
                    sub.embedSubID = Field(fields, "ID");
                    sub.subExt = TypeOf(fields, subTypes);
                    sub.language = Field(fields, "Language");
                    info.subInfoList.Add(sub);
                }
            }

            // With no video section every video field comes out empty.
            video = video ?? new Dictionary<string, string>();
            info.vi = new MovieInfo.VideoInfo();
            info.vi.videoID = Field(video, "ID");
            info.vi.movieCodec = Field(video, "Codec ID");
            info.vi.formatProfile = Field(video, "Format profile");
            Match level = Regex.Match(info.vi.formatProfile, @"@L([\d.]+)");
            info.vi.videoProfile = level.Success ? float.Parse(level.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            // "25.000 FPS" gives "25.000". A missing rate gives "".
            info.vi.moviefps = Field(video, "Frame rate").Split(' ')[0];
            info.vi.movieExt = TypeOf(video, videoTypes);

            // The path without its extension. Subtitles are sought as this path plus language plus
            // type, e.g. "movie.en.srt".
            string moviePath = Path.Combine(Path.GetDirectoryName(mediaName), Path.GetFileNameWithoutExtension(mediaName));
            // Language order, then type order, decides the order of the found files after the
            // embedded tracks.
            foreach (string subLang in subLangs)
                foreach (string subType in subTypes)
                    if (File.Exists(moviePath + subLang + "." + subType))
                    {
                        MovieInfo.SubtitleInfo sub = new MovieInfo.SubtitleInfo();
                        sub.SetAsExternalSub(moviePath + subLang + "." + subType);
                        info.subInfoList.Add(sub);
                    }

            // The first track is the default. When there is none, it is null.
            info.ai = info.audioInfoList.Count > 0 ? info.audioInfoList[0] : null;
            info.si = info.subInfoList.Count > 0 ? info.subInfoList[0] : null;
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            // Missing names give "" so callers never get null.
            return fields.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// The entry of types that the section's Format stands for, or "" when there is none.
        /// </summary>
        private static string TypeOf(Dictionary<string, string> fields, string[] types)
        {
            // Both parts are joined, so "MPEG Audio" with "Layer 3" matches. The keys are
            // prefixes, so "AAC LC" matches "AAC".
            string format = Field(fields, "Format") + " " + Field(fields, "Format profile");
            foreach (KeyValuePair<string, string> formatType in formatTypes)
                if (format.StartsWith(formatType.Key) && Array.IndexOf(types, formatType.Value) >= 0)
                    return formatType.Value;
            return "";
        }
    }
}
