using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OblaNo;
using Xunit;

/// <summary>
/// Makes small media with Debian's ffmpeg and reads them through stubs/MediaInfo.exe, which
/// hands on to Debian's mediainfo.
/// </summary>
public class MediaInfoTests : IDisposable
{
    // The lists that Converter hands to mediainfo.
    private static string[] subTypes = { "srt", "ssa", "ass" };
    private static string[] audioTypes = { "dts", "ac3", "mp3", "mp2", "aac", "pcm", "wav" };
    private static string[] videoTypes = { "h264", "cmp" };
    /// <summary>
    /// The empty entry finds "movie.srt" itself.
    /// </summary>
    private static string[] subLangs = { "", ".en", ".eng", ".chs", ".cht", ".gb" };

    private const string Srt = "1\n00:00:00,000 --> 00:00:01,000\nHello\n";
    /// <summary>
    /// Each test gets its own folder, and Dispose deletes it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public MediaInfoTests()
    {
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    private void Ffmpeg(string arguments)
    {
        // "-v error" keeps ffmpeg quiet but for errors, and "-y" overwrites outputs.
        ProcessStartInfo startInfo = new ProcessStartInfo("ffmpeg", "-v error -y " + arguments);
        // Relative input and output names resolve inside the test folder.
        startInfo.WorkingDirectory = dir;
        using (Process process = Process.Start(startInfo))
        {
            process.WaitForExit();
            // A failed encode stops the test before MediaInfo is run.
            Assert.Equal(0, process.ExitCode);
        }
    }

    private MovieInfo Read(string mediaName)
    {
        MovieInfo info = new MovieInfo();
        new mediainfo(ref subTypes, ref audioTypes, ref videoTypes, ref subLangs).getMediaInfo(info, mediaName);
        return info;
    }

    /// <summary>
    /// H.264 video, AC-3 audio tagged English, MP2 audio untagged and an SRT track, with
    /// movie.en.srt beside it, and in.srt, which is not named as the movie.
    /// </summary>
    private MovieInfo ReadMkv()
    {
        File.WriteAllText(Path.Combine(dir, "in.srt"), Srt);
        File.WriteAllText(Path.Combine(dir, "movie.en.srt"), Srt);
        Ffmpeg("-f lavfi -i testsrc=size=64x48:duration=1 -f lavfi -i sine=duration=1 -f lavfi -i sine=duration=1 -i in.srt" +
            " -map 0 -map 1 -map 2 -map 3 -c:v libx264 -pix_fmt yuv420p -profile:v high -level 4.1" +
            " -c:a:0 ac3 -metadata:s:a:0 language=eng -c:a:1 mp2 -c:s srt movie.mkv");
        return Read(Path.Combine(dir, "movie.mkv"));
    }

    [Fact]
    public void ReadsTheStreamsOfAnMkvAndItsExternalSubtitles()
    {
        MovieInfo info = ReadMkv();

        Assert.Equal(Path.Combine(dir, "movie.mkv"), info.mediaName);
        Assert.Contains("Matroska", info.allMediainfo);
        Assert.Equal("1:h264(High@L4.1)", info.vi.videoID + ":" + info.vi.movieExt + "(" + info.vi.formatProfile + ")");
        Assert.Equal("V_MPEG4/ISO/AVC", info.vi.movieCodec);
        Assert.Equal(4.1f, info.vi.videoProfile);
        Assert.Equal("25.000", info.vi.moviefps);

        // The untagged MP2 track shows no language.
        Assert.Equal(new[] { "2:ac3(English)", "3:mp2" }, info.audioTracks.Select(a => a.ToString()));
        // The sine source is mono at 44.1 kHz.
        Assert.Equal("44.1 kHz", info.ai.audioSampleRate);
        Assert.Equal("1 channel", info.ai.srcAudioChannel);

        // The external subtitle shows only its type. in.srt is not picked up, since it is not
        // named after the movie.
        Assert.Equal(new[] { "4:srt", "srt" }, info.subtitleTracks.Select(s => s.ToString()));
        Assert.Equal(Path.Combine(dir, "movie.en.srt"), info.subInfoList[1].subFullName);
        // The default subtitle is the first, embedded one.
        Assert.Same(info.subInfoList[0], info.si);
    }

    [Fact]
    public void SorensonSparkFlvHasCodecId2AndEmptyTrackLists()
    {
        // FLV1 is not in the known formats, so no type is found.
        Ffmpeg("-f lavfi -i testsrc=size=64x48:duration=1 -c:v flv1 movie.flv");

        MovieInfo info = Read(Path.Combine(dir, "movie.flv"));

        Assert.Equal("2", info.vi.movieCodec);
        Assert.Equal("", info.vi.movieExt);
        Assert.Empty(info.audioInfoList);
        Assert.Empty(info.subInfoList);
        Assert.Null(info.si);
        Assert.Equal("", info.externalSubFullPath);
    }

    [Fact]
    public void TracksAreChosenByTheirTextAndExternalSubtitlesGiveTheirPath()
    {
        MovieInfo info = ReadMkv();

        // Only the ID before ':' is kept. The type after it is not checked, so "3:mp3" still gives
        // "3".
        info.audioID = "3:mp2";
        Assert.Equal("3", info.audioID);
        info.audioID = "3:mp3";
        Assert.Equal("3", info.audioID);

        // Choosing the external subtitle gives its path. Choosing an embedded one clears it.
        info.subID = "srt";
        Assert.Equal(Path.Combine(dir, "movie.en.srt"), info.externalSubFullPath);
        info.subID = "4:srt";
        Assert.Equal("4", info.subID);
        Assert.Equal("", info.externalSubFullPath);

        MovieInfo.SubtitleInfo other = new MovieInfo.SubtitleInfo();
        other.SetAsExternalSub(Path.Combine(dir, "other.ASS"));
        // The override leaves only this subtitle. Its type is lower case while the path keeps its
        // case.
        info.OverrideExternalSubtitle(other);
        Assert.Equal(new[] { "ass" }, info.subtitleTracks.Select(s => s.ToString()));
        Assert.Equal(Path.Combine(dir, "other.ASS"), info.externalSubFullPath);
    }
}
