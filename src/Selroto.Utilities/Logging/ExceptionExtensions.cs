using System;

namespace Selroto.Utilities.Logging
{
    /// <summary>
    /// Extension form of <see cref="Logger.ExceptionToMessage"/>.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Same text as <see cref="Logger.ExceptionToMessage"/>: the type and message, then every
        /// exception from inner to outer.
        /// </summary>
        public static string ExceptionToMessage(this Exception e)
        {
            return Logger.ExceptionToMessage(e);
        }
    }
}
