/*
 * Runs a stream as a message channel with separate write and read queues (TaskChain instances),
 * both seeded with the task that resolves the stream and wraps it in a PushBackReadStream. Sends
 * queue raw writes on the write chain and receives queue IMessageReader calls on the read chain.
 * Any failure except ErrorResponseException faults both chains. Disposing completes both chains
 * and closes the streams once both have finished.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    public class MessageChannel : IDisposable
    {
        private readonly TaskChain readChain;
        private readonly Object sendAndReceiveLock = new Object();
        private readonly CancellationToken token;
        private readonly TaskChain writeChain;
        private Boolean disposed;
        /// <summary>
        /// Assigned only when the stream task finishes, so it is null until then.
        /// </summary>
        private PushBackReadStream readStream;
        private Stream stream;

        public MessageChannel(Stream stream, CancellationToken cancellationToken)
            : this(Task.FromResult(stream), cancellationToken)
        {
        }

        public MessageChannel(Task<Stream> streamTask, CancellationToken cancellationToken)
        {
            if (streamTask == null)
            {
                throw new ArgumentNullException("streamTask");
            }
            token = cancellationToken;
            // The same task seeds both chains, and the queued lambdas read stream and readStream,
            // which are only assigned once this task finishes.
            var makeTask = MakeReadStreamAsync(streamTask);
            writeChain = new TaskChain(makeTask);
            readChain = new TaskChain(makeTask);
        }

        ~MessageChannel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal instead of returning the chains'
        /// completion.
        /// </summary>
        public Task Completion
        {
            get
            {
                ThrowIfDisposed();
                return Task.WhenAll(writeChain.Completion, readChain.Completion);
            }
        }

        public void Complete()
        {
            ThrowIfDisposed();
            readChain.Complete();
            writeChain.Complete();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task<T> ReceiveMessageAsync<T>(IMessageReader<T> reader)
        {
            ThrowIfDisposed();
            try
            {
                OperationStarted();
                // Unwrap yields the reader's own task, so an error response fails only this call.
                return await readChain.EnqueueAction(() => ReceiveMessageOrErrorResponse(reader)).Unwrap()
                    .ConfigureAwait(false);
            }
            catch (ErrorResponseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Fault(ex);
                throw;
            }
            finally
            {
                OperationStopped();
            }
        }

        public async Task SendRawAsync(Byte[] data)
        {
            ThrowIfDisposed();
            try
            {
                OperationStarted();
                await writeChain.EnqueueAction(() => stream.WriteAsync(data, 0, data.Length, token)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Fault(ex);
                throw;
            }
            finally
            {
                OperationStopped();
            }
        }

        public async Task<T> SendRawAndReceiveMessageAsync<T>(Byte[] data, IMessageReader<T> reader)
        {
            ThrowIfDisposed();
            Task<T> receiveTask;
            Task t;
            // The lock makes each caller's send and receive enqueue as a pair, so concurrent
            // callers cannot interleave them and take each other's replies; both async methods
            // reach EnqueueAction synchronously, before their first await, so both enqueues happen
            // inside the lock.
            lock (sendAndReceiveLock)
            {
                t = SendRawAsync(data);
                receiveTask = ReceiveMessageAsync(reader);
            }
            await Task.WhenAll(t, receiveTask).ConfigureAwait(false);
            return receiveTask.Result;
        }

        protected virtual void OperationStarted()
        {
        }

        protected virtual void OperationStopped()
        {
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "See comment by jdo below.")]
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            // On the finalizer path, other managed objects may already be finalized, so only the
            // flag is set.
            if (!disposing)
            {
                return;
            }

            writeChain.Complete();
            readChain.Complete();

            // The streams are closed only after both chains finish, so queued reads and writes are
            // not cut off; stream is still null if the stream task never completed.
            Task.WhenAll(readChain.Completion, writeChain.Completion).ContinueWith(t =>
            {
                if (stream == null)
                {
                    return;
                }
                stream.Close();
                readStream?.Close();
            });
        }

        private async Task MakeReadStreamAsync(Task<Stream> streamTask)
        {
            var s = await streamTask.ConfigureAwait(false);
            stream = s;
            readStream = new PushBackReadStream(stream, true);
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        private void Fault(Exception ex)
        {
            writeChain.Fault(ex);
            readChain.Fault(ex);
        }

        /// <summary>
        /// An ErrorResponseException is returned inside a faulted inner task, so the chain's own
        /// step succeeds while the caller still sees the exception.
        /// </summary>
        private async Task<Task<T>> ReceiveMessageOrErrorResponse<T>(IMessageReader<T> reader)
        {
            try
            {
                var innerTask = reader.ReadFromAsync(readStream, token);
                await innerTask.ConfigureAwait(false);
                return innerTask;
            }
            catch (ErrorResponseException e)
            {
                var tcs = new TaskCompletionSource<T>();
                tcs.SetException(e);
                return tcs.Task;
            }
        }
    }
}
