using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Carries the message of an internal player error, after which the component should be
    /// reloaded.
    /// </summary>
    public class InternalErrorEventArgs : EventArgs
    {
        private readonly string errorMessage;

        public InternalErrorEventArgs(string errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }
    }
}
