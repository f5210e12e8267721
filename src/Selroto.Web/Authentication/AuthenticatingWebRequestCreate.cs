/*
 * Builds web requests that share one set of credentials and one cookie container, so requests made
 * through the same instance reuse cookies. Each request is marked to pre-authenticate and is
 * passed to CreatedEvent subscribers before it is returned.
 */
using System;
using System.Net;

namespace Selroto.Web.Authentication
{
    public class AuthenticatingWebRequestCreate : IWebRequestCreate
    {
        public AuthenticatingWebRequestCreate(string userName, string password)
        {
            Credentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Leaves the credentials null, so requests created before Credentials is set carry none.
        /// </summary>
        public AuthenticatingWebRequestCreate()
        {
        }

        public ICredentials Credentials
        {
            get { return credentials; }
            set
            {
                if (Equals(credentials, value))
                {
                    return;
                }
                credentials = value;
                // A fresh container drops cookies gathered under the previous credentials;
                // assigning an equal value returns early and keeps them.
                cookies = new CookieContainer();
            }
        }

        private ICredentials credentials;
        private CookieContainer cookies = new CookieContainer();

        public event Action<IWebRequestCreate, WebRequest> CreatedEvent;

        public WebRequest Create(Uri uri)
        {
            var webRequest = WebRequest.CreateDefault(uri);
            webRequest.Credentials = credentials;
            webRequest.PreAuthenticate = true;
            var httpWebRequest = webRequest as HttpWebRequest;
            if (httpWebRequest != null)
            {
                // Only HTTP requests can hold a cookie container, so requests for other schemes
                // get credentials but no cookies.
                httpWebRequest.CookieContainer = cookies;
            }
            InvokeCreatedEvent(webRequest);
            return webRequest;
        }

        private void InvokeCreatedEvent(WebRequest webRequest)
        {
            // Copying to a local first means a handler removed between the check and the call
            // cannot cause a null invocation.
            Action<IWebRequestCreate, WebRequest> createdEvent = CreatedEvent;
            if (createdEvent != null)
            {
                createdEvent(this, webRequest);
            }
        }
    }
}
