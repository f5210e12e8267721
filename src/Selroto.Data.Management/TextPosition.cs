/*
 * A forward cursor over a Content's text that matches anchored regexes or exact strings at its
 * offset and returns the consumed text as TextSpans. Copy gives an independent cursor for
 * lookahead, and MoveTo brings the original up to it after a successful try. Skip(Regex) counts
 * consumed line breaks into Line, which Fail reports along with the surrounding text when an
 * Expect does not match.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selroto.Data.Management
{
    public class TextPosition
    {
        private readonly int end;
        private int start;

        public TextPosition(Content content)
        {
            Content = content;
            start = 0;
            end = content.Text.Length;
            Line = 1;
        }

        private Content Content { get; set; }

        private int Line { get; set; }

        /// <summary>
        /// A shallow clone that shares Content but keeps its own offset and line count.
        /// </summary>
        public TextPosition Copy()
        {
            return (TextPosition)MemberwiseClone();
        }

        public void Expect(Regex re)
        {
            if (!Skip(re))
                Fail(re.ToString());
        }

        public void Expect(string text)
        {
            if (!Skip(text))
                Fail(text);
        }

        /// <summary>
        /// Only the offset is taken over; Line keeps this cursor's count.
        /// </summary>
        public void MoveTo(TextPosition other)
        {
            start = other.start;
        }

        public TextSpan Parse(Regex regex)
        {
            var copy = Copy();
            if (!Skip(regex))
                return null;

            return copy.Upto(this);
        }

        /// <summary>
        /// Regex.Match with a start and a length treats that slice as the whole input, so a leading
        /// ^ anchors at the cursor.
        /// </summary>
        public bool Skip(Regex re)
        {
            var m = re.Match(Content.Text, start, end - start);
            if (!m.Success)
                return false;

            var end_new = m.Index + m.Length;
            for (int i = start; i < end_new; i++)
            {
                if (Content.Text[i] == '\n')
                    Line++;
            }
            start = end_new;
            return true;
        }

        public bool Skip(string text)
        {
            return Parse(text) != null;
        }

        public override string ToString()
        {
            return Content.Text.Substring(start, end - start);
        }

        /// <summary>
        /// The span runs from this cursor to pos, so pos must not be behind it.
        /// </summary>
        public TextSpan Upto(TextPosition pos)
        {
            return new TextSpan(this.Content, this.start, pos.start - start);
        }

        /// <summary>
        /// The comparison is case-sensitive. The length check keeps indexing inside the text, and
        /// Line is not updated.
        /// </summary>
        internal TextSpan Parse(string text)
        {
            if (text.Length > end - start)
                return null;

            var m = text.Where((t, i) => t != this.Content.Text[start + i]);

            if (m.Any())
                return null;

            var result = Copy();
            start += text.Length;

            return result.Upto(this);
        }

        internal TextSpan ParseAnyCharacter()
        {
            if (1 > end - start)
                return null;

            var result = Copy();
            start += 1;

            return result.Upto(this);
        }

        internal TextSpan ParseUpTo(TextPosition itr)
        {
            var result = this.Upto(itr);
            this.MoveTo(itr);
            return result;
        }

        /// <summary>
        /// The message gives the file, the line number, the line around the cursor and what was
        /// expected.
        /// </summary>
        private void Fail(string what)
        {
            string message = Content.FileInfo + ":" + Line + ": " + "Unexpected:\n" + GetContainingLine() + "\nwhile looking for " + what;
            throw new ArgumentException("pos", message);
        }

        private string GetContainingLine()
        {
            int from = start;
            {
                while (from > 0)
                {
                    if (Content.Text[from - 1] == '\n')
                        break;
                    from--;
                }
            }

            int to = start;
            {
                while (to + 1 < end)
                {
                    if (Content.Text[to + 1] == '\n')
                        break;
                    to++;
                }
            }
            return Content.Text.Substring(from, to - from);
        }
    }
}
