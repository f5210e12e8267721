/*
 * An immutable reference to a run of a Content's text that builds the string only in ToString. As
 * a ValueOrigin, it lets a ResolvedValue point back to where its value was read.
 */
namespace Selroto.Data.Management
{
    public sealed class TextSpan : ValueOrigin
    {
        private readonly Content content;
        private readonly int length;
        private readonly int start;

        public TextSpan(Content content, int start, int length)
        {
            this.content = content;
            this.start = start;
            this.length = length;
        }

        public ResolvedValue<string> AsResolvedString()
        {
            return new ResolvedValue<string>(this.ToString(), this);
        }

        public override string ToString()
        {
            return content.Text.Substring(start, length);
        }
    }
}
