/*
 * Provides COM-facing HTTP helpers: per-prefix credential registration, a blocking download
 * through WebClient, and asynchronous downloads through AsyncDownloadOperation. The constructor
 * adds its certificate validator to the process-wide ServicePointManager callback, and Dispose
 * removes it again. While the validator is registered, a certificate with policy errors passes
 * only when AcceptAllInvalidServerCertificates is true. uriToAuth keeps one registered request
 * creator per normalized prefix, so repeated calls for a prefix only replace its credentials.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Selroto.Utilities.Logging;
using Selroto.Web.Authentication;
using Selroto.Web.Utilities;

namespace Selroto.Web.Interop
{
    public class DotNetWebGuestModule : IDotNetWebGuestModule, IDisposable
    {
        /// <summary>
        /// Keys are prefixes with the query removed, as produced in UpdateUriAuthentication.
        /// </summary>
        private readonly Dictionary<string, AuthenticatingWebRequestCreate> uriToAuth =
            new Dictionary<string, AuthenticatingWebRequestCreate>();

        public DotNetWebGuestModule()
        {
            // Combining with an existing handler makes a multicast delegate, and the value
            // returned by the last handler in it is the one ServicePointManager uses.
            ServicePointManager.ServerCertificateValidationCallback =
                (ServicePointManager.ServerCertificateValidationCallback + OnServerCertificateValidationCallback);
        }

        public bool AcceptAllInvalidServerCertificates { get; set; }

        public void UpdateUriAuthentication(string uriPrefix, string username, string password)
        {
            try
            {
                AuthenticatingWebRequestCreate authenticatingWebRequestCreate;

                var networkCredential = new NetworkCredential(username, password);

                uriPrefix = new UriBuilder(uriPrefix) {Query = string.Empty}.Uri.ToString();
                if (uriToAuth.TryGetValue(uriPrefix, out authenticatingWebRequestCreate))
                {
                    // An already registered prefix only gets its credentials swapped and is not
                    // registered a second time.
                    authenticatingWebRequestCreate.Credentials = networkCredential;
                }
                else
                {
                    authenticatingWebRequestCreate = WebRequestUtils.RegisterAuthenticatingWebRequestForPrefix(uriPrefix,
                                                                                                               networkCredential);
                    uriToAuth.Add(uriPrefix, authenticatingWebRequestCreate);
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(Logger.ExceptionToMessage(exception));
                throw;
            }
        }

        public IDownloadResult Download(string uri, bool useCache)
        {
            // Failures never throw out of this method: the message goes to ErrorMessage and Result
            // stays null.
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // false gives BypassCache, which forces a fetch from the server; true uses the
                // default cache policy.
                client.CachePolicy = new RequestCachePolicy(useCache ? RequestCacheLevel.Default : RequestCacheLevel.BypassCache);
                var result = new DownloadResult();
                try
                {
                    result.Result = client.DownloadData(uri);
                    // Records UTF-8 so that GetString on the result decodes with it.
                    result.Encoding = client.Encoding;
                }
                catch (Exception exception)
                {
                    result.ErrorMessage = exception.Message;
                }
                return result;
            }
        }

        public IAsyncDownloadOperation DownloadAsync(string uri, IAsyncDownloadCallbackListener callbackListener)
        {
            // WebRequest.Create throws for a malformed URI or an unsupported scheme before any
            // operation exists. The request itself starts inside the AsyncDownloadOperation
            // constructor.
            var webRequest = WebRequest.Create(uri);
            return new AsyncDownloadOperation(webRequest, callbackListener);
        }

        public void Dispose()
        {
            // Removing the same method from the same instance takes out only this module's
            // validator.
            ServicePointManager.ServerCertificateValidationCallback =
                (ServicePointManager.ServerCertificateValidationCallback - OnServerCertificateValidationCallback);
        }

        private bool OnServerCertificateValidationCallback(object obj, X509Certificate certificate, X509Chain chain,
                                                            SslPolicyErrors errors)
        {
            // Certificates with no policy errors always pass; any other certificate passes only
            // while the flag is set.
            return errors == SslPolicyErrors.None || AcceptAllInvalidServerCertificates;
        }
    }
}
