using System.IO;

namespace OblaNo
{
    public static class fileUtil
    {
        /// <summary>
        /// The extension without its dot, in lower case, e.g. "srt" for "movie.en.SRT".
        /// </summary>
        public static string getExtension(string fullName)
        {
            return Path.GetExtension(fullName).TrimStart('.').ToLower();
        }
    }
}
