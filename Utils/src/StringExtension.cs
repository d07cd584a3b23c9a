using System.Text.RegularExpressions;

namespace Utils
{
    /// <summary>
    /// String helpers that find the SeldaNix meeting URL in a text, such as an appointment's
    /// location or body.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// A meeting URL: http(s) on seldanix.com or one of its subdomains, up to the first
        /// white space, quote, angle bracket, brace or backslash (RTF control words).
        /// </summary>
        private static readonly Regex MeetingUrl = new Regex(@"https?://([a-z0-9-]+\.)*seldanix\.com(/[^\s""'<>{}\\]*)?", RegexOptions.IgnoreCase);

        /// <summary>
        /// This method returns the first meeting URL that the text holds.
        /// </summary>
        /// <param name="content">Text to search</param>
        /// <returns>The meeting URL, or an empty string when the text holds none</returns>
        public static string GetUrl(this string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }
            Match match = MeetingUrl.Match(content);
            return match.Success ? match.Value : string.Empty;
        }

        /// <summary>
        /// This method checks whether a meeting URL stands in the text at or after the given index.
        /// </summary>
        /// <param name="content">Text to search</param>
        /// <param name="index">Position the search starts at</param>
        /// <returns>True if a meeting URL is found</returns>
        public static bool ContainsBJNurl(this string content, int index = 0)
        {
            return !string.IsNullOrEmpty(content) && MeetingUrl.IsMatch(content, index);
        }
    }
}
