// Stand-in for the part of Word's object model (Microsoft.Office.Interop.Word) that Outlook's item
// editor (Inspector.WordEditor) gives: Word is a host program and is not rebuilt. The document is
// the item's body text; formatting is kept on the range objects only. No COM.
using System;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public enum WdBuiltinStyle
    {
        wdStyleHeading1 = -2,
        wdStyleHeader = -32
    }

    /// <summary>The editor's document; its text is read from and written to the item's body.</summary>
    public class Document
    {
        private readonly Func<string> getText;
        private readonly Action<string> setText;

        public Document(Func<string> getText, Action<string> setText)
        {
            this.getText = getText;
            this.setText = setText;
        }

        /// <summary>The named places of the document.</summary>
        public Bookmarks Bookmarks { get; } = new Bookmarks();

        /// <summary>The links of the document.</summary>
        public Hyperlinks Hyperlinks { get; } = new Hyperlinks();

        internal string Text
        {
            get => getText() ?? string.Empty;
            set => setText(value);
        }

        /// <summary>The part from Start to End (character positions), by default the whole text.</summary>
        public Range Range(object Start = null, object End = null)
        {
            int length = Text.Length;
            int start = Math.Min(Start == null ? 0 : Convert.ToInt32(Start), length);
            return new Range(this, start, Math.Max(start, Math.Min(End == null ? length : Convert.ToInt32(End), length)));
        }
    }

    /// <summary>A span of the document's text.</summary>
    public class Range
    {
        private readonly Document document;

        internal Range(Document document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
        }

        public int Start { get; set; }
        public int End { get; set; }

        /// <summary>Whether the range is the last hit of Find; a further search then starts after it.</summary>
        internal bool Found { get; set; }

        public string Text
        {
            get
            {
                string text = document.Text;
                int start = Math.Min(Start, text.Length);
                return text.Substring(start, Math.Max(0, Math.Min(End, text.Length) - start));
            }
            set
            {
                string text = document.Text;
                int start = Math.Min(Start, text.Length);
                document.Text = text.Remove(start, Math.Max(0, Math.Min(End, text.Length) - start)).Insert(start, value ?? string.Empty);
                End = start + (value ?? string.Empty).Length;
            }
        }

        public Find Find => new Find(this, document);
        public int Bold { get; set; }
        public Font Font { get; } = new Font();
        public object Style { get; set; }

        /// <summary>Drops the *bold* and _italic_ markers, which Word turns into that formatting.</summary>
        public void AutoFormat()
        {
            string text = Text;
            string formatted = Regex.Replace(Regex.Replace(text, @"\*(?!\s)(.+?)\*", "$1"), @"_(?!\s)(.+?)_", "$1");
            if (formatted != text)
                Text = formatted;
        }
    }

    /// <summary>Text search in a range; a hit narrows the range to the found text.</summary>
    public class Find
    {
        private readonly Range range;
        private readonly Document document;

        internal Find(Range range, Document document)
        {
            this.range = range;
            this.document = document;
        }

        /// <summary>
        /// Finds FindText, ignoring case, in the range, or after the range when it is the last
        /// hit. The other parameters are Word's options and are not used.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null,
            object MatchWildcards = null, object MatchSoundsLike = null, object MatchAllWordForms = null,
            object Forward = null, object Wrap = null, object Format = null, object ReplaceWith = null,
            object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            string text = document.Text;
            string what = FindText as string;
            int from = Math.Min(range.Found ? range.End : range.Start, text.Length);
            int to = range.Found ? text.Length : Math.Min(range.End, text.Length);
            int index = string.IsNullOrEmpty(what) ? -1 : text.IndexOf(what, from, to - from, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return false;
            range.Start = index;
            range.End = index + what.Length;
            range.Found = true;
            return true;
        }
    }

    public class Bookmarks : Microsoft.Office.Interop.Outlook.StandInCollection<Bookmark>
    {
        /// <summary>Marks Range under Name; a bookmark of that name already there moves to it.</summary>
        public Bookmark Add(string Name, object Range = null)
        {
            foreach (Bookmark old in this)
            {
                if (old.Name == Name)
                {
                    old.Delete();
                    break;
                }
            }
            var bookmark = new Bookmark(this) { Name = Name };
            Append(bookmark);
            return bookmark;
        }
    }

    public class Bookmark
    {
        private readonly Bookmarks parent;

        internal Bookmark(Bookmarks parent)
        {
            this.parent = parent;
        }

        public string Name { get; set; }

        /// <summary>Removes the bookmark; the text stays.</summary>
        public void Delete()
        {
            parent.Remove(this);
        }
    }

    public class Hyperlinks : Microsoft.Office.Interop.Outlook.StandInCollection<Hyperlink>
    {
        /// <summary>Adds a link over Anchor (a range); like other formatting, the stand-in does not keep it.</summary>
        public Hyperlink Add(object Anchor, object Address = null)
        {
            var hyperlink = new Hyperlink();
            Append(hyperlink);
            return hyperlink;
        }
    }

    public class Hyperlink
    {
    }

    public class Font
    {
        public float Size { get; set; }
    }
}
