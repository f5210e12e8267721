using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.Web
{
    /// <summary>
    /// Provides extension methods to the System.Net.WebRequest class.
    /// </summary>
    public static class WebRequestExtensions
    {
        /// <summary>
        /// Provides an awaitable task wrapping the BeginGetResponse and EndGetResponse APM methods on the WebRequest.
        /// </summary>
        /// <param name="request">The WebRequest for which to get the reponse.</param>
        public static Task<WebResponse> GetResponseAsync(this WebRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Errors from the request, including the WebException raised for non-success statuses,
            // surface as a faulted task.
            return Task.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null);
        }

        /// <summary>
        /// Provides an awaitable task wrapping the BeginGetResponse and EndGetResponse APM methods on the WebRequest
        /// which may be cancelled. Calling cancellationTask.Cancel() will result in the task being set to Cancelled state
        /// and the paren WebRequest being aborted in a manner that it's incoming response will be closed.
        /// </summary>
        /// <param name="request">The WebRequest for which to get the reponse.</param>
        /// <param name="cancellationToken">A CancellationToken controlling the cancellation of the task.</param>
        public static Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken cancellationToken)
        {
            // WebRequest has its own GetResponseAsync instance method, and instance methods take
            // precedence over extension methods, so this call binds to that one.
            var parentTask = request.GetResponseAsync();

            var cancellationTask = new TaskCompletionSource<HttpWebResponse>();

            // Aborting makes the pending request finish, usually with a WebException, which the
            // continuation maps to cancellation. If the token is already cancelled, the abort
            // happens at once.
            cancellationToken.Register(request.Abort);

            // ExecuteSynchronously runs this mapping on the thread that completes the request,
            // with no second scheduling step.
            parentTask.ContinueWith(task =>
                {
                    // Cancellation is read once here, and that snapshot decides every outcome
                    // below.
                    bool IsCanceled = cancellationToken.IsCancellationRequested;

                    if (task.IsFaulted)
                    {
                        var e = task.Exception.InnerException;
                        if (IsCanceled && e is WebException)
                        {
                            // Need to close the response to prevent the server from considering our request active.
                            var response = (e as WebException).Response;
                            if (response != null)
                                response.Close();
                        }

                        // Only the errors an abort can produce count as cancellation. Any other
                        // fault is passed on even after cancellation was requested.
                        if (IsCanceled && (e is WebException || e is InvalidOperationException))
                        {
                            cancellationTask.SetCanceled();
                        }
                        else
                        {
                            cancellationTask.SetException(e);
                        }
                    }
                    else if (IsCanceled)
                    {
                        cancellationTask.SetCanceled();
                    }
                    else
                    {
                        cancellationTask.SetResult(task.Result as HttpWebResponse);
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);

            // This task completes only through the continuation above.
            return cancellationTask.Task;
        }
    }
}
