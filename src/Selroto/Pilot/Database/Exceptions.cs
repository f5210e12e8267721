/*
 * Declares two exception types with the three usual Exception constructors, internal so only this
 * assembly can raise them.
 */
using System;

namespace Selroto.Pilot.Database {
    class NotTestedException : Exception {
        internal NotTestedException() : base() { }
        internal NotTestedException(string message) : base(message) { }
        internal NotTestedException(string message, Exception inner) : base(message, inner) { }
    }

    class QueryFailsInException : Exception {
        internal QueryFailsInException() : base() { }
        internal QueryFailsInException(string message) : base(message) { }
        /// <summary>
        /// The inner exception stays reachable through InnerException.
        /// </summary>
        internal QueryFailsInException(string message, Exception inner) : base(message, inner) { }
    }
}
