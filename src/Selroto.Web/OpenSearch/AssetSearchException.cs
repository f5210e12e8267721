/*
 * A serializable exception that carries a message and, optionally, the exception that caused it.
 */
using System;
using System.Runtime.Serialization;

namespace Selroto.Web.OpenSearch
{
    [Serializable]
    public class AssetSearchException : Exception
    {
        public AssetSearchException(string message) : base(message)
        {
        }

        public AssetSearchException(string message, Exception exception) : base(message, exception)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, so the type can be serialized and restored.
        /// </summary>
        protected AssetSearchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
