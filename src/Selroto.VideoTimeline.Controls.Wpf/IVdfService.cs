using System;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Selroto.Vdf;
using Selroto.Vdf.Modeling;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// VDF service operation status.
    /// </summary>
    public enum VdfServiceExceptionStatus
    {
        /// <summary>
        /// The default value.
        /// </summary>
        Others = 0,

        /// <summary>
        /// No payload found for the specified URI.
        /// </summary>
        PayloadDoesNotExist,

        /// <summary>
        /// Payload does not exists anymore. This happens when payload is expired, and it's no longer avaialble.
        /// </summary>
        PayloadNoLongerExist,

        /// <summary>
        /// Failed to load payload. Tiimeout.
        /// </summary>
        PayloadLoadingTimeout,

        /// <summary>
        /// No model found for the specified URI.
        /// </summary>
        ModelDoesNotExist,
    }

    /// <summary>
    /// Both tasks may finish with null. Failures are described by VdfServiceExceptionStatus.
    /// </summary>
    public interface IVdfService
    {
        [NotNull]
        [ItemCanBeNull]
        Task<Payload> GetPayloadAsync([NotNull] Uri uri, CancellationToken cancellationToken);

        [NotNull]
        [ItemCanBeNull]
        Task<Model> GetModelAsync([NotNull] Uri uri, CancellationToken cancellationToken);
    }
}
