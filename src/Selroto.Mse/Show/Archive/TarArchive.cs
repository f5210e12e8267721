/*
 * Walks a tar stream's 512-byte headers once, building a list of entries that record where each
 * file's data lies, without copying any data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Selroto.Mse.Show.Archive
{
    /// <summary>
    /// Tar Archive Format: http://en.wikipedia.org/wiki/Tar_%28file_format%29.
    /// </summary>
    public class TarArchive
    {
        public TarArchive(System.IO.Stream stream)
        {
            List = new List<TarFile>();

            long offset = 0;
            bool valid = true;

            while (valid)
            {
                stream.Position = offset;

                var data = new byte[512];
                // A stream ending before the terminating empty block is rejected.
                if (stream.Read(data, 0, 512) == 0)
                {
                    throw new ArgumentException("Invalid archive file");
                }

                // End of archive.
                if (data[0] == 0)
                {
                    break;
                }

                valid = false;
                // The name is the bytes before the first zero in the 100-byte name field; with no
                // zero there, valid stays false and the constructor throws.
                for (int i = 0; i < 100; i++)
                {
                    if (data[i] == 0)
                    {
                        var name = Encoding.UTF8.GetString(data, 0, i).Trim();
                        // The size field is 12 octal ASCII characters at byte 124, padded with
                        // zeros or spaces.
                        var length = Convert.ToInt64(Encoding.ASCII.GetString(data, 124, 12).Trim(new char[] { '\0', ' ' }), 8);
                        if (length < 0 || length > int.MaxValue || length > stream.Length - (offset + 512))
                        {
                            throw new ArgumentException("Invalid archive file");
                        }

                        List.Add(new TarFile(stream, name, offset + 512, length));
                        // Skips the header plus data padded to whole blocks: length 700 advances
                        // 1536, length 1024 advances 1536, length 0 advances 512.
                        offset += (length % 512 == 0) ?
                                   length + 512 :
                                   ((length / 512) * 512) + 1024;

                        valid = true;
                        break;
                    }
                }
            }

            if (!valid)
            {
                throw new ArgumentException("Invalid archive file");
            }
        }

        public List<TarFile> List { get; private set; }

        /// <summary>
        /// Returns the first entry whose name matches exactly, or null when none does.
        /// </summary>
        public TarFile this[string fileNameInArchive]
        {
            get
            {
                return List.Find(f => f.Name == fileNameInArchive);
            }
        }
    }
}
