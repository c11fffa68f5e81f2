/*
 * Holds what is known about one media file: a video stream, lists of audio and subtitle tracks,
 * and which audio and subtitle track is selected. A track is selected by passing a display string,
 * which is compared with each track's ToString output. A subtitle can also be an external file,
 * which is marked by an empty embedSubID. The track lists are never created here, so whoever fills
 * this object must assign them before the setters or OverrideExternalSubtitle are used.
 */
using System.Collections.Generic;

namespace OblaNo
{
    public class MovieInfo
    {        
        public List<AudioInfo> audioInfoList;
        public List<SubtitleInfo> subInfoList;
        
        public VideoInfo vi;
        public AudioInfo ai;
        public SubtitleInfo si;

        public string mediaName;
        public string allMediainfo;

        public MovieInfo()
        {
            // The default volume adjustment string is "-0db".
            volumeAdjust = "-0db";
        }

        public List<AudioInfo> audioTracks
        {
            get
            {
                return audioInfoList;
            }
        }
        
        public List<SubtitleInfo> subtitleTracks
        {
            get { return subInfoList; }
        }

        //audio track in use
        public string audioID
        {
            get
            {
                return ai.audioID;
            }
            // The first track whose ToString equals the value in full becomes the selected one, so
            // "1:ac3(eng)" picks the track with id "1", extension "ac3" and language "eng"; when
            // nothing matches, the selection stays as it was.
            set
            {
                foreach (AudioInfo buff in audioInfoList)
                {
                    if (buff.ToString() == value)//found matched audio track
                    {
                        ai = buff;
                        break;
                    }
                }
            }
        }

        //subtitle track in use
        public string subID
        {
            get
            {
                return si.embedSubID;
            }
            set
            {
                foreach (SubtitleInfo buff in subInfoList)
                {
                    // Only the first three characters are compared, so "2:srt(eng)" selects the
                    // first track whose text starts with "2:s".
                    if (string.CompareOrdinal(buff.ToString(), 0, value, 0, 3) == 0)//found matched subtitle track
                    {
                        si = buff;
                        break;
                    }
                }
            }
        }

        //path to external subtitle file
        public string externalSubFullPath
        {
            // A path is returned only when the selected subtitle is external, that is, when
            // embedSubID is empty; an embedded track or no selection gives "".
            get { return (si == null || si.embedSubID != "") ? "" : si.subFullName; }
        }

        /// <summary>
        /// Throws away every known subtitle track and leaves only the given one, already selected.
        /// </summary>
        public void OverrideExternalSubtitle(SubtitleInfo info)
        {
            subInfoList.Clear();
            subInfoList.Add(info);
            si = info;
        }  

        //audio volume adjustment
        public string volumeAdjust { get; set; }

        public class AudioInfo
        {
            public string audioID;
            public string srcAudioExt;
            public string audioSampleRate;
            public string srcAudioChannel;
            public string language;

            public override string ToString()
            {
                // With language "eng" this gives "1:ac3(eng)"; with an empty language it gives
                // "1:ac3".
                return audioID + ":" + srcAudioExt + (language == "" ? "" : ("(" + language + ")"));
            }
        }

        public class VideoInfo
        {
            public string movieExt;
            public string moviefps;
            public float videoProfile;
            public string videoID;
            public string movieCodec;
            public string formatProfile;

            public override string ToString()
            {
                return videoID + ":" + movieCodec + (formatProfile == "" ? "" : ("(" + formatProfile + ")"));
            }
        }

        public class SubtitleInfo
        {
            public string embedSubID;
            public string subExt;
            public string subFullName;
            public string language;

            /// <summary>
            /// Clearing embedSubID is what marks this track as external for externalSubFullPath and
            /// ToString.
            /// </summary>
            public bool SetAsExternalSub(string subtileFullName)
            {
                subExt = fileUtil.getExtension(subtileFullName);
                embedSubID = "";
                language = "";
                subFullName = subtileFullName;
                return true;
            }

            public override string ToString()
            {
                // An external "srt" track prints as "srt", while embedded track "3" of type "ass"
                // in language "chs" prints as "3:ass(chs)".
                return (embedSubID != "" ? embedSubID + ":" : "") + (subExt == "" ? "" : subExt) +
                    (language == "" ? "" : ("(" + language + ")"));
            }
        }
    }
}
