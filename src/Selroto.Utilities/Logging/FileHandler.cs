/*
 * Writes log entries to a per-process file whose name combines an optional prefix, the executable
 * name, the start time, the process id and the app domain id. The constructor only fixes the name
 * and makes sure the directory exists. The file itself is created, replacing any same-named file,
 * when the first entry is handled. All stream use goes through one lock, which lets ReadBackFile
 * close the stream, read the file back and reopen it between writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Logging
{
    public class FileHandler : ILogHandler, IDisposable
    {
        private object fileStreamLock = new object();
        private bool disposed;
        private FileStream fileStream;
        private StreamWriter writer;

        public FileHandler()
            : this(string.Empty)
        {
        }

        public FileHandler(string prepend)
        {
            disposed = false;
            string path = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);

            string logPath = Util.CommonLogPath();
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            string dateTime = DateTime.Now.ToString("s").Replace(":", string.Empty);
            int processId = Process.GetCurrentProcess().Id;
            int domainId = AppDomain.CurrentDomain.Id;
            // Example: prefix "x-", executable app.exe, process 1234 in domain 1 gives
            // "x-app-<stamp>-(1234.1).log". The stamp is the sortable "s" date-time with its
            // colons removed so it is legal in a file name.
            FileName = Path.Combine(logPath, $"{prepend}{path}-{dateTime}-({processId}.{domainId}).log");
        }

        public string FileName { get; private set; }

        /// <summary>
        /// Returns empty before anything has been written. The finally block reopens the file in
        /// Append mode even when reading fails, so later entries continue after the existing text.
        /// </summary>
        public string ReadBackFile()
        {
            lock (fileStreamLock)
            {
                if (fileStream == null)
                {
                    return string.Empty;
                }
                fileStream.Close();
                FileStream stream = null;
                try
                {
                    stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                    return new StreamReader(stream, true).ReadToEnd();
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    fileStream = new FileStream(FileName, FileMode.Append, FileAccess.Write);
                    writer = new StreamWriter(fileStream, Encoding.UTF8);
                }
            }
        }

        void ILogHandler.Handle(ILogEntry e)
        {
            if (disposed)
            {
                return;
            }
            lock (fileStreamLock)
            {
                // The first handled entry opens the file with FileMode.Create, and FileShare.Read
                // lets other readers open it while it is being written.
                if (fileStream == null)
                {
                    fileStream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    writer = new StreamWriter(fileStream, Encoding.UTF8);
                }
                writer.WriteLine(e.ToString());
                writer.Flush();
                fileStream.Flush();
            }
        }

        void IDisposable.Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            // Streams exist only if an entry was written; after disposal, Handle returns without
            // writing.
            if (fileStream != null)
            {
                writer.Dispose();
                fileStream.Close();
                fileStream.Dispose();
            }
        }
    }
}
