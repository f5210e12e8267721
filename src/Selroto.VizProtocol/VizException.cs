/*
 * Exception for failed Viz requests that can carry the offending VizMessage; Response stays null
 * when only a message is given.
 */
using System;

namespace Selroto.VizProtocol
{
    public class VizException : ErrorResponseException
    {
        public VizException(string message)
            : this(message, null, null)
        {
        }

        public VizException(string message, VizMessage response)
            : this(message, response, null)
        {
        }

        public VizException(string message, VizMessage response, System.Exception inner)
            : base(message, inner)
        {
            Response = response;
        }

        public VizMessage Response { get; private set; }
    }
}
