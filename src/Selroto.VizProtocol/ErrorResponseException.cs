/*
 * Exception type that the message reading code treats as an error response from the other side,
 * not as a broken channel.
 */
using System;

namespace Selroto.VizProtocol
{
    [Serializable]
    public class ErrorResponseException : Exception
    {
        protected ErrorResponseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
