using System;

namespace Selroto.Trio.Core
{
    /// <summary>
    /// Information about an import event
    /// This class does not contain full error information
    /// </summary>
    public class ImportEventArgs : EventArgs
    {
        /// <summary>
        /// Summary of import result
        /// </summary>
        public ImportStatus Status { get; set; }

        /// <summary>
        /// A single line of text describing the import status
        /// </summary>
        public string Message { get; set; }

    }
}
