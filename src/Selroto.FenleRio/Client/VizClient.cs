using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Utilities.Logging;
using Selroto.Threading.Tasks;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client
{
	public class VizClient : IVizClient
	{
		private Socket internalSocket;
		private NetworkStream socketStream;
		private TaskStream socketTaskStream;
		private Task<IVizResponse> lastReadTask;
		private RewindableByteReader reader;
		private bool isDisposed;


		private readonly ParserMap<IRequestParser> requestParsers = new ParserMap<IRequestParser>();
		private readonly ParserMap<IResponseParser> responseParsers = new ParserMap<IResponseParser>();
		private readonly object sendLock = new object();
		private long commandCount = 1;
		private Encoding encoding = Encoding.UTF8;
		private IVizState state;


		public VizClient()
		{
			CreateInternalSocket();
		}

		private void CreateInternalSocket()
		{
			// Clearing the task stream keeps Connected false until OnConnect builds a new one.
			socketTaskStream = null;
			if (internalSocket != null)
			{
				internalSocket.Dispose();
			}
			internalSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			internalSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
		}

		private bool? oldIsConnected;

		public event ConnectionStatusHandler ConnectionStatusChanged;

		/// <summary>
		/// Read only property that checks if this client is connected to a remote host.
		/// </summary>
		public bool Connected
		{
			get
			{
				// Being connected also requires the stream created in OnConnect, not just a
				// connected socket.
				return internalSocket != null && internalSocket.Connected && socketTaskStream != null;
			}
		}

		/// <summary>
		/// Encoding used when converting Requests and Responses. Default UTF-8.
		/// </summary>
		public Encoding Encoding
		{
			get { return encoding; }
			set { encoding = value; }
		}

		/// <summary>
		/// The current state of the connected host
		/// </summary>
		public IVizState State
		{
			get { return state ?? (state = new VizState()); }
			set { state = value; }
		}

		public void FireConnectionStatusChanged(bool newStatus)
		{
			if (ConnectionStatusChanged == null) { return; }
			// The event fires only on a change. Since oldIsConnected starts as null, the first
			// report always fires. With no subscriber, nothing is recorded.
			if (newStatus != oldIsConnected)
			{
				oldIsConnected = newStatus;
				ConnectionStatusChanged(newStatus);
			}
		}

		/// <summary>
		/// Connects to the specified remote host on the specified port, using default ports. Establishes a Tcp connection, after which calls the protocol specific method to authenticate the connection.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The socket has been disposed.</exception>
		/// <param name="host">The host-name or the ip-number of the remote host.</param>
		/// <param name="port">The TCP port number of the remote host. Default is 6100</param>
		public Task Connect(string host = "localhost", int port = 6100)
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException("VizClient", "This VizClient object has been disposed and should not be re-used.");
			}
			// A socket that has already been bound by an earlier connect is replaced by a fresh
			// one.
			if (internalSocket.IsBound)
			{
				CreateInternalSocket();
			}
			// Connect with async task support!
			return Task.Factory.FromAsync<string, int>(internalSocket.BeginConnect, internalSocket.EndConnect, host, port, internalSocket).ContinueWith(connectTask =>
			{
				if (connectTask.IsFaulted || connectTask.IsCanceled)
				{
					OnFailedConnect(connectTask);
				}
				if (connectTask.IsFaulted)
				{
					// Too bad we need to throw out beyond the threadlimits here. Unfortunately there were some oopsies earlier...
					throw connectTask.Exception.InnerException;
				}
				OnConnect(connectTask);
			});
		}

		/// <summary>
		/// Queries the host. This is the direct communications channel with the host. Be careful what is waited for. If this is on the main thread, then the program will lock up
		/// and probably be forced to close from the host (Watchdog). Success is returned upon response. The query expects a response. 
		/// </summary>
		/// <param name="request"></param>
		/// <param name="waitForResponse">If true, the method will use the Thread.CurrentThread.BackgroundThread flag to check if Wait can be called. If it can be waited for, it will.</param>
		/// <exception cref="ObjectDisposedException">The socket has been disposed.</exception>
		/// <returns></returns>
		public Task<IVizResponse> Query(IVizRequest request, bool waitForResponse = true)
		{
			if (!Connected)
			{
				AppLog.Debug("We're not connected. Will not send the request.");
				// Throws a NotConnected SocketException when still disconnected.
				CheckConnected();
			}
			// One level of wrapping is removed, so the returned task faults with the original
			// exception instead of a nested AggregateException.
			return RealQuery(request, waitForResponse).ContinueWith(prevTask =>
			{
				if (prevTask.IsFaulted)
				{
					AppLog.Error("Query #{0} failed with Exception: {1}", request.Id, prevTask.Exception.InnerException.Message);
					CheckConnected();
					throw prevTask.Exception.InnerException;
				}
				if (prevTask.IsCanceled)
				{
					AppLog.Error("Query #{0} was cancelled.", request.Id);
					CheckConnected();
					throw new InvalidOperationException("Query got cancelled for some unknown reason.");
				}
				return prevTask.Result;
			});
		}

		/// <summary>
		/// Disconnects from the remote host
		/// </summary>
		public Task Disconnect()
		{
			// Use BeginDisconnect to allow us to call DisconnectComplete in the callback. 
			return Task.Factory.FromAsync<bool>(internalSocket.BeginDisconnect, internalSocket.EndDisconnect, false, internalSocket, TaskCreationOptions.None).ContinueWith(prevTask =>
			{
				FireConnectionStatusChanged(false);
			});
		}

		/// <summary>
		/// Adds a RequestParser to this connection. This should be the parser for the server type this instance is connected to.
		/// Only one parser per connection can be specified.
		/// </summary>
		/// <param name="parser"></param>
		public void RegisterRequestParser(IRequestParser parser)
		{
			requestParsers.Add(parser);
		}

		/// <summary>
		/// Adds a ResponseParser to this connection. This should be the parser for the server type this instance is connected to.
		/// Only one parser per connection can be specified.
		/// </summary>
		/// <param name="parser"></param>
		public void RegisterResponseParser(IResponseParser parser)
		{
			responseParsers.Add(parser);
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		protected virtual void Dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}

			// Raised directly, bypassing the change check in FireConnectionStatusChanged.
			if (ConnectionStatusChanged != null)
			{
				ConnectionStatusChanged(false);
			}

			if (internalSocket != null && disposing)
			{
				internalSocket.Dispose();
			}
			internalSocket = null;
			isDisposed = true;

		}

		private void OnConnect(Task connectTask)
		{
			internalSocket.NoDelay = true;
			// The stream does not own the socket, which is disposed separately.
			socketStream = new NetworkStream(internalSocket, false);
			socketTaskStream = new TaskStream(socketStream);
			reader = new RewindableByteReader(socketTaskStream);

			SetConnectedStatus(true);
		}

		private void OnFailedConnect(Task connectTask)
		{
			SetConnectedStatus(false);
		}

		private void SetConnectedStatus(bool value)
		{
			FireConnectionStatusChanged(value);
		}

		private IVizResponse WaitForResponse(IVizRequest request)
		{
			// This blocks on Wait, so it refuses to run on a foreground thread.
			if (!Thread.CurrentThread.IsBackground)
			{
				AppLog.Error("We are on the MAIN thread! I'm throwing an exception.");
				throw new Exception("We should not wait for a response on the main thread.");
			}
			var neededBytes = 0;
			IVizResponse response = null;
			var arraySegments = new List<ArraySegment<byte>>();
			var parser = responseParsers[request.ResponseType];
			do
			{
				try
				{
					var readerTask = reader.Read(131072);
					readerTask.Wait();
					var arraySegment = readerTask.Result;
					// A zero-length read means the remote end closed the connection.
					if (arraySegment.Count == 0)
					{
						// If no count is available at this point, the connection has been killed by Viz.
						FireConnectionStatusChanged(false);
						return null;
					}
					arraySegments.Add(arraySegment);
				}
				catch (Exception exception)
				{
					AppLog.Error("Reading from socket failed: " + (exception.InnerException ?? exception).Message);
					FireConnectionStatusChanged(false);
					return null;
				}

				var bytesRead = arraySegments.Select(a => a.Count).Sum();
				// A neededBytes of zero means the parser asked for no particular amount, so every
				// read is parsed. Otherwise parsing waits until the total buffered reaches it. For
				// example, if the parser asks for 200000 after a first read of 131072 bytes, at
				// least one more read is needed before the next parse.
				if (neededBytes == 0 || neededBytes <= bytesRead)
				{
					response = ReadAndParse(request, parser, arraySegments, out neededBytes);
					if (response != null)
					{
						if (parser.Type == QueryType.Text)
							AppLog.Debug("[viz] Response: {0} {1}", response.Id, ((VizResponse<string>)response).PayLoad);
						else
						{
							var res = response as VizResponse<Image.VizSnapshot>;
							if (res != null && res.PayLoad != null)
								AppLog.Debug("[viz] Response: {0} (Binary, {1} bytes).", response.Id, res.PayLoad.SnapshotSize);
						}

						// A lower positive id is a late reply to an earlier request. Its bytes are
						// dropped and reading continues. Ids of zero or below are accepted as the
						// answer to this request.
						if (response.Id > 0 && response.Id < request.Id)
						{
							AppLog.Warning(String.Format("Viz seems to have responded multiple times to the request id '{0}', we expected '{1}'. Skipping.", request.Id, response.Id));
							if (!String.IsNullOrEmpty(response.ErrorMessage))
							{
								AppLog.Info(response.ErrorMessage);
							}

							if (response is VizResponse<string>)
							{
								AppLog.Info((response as VizResponse<string>).PayLoad);
							}
							arraySegments.Clear();
							response = null;
						}
						else if (response.Id > request.Id)
						{
							// this exception classifies as a transport level error. Connection is left in an undefined state. 
							throw new QueryException(String.Format("This is not the response we are looking for. Expected id '{0}', but got '{1}'", request.Id, response.Id), QueryException.QueryProblem.OutOfSequence);
						}
					}
				}

			} while (response == null);
			arraySegments.Clear();
			return response;

		}

		private IVizResponse ReadAndParse(IVizRequest request, IResponseParser parser, IList<ArraySegment<byte>> arraySegments, out int neededBytes)
		{
			var buffer = VectoredIO.CombineBuffers(arraySegments);

			// The field is read instead of State so no VizState is created here. The version stays
			// null if no state was ever set.
			var vizVersion = state == null ? null : state.Version;
			var bytesParsed = 0;
			var response = parser.ParseResponse(request, buffer, 0, out bytesParsed, out neededBytes, encoding, vizVersion);

			// Bytes after the parsed response are pushed back into the reader so the next read
			// returns them first. For example, with 150 bytes buffered and 100 parsed, 50 are
			// rewound. When nothing was parsed, the segments stay in the list and are combined
			// again with the next read.
			if (bytesParsed > 0 && bytesParsed < buffer.Length)
			{
				//If a response is fired off after bytesParsed, this also needs parsing and need to be rewound to be combined with next response.
				reader.Rewind(buffer.Length - bytesParsed);
			}
			return response;
		}

		private Task<IVizResponse> RealQuery(IVizRequest request, bool waitForResponse)
		{
			// Requests are always encoded with the Text parser, whatever the response type.
			var requestParser = requestParsers[QueryType.Text];
			if (requestParser == null)
			{
				throw new InvalidOperationException("Cannot request " + QueryType.Text + " from this VizClient");
			}
			var responseParser = responseParsers[request.ResponseType];
			if (responseParser == null)
			{
				throw new InvalidOperationException("Cannot request " + request.ResponseType + " from this VizClient");
			}

			Task<IVizResponse> writeTask;
			lock (sendLock)
			{
				// The id is assigned and the bytes are written under the same lock, so ids rise in
				// the order commands reach the socket. Fire-and-forget requests get -1 and do not
				// use up a number.
				request.Id = waitForResponse ? commandCount++ : -1;
				var binaryData = requestParser.ParseRequest(request, encoding);
				AppLog.Debug("[viz] Command: {0} {1}", request.Id, request.Request);
				var fireAndForgetTask = Write(binaryData);
				if (!waitForResponse)
				{
					// Send a task, and return.
					writeTask = fireAndForgetTask.ContinueWith(t => (IVizResponse)null);
				}
				else
				{
					// Waiting queries are chained so each one reads only after the previous
					// waiting query's read has finished. Responses are therefore consumed in the
					// order the requests were written. Fire-and-forget requests never join this
					// chain.
					writeTask = lastReadTask == null ? fireAndForgetTask.ContinueWith(t => WaitForResponse(request)) : lastReadTask.ContinueWith(t => WaitForResponse(request));
					lastReadTask = writeTask;
				}
			}
			return writeTask;
		}

		private Task Write(byte[] byteData)
		{
			try
			{
				var task = socketTaskStream.Write(byteData);
				// This continuation runs only on a fault. The caller receives the write task
				// itself.
				task.ContinueWith(t =>
				{
					FireConnectionStatusChanged(false);
					AppLog.Error("Writing failed: " + t.Exception.Message);
				}, TaskContinuationOptions.OnlyOnFaulted);
				return task;
			}
			catch (Exception ex)
			{
				AppLog.Error("Failed to start Write task: " + ex.Message);
				CheckConnected();
				throw new QueryException("Unable to start write task: " + ex.Message, QueryException.QueryProblem.NoResponse);
			}

		}

		private void CheckConnected()
		{
			if (!Connected)
			{
				FireConnectionStatusChanged(false);
				throw new SocketException((int)SocketError.NotConnected);
			}
		}


	}
}
