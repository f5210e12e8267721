using System;
using System.Reactive;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Abstraction for a payload editor that can load a payload and its model,
    /// and give the current state of both.
    /// </summary>
    public interface IPayloadEditor
    {
        /// <summary>
        /// The payload in its current state that this instance represents.
        /// </summary>
        Payload Value { get; }

        /// <summary>
        /// A notification that will be raised whenever there has been a change to the
        /// payload that has resulted in a new <see cref="Value"/>.
        /// </summary>
        event EventHandler Modified;

        /// <summary>
        /// Loads the specified <paramref name="payloadUri"/> and refreshes this
        /// instance's <see cref="Value"/>.
        /// </summary>
        /// <param name="payloadUri">The URI of the payload to load.</param>
        /// <returns>A say-nothing observable based on the backing HTTP request.</returns>
        IObservable<Unit> LoadPayload(Uri payloadUri);

        /// <summary>
        /// Refreshes this instance's <see cref="Value"/> with the specified
        /// <paramref name="content"/>, without any further network requests.
        /// </summary>
        /// <param name="content">The content of the new payload to present.</param>
        /// <returns>A say-nothing observable.</returns>
        IObservable<Unit> ReadContent(Payload content);
    }
}
