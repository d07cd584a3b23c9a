// Part of the stand-in for Outlook's object model: Outlook keeps an item's Body and RTFBody as one
// text; this converts between plain text and the simple RTF the stand-in writes.
using System.Globalization;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class Rtf
    {
        private const string Header = @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Calibri;}}\f0 ";

        /// <summary>Wraps plain text in an RTF document, with one \par a line.</summary>
        public static byte[] FromText(string text)
        {
            var rtf = new StringBuilder(Header);
            foreach (char c in text.Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
                else if (c == '\n') rtf.Append("\\par\r\n");
                else if (c == '\t') rtf.Append("\\tab ");
                else if (c > 127) rtf.Append("\\u").Append((short)c).Append('?');
                else rtf.Append(c);
            }
            return Encoding.Default.GetBytes(rtf.Append('}').ToString());
        }

        /// <summary>
        /// The text of RTF (also of pieces of it joined together); bytes that are not RTF are
        /// taken as plain text.
        /// </summary>
        public static string ToText(byte[] bytes)
        {
            string rtf = bytes == null ? string.Empty : Encoding.Default.GetString(bytes);
            if (!rtf.StartsWith(@"{\rtf"))
                return rtf;
            var text = new StringBuilder();
            int depth = 0, skipFrom = int.MaxValue;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{') depth++;
                else if (c == '}') { if (depth-- == skipFrom) skipFrom = int.MaxValue; }
                else if (c == '\r' || c == '\n') { }
                else if (c != '\\') { if (depth < skipFrom) text.Append(c); }
                else if (i + 1 < rtf.Length)
                {
                    char next = rtf[++i];
                    string word = string.Empty, number = string.Empty;
                    if (next == '\'' && i + 2 < rtf.Length)
                    {
                        word = "'";
                        number = rtf.Substring(i + 1, 2);
                        i += 2;
                    }
                    else if (char.IsLetter(next))
                    {
                        int s = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                        word = rtf.Substring(s, i - s);
                        s = i;
                        while (i < rtf.Length && (char.IsDigit(rtf[i]) || (rtf[i] == '-' && i == s))) i++;
                        number = rtf.Substring(s, i - s);
                        if (i >= rtf.Length || rtf[i] != ' ') i--;
                    }
                    if (word == "*" || next == '*' || word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info")
                        skipFrom = System.Math.Min(skipFrom, depth);
                    if (depth >= skipFrom) continue;
                    if (word.Length == 0) text.Append(next);
                    else if (word == "par" || word == "line") text.Append("\r\n");
                    else if (word == "tab") text.Append('\t');
                    else if (word == "'") text.Append((char)int.Parse(number, NumberStyles.HexNumber));
                    else if (word == "u")
                    {
                        text.Append((char)short.Parse(number));
                        if (i + 1 < rtf.Length && rtf[i + 1] == '?') i++;
                    }
                }
            }
            return text.ToString();
        }
    }
}
