/*
 * Wraps one asynchronous web request and reads its whole body into a DownloadResult exactly once.
 * Whichever comes first does the work: the completion callback or a GetResult call that blocks on
 * EndGetResponse. resultLock guards the finished flag, the stored result or error, and the cancel
 * flag, so the response is processed only once. After completion the listener is notified on the
 * synchronization context captured at construction, or directly when none was current. Cancel
 * suppresses that notification.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Selroto.Web.Interop
{
    internal class AsyncDownloadOperation : IAsyncDownloadOperation
    {
        private readonly WebRequest webRequest;
        private readonly IAsyncDownloadCallbackListener callbackListener;
        /// <summary>
        /// Set from BeginGetResponse and then overwritten by AsyncCallback with its own argument.
        /// </summary>
        private IAsyncResult asyncResult;
        private readonly SynchronizationContext synchronizationContext;
        private readonly object resultLock;

        private bool downloadFinished;
        private bool operationCancelled;
        private Exception downloadError;
        private DownloadResult downloadResult;

        public AsyncDownloadOperation(WebRequest webRequest, IAsyncDownloadCallbackListener callbackListener)
        {
            this.webRequest = webRequest;
            this.callbackListener = callbackListener;
            synchronizationContext = SynchronizationContext.Current;
            resultLock = new object();

            // The request starts in the constructor. If it completes synchronously, the callback
            // can run before this assignment, which is why AsyncCallback stores the IAsyncResult
            // it is given before ending the request.
            asyncResult = this.webRequest.BeginGetResponse(AsyncCallback, null);
        }

        public void Cancel()
        {
            lock (resultLock)
            {
                operationCancelled = true;
                // Abort makes a pending or later EndGetResponse throw WebException, which
                // GetAndProcessResponse stores as the download error.
                webRequest.Abort();
            }
        }

        public IDownloadResult GetResult()
        {
            // Called before completion, this ends the request on the calling thread and blocks
            // while holding the lock. The later callback then finds downloadFinished set and skips
            // processing.
            lock (resultLock)
            {
                if (!downloadFinished)
                {
                    GetAndProcessResponse();
                }

                if (downloadError != null)
                {
                    // The stored error is rethrown on every call, since the response is never read
                    // again.
                    throw downloadError;
                }

                return downloadResult;
            }
        }

        private static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0; a 40 KB body takes at least three reads
            // (16, 16, 8 KB).
            var buffer = new byte[16*1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        private void GetAndProcessResponse()
        {
            // Set before ending the request so the response is ended at most once, even when this
            // attempt throws.
            downloadFinished = true;
            try
            {
                using (var webResponse = webRequest.EndGetResponse(asyncResult))
                {
                    using (var responseStream = webResponse.GetResponseStream())
                    {
                        downloadResult = new DownloadResult();
                        downloadResult.Uri = webRequest.RequestUri.ToString();
                        downloadResult.Result = ReadFully(responseStream);
                    }
                }
            }
            catch (WebException exception)
            {
                downloadError = exception;
            }
            catch (IOException exception)
            {
                downloadError = exception;
            }
        }

        private void AsyncCallback(IAsyncResult asyncResult)
        {
            lock (resultLock)
            {
                this.asyncResult = asyncResult;
                if (!downloadFinished)
                {
                    GetAndProcessResponse();
                }

                // A cancelled operation still has its response processed above but never notifies
                // the listener.
                if (operationCancelled)
                {
                    return;
                }
            }

            if (callbackListener != null)
            {
                if (synchronizationContext != null)
                {
                    synchronizationContext.Post(delegate
                    {
                        // Cancel can run between posting and execution, so the flag is checked
                        // again on the context's thread.
                        lock (resultLock)
                        {
                            if (operationCancelled)
                            {
                                return;
                            }
                        }

                        // The listener is called outside the lock. Its usual GetResult call
                        // returns the stored result without touching the network.
                        callbackListener.OnDownloadFinished(this);
                    }, null);
                }
                else
                {
                    // With no captured context, the listener runs on the thread that completed the
                    // request.
                    callbackListener.OnDownloadFinished(this);
                }
            }
        }
    }
}
