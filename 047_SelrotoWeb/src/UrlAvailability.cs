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

            // Only HTTP 200 yields true. A failed request completes as false instead of faulting
            // the task.
            return Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null)
                .ContinueWith(task => task.Exception == null && ((HttpWebResponse)task.Result).StatusCode == HttpStatusCode.OK);
        }
    }
}
