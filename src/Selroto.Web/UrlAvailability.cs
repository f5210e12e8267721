/*
 * Probes a URL and yields a task that ends true only for an HTTP 200 response.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Selroto.Web
{
    public class UrlAvailability
    {
        public static Task<bool> CheckUrlAvailability(Uri url, int timeOut)
        {
            var request = WebRequest.Create(url);

            request.Timeout = timeOut;
            // Aborting after the delay bounds the asynchronous call, which request.Timeout does
            // not cover.
            Task.Delay(timeOut).ContinueWith(_ => request.Abort());

            return Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null)
                .ContinueWith(task =>
                {
                    // Failures, including the abort and error statuses, fault the task and become
                    // false.
                    if (task.Exception != null) return false;
                    using (var response = task.Result)
                        return ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK;
                });
        }
    }
}
