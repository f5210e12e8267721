using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Thrown by an <see cref="IVdfService"/> when a payload or model cannot be loaded.
    /// </summary>
    [Serializable]
    public class VdfServiceException : Exception
    {
        private readonly VdfServiceExceptionStatus status;

        public VdfServiceException(VdfServiceExceptionStatus status, string message, Exception innerException = null)
            : base(message, innerException)
        {
            this.status = status;
        }

        public VdfServiceExceptionStatus Status
        {
            get { return status; }
        }
    }
}
