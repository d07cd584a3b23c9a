/*
 * Parses a meeting join link out of free-form content into a meeting id and an optional code. The
 * URL is extracted from the content, one known service host prefix is stripped, and the remainder
 * is split on slashes.
 */
using System;
using Utils;

namespace Infrastructure.Model
{
    public class LinkInfo
    {
        public string MeetingId { get; private set; }
        public string Code { get; private set; }
        public string Url { get; private set; }
        public LinkInfo(string content)
        {
            string webUrl = StringExtension.GetUrl(content);

            // Url keeps the full link as extracted, before any prefix is removed.
            Url = webUrl;

            // The prefixes are checked in this order, and at most one is removed.
            if (webUrl.Contains("https://api.seldanix.com"))
            {
                webUrl = webUrl.Replace("https://api.seldanix.com/", string.Empty);
            }
            else if (webUrl.Contains("https://api.a.seldanix.com"))
            {
                webUrl = webUrl.Replace("https://api.a.seldanix.com/", string.Empty);
            }
            else if (webUrl.Contains("https://a.seldanix.com"))
            {
                webUrl = webUrl.Replace("https://a.seldanix.com/", string.Empty);
            }
            else if (webUrl.Contains("https://seldanix.com"))
            {
                webUrl = webUrl.Replace("https://seldanix.com/", string.Empty);
            }

            // Example: a remainder of "12345/abc" gives MeetingId "12345" and Code "abc". A
            // remainder of "12345" alone leaves Code null. Segments after the second are ignored.
            if (webUrl.Contains("/"))
            {
                var segments = webUrl.Split(new[] { '/' });
                MeetingId = segments[0];
                Code = segments[1];
            }
            else
            {
                MeetingId = webUrl;
            }


        }
    }
}
