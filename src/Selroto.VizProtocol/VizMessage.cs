using System.IO;
using System.Text;

namespace Selroto.VizProtocol
{
    /// <summary>
    /// A response from the Viz Engine.
    /// </summary>
    public class VizMessage
    {
        /// <summary>
        /// Creates a new Viz response.
        /// </summary>
        /// <param name="identifier">The id of the command being responded to.</param>
        /// <param name="content">The full content of the response.</param>
        public VizMessage(string identifier, string content)
        {
            this.Identifier = identifier;
            this.Content = content;
        }
        public string Identifier { get; }
        public string Content { get; }

        /// <summary>
        /// Engine messages end in a zero terminator, the same delimiter the reader stops at.
        /// </summary>
        public string ToNullTerminatedString()
        {
            return ToString() + "\0";
        }

        /// <summary>
        /// The id and content joined by one space, e.g. "7 hello"; a null part becomes empty.
        /// </summary>
        public override string ToString()
        {
            return Identifier + " " + Content;
        }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(ToNullTerminatedString());
        }

        /// <summary>
        /// Writes synchronously, in UTF-8, with the trailing zero.
        /// </summary>
        public void WriteTo(Stream stream)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException("stream");
            }

            var msg = ToNullTerminatedString();
            var buffer = System.Text.Encoding.UTF8.GetBytes(msg);
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
