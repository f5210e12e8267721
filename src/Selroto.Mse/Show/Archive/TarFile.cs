/*
 * Describes one tar entry as an offset and length inside the shared archive stream, read either
 * through a separate window stream or all at once into memory.
 */
using System.IO;
using System.Text;

namespace Selroto.Mse.Show.Archive
{
    public class TarFile
    {
        private readonly long offset;
        private readonly long length;
        private Stream archiveStream;

        public TarFile(Stream archiveStream, string filename, long offset, long length)
        {
            Name = filename;
            this.length = length;
            this.offset = offset;
            this.archiveStream = archiveStream;
        }

        public string Name { get; private set; }

        public Stream GetStream()
        {
            // Each call returns a new window with its own position.
            return new SubStream(archiveStream, offset, length);
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[length];
            // Moves the shared archive stream, so other readers of it must reposition before
            // reading.
            archiveStream.Position = offset;
            archiveStream.Read(bytes, 0, (int)length);
            return bytes;
        }

        public string GetString(Encoding encoding)
        {
            return encoding.GetString(GetBytes());
        }
    }
}
