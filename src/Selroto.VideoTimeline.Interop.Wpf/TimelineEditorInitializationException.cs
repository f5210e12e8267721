/*
 * Exception for a failed timeline editor initialization that can carry a second message meant for
 * display; every constructor chains into the three-argument one, which alone stores that message.
 */
using System;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    [Serializable]
    public class TimelineEditorInitializationException : Exception
    {
        internal const string StandardMessage = "Initialization of the timeline editor failed.";
        private readonly string formattedMessageForUI;

        /// <summary>
        /// Uses StandardMessage, so Message is never empty when no text is given.
        /// </summary>
        public TimelineEditorInitializationException()
            : this(StandardMessage)
        {
        }

        public TimelineEditorInitializationException(string message)
            : this(message, null)
        {
        }

        public TimelineEditorInitializationException(string message, Exception innerException)
            : this(message, null, innerException)
        {
        }

        public TimelineEditorInitializationException(string message, string formattedMessageForUI, Exception innerException)
            : base(message, innerException)
        {
            this.formattedMessageForUI = formattedMessageForUI;
        }

        /// <summary>
        /// Null unless the three-argument constructor received a value.
        /// </summary>
        public string FormattedMessageForUI { get { return formattedMessageForUI; } }
    }
}
