/*
 * Thrown by GetSearchUri when a required parameter has no value; Parameter carries that
 * parameter's name.
 */
using System;

namespace Selroto.Web.OpenSearch
{
    public class ParameterValueMissingException : Exception
    {
        public ParameterValueMissingException(string message, string parameter)
            : base(message)
        {
            Parameter = parameter;
        }
        public String Parameter { get; private set; }
    }
}
