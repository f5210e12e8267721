/*
 * Exception carrying a response body and an HTTP status, both fixed at construction and read
 * through properties; this constructor passes no message to the base Exception.
 */
using System;
using System.Net;

namespace Selroto.Utilities.General
{
    public class UriGetterException : Exception
    {
        private readonly string response;
        private readonly HttpStatusCode status;

        public UriGetterException(string response, HttpStatusCode status)
        {
            this.response = response;
            this.status = status;
        }

        public string Response
        {
            get { return response; }
        }

        public HttpStatusCode Status
        {
            get { return status; }
        }
    }
}
