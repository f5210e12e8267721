/*
 * Appends log entries to one file under the common log directory and, once the file reaches its
 * size limit, moves it to a ".old" companion and starts a new file. Each entry is flushed through
 * the writer and the write-through stream as it is handled. The size check runs before every
 * write, so the file can pass the limit by at most one entry.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Selroto.Utilities.Logging
{
    public class CyclingFileHandler : ILogHandler, IDisposable
    {
        readonly ulong thresholdKBytes;

        bool disposed = false;
        FileStream fs = null;
        StreamWriter sw = null;

        public CyclingFileHandler(string logFile, ulong thresholdKBytes)
        {
            if (thresholdKBytes < 1)
            {
                throw new Exception("Logs files of size 0 are useless.");
            }

            this.thresholdKBytes = thresholdKBytes;

            FilePath = Path.GetFullPath(Path.Combine(Util.CommonLogPath(), logFile));
            
            OpenLogFile();
            // The file is opened for append, so the stream position starts at its existing length;
            // checking here moves an already oversized file aside at once.
            PossiblyRollover();
        }

        public string FilePath { get; private set; }

        void IDisposable.Dispose()
        {
            if (disposed) { return; }
            disposed = true;
            sw.Close();
            fs.Close();
        }

        void ILogHandler.Handle(ILogEntry e)
        {
            if (disposed) { return; }

            PossiblyRollover();
            sw.WriteLine(e.ToString());
            sw.Flush();
            fs.Flush();
        }

        private void OpenLogFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

            var sec = new FileSecurity();
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            sec.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
            fs = new FileStream(FilePath, FileMode.Append, FileSystemRights.Write, FileShare.Read, 4096, FileOptions.WriteThrough, sec);
            sw = new StreamWriter(fs, Encoding.UTF8);
        }

        private void PossiblyRollover()
        {
            // The limit is in kilobytes: with thresholdKBytes 2, the file rolls over once its
            // position reaches 2048 bytes.
            if ((ulong)fs.Position < thresholdKBytes * 1024)
            {
                return;
            }
            sw.Close();
            fs.Close();
            string rolloverFile = FilePath + ".old";
            // Only one older generation is kept, so an existing .old file is deleted to let
            // File.Move take its name.
            if (File.Exists(rolloverFile))
            {
                File.Delete(rolloverFile);
            }
            File.Move(FilePath, rolloverFile);
            OpenLogFile();
        }
    }
}
