/*
 * Receives UDP datagrams one at a time and raises StatusChanged for each one that parses as a
 * ClipStatusMessage. Start opens the socket and arms the first receive, and each finished receive
 * parses its data and then arms the next. Stop closes the socket and clears the field. The
 * continuation re-arms only while that field is set, and a null or empty result ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio.Client {
	public class ClipStatusListener {
		private UdpClient udplistener;

		public event Action<ClipStatusMessage> StatusChanged;

		internal ClipStatusListener() {
		}
 
		/// <summary>
		/// Gives the address and port separated by a space. It reads the live socket, so it only
		/// works after Start.
		/// </summary>
		public string ListeningEndPointString {
			get {
				var endPoint = udplistener.Client.LocalEndPoint as IPEndPoint;
				return string.Format("{0} {1}", endPoint.Address, endPoint.Port);
			}
		}

		public void Start() {
			udplistener = new UdpClient(AddressFamily.InterNetwork);
			udplistener.Connect(System.Environment.MachineName.ToIpAddress(), 0);
			ListenForNextStatusMessage();
		}

		public void Stop() {
			udplistener.Close();
			udplistener = null;
		}

		private void ListenForNextStatusMessage() {
			var sender = new IPEndPoint(IPAddress.Any, 0);
			Task<byte[]>.Factory.FromAsync(
				udplistener.BeginReceive,
				ar => {
					try {
						// Any receive failure, including one caused by Stop closing the socket,
						// becomes null rather than a faulted task.
						return ((UdpClient)ar.AsyncState).EndReceive(ar, ref sender);
					} catch (Exception) {
						return null;
					}
				},
				udplistener)
				.ContinueWith(t => {
					if (t.IsFaulted) {
						AppLog.Exception(t.Exception);
					} else {
						// Null or empty data ends the loop without re-arming, so no further
						// messages arrive until Start is called again.
						if (t.Result.IsNullOrZeroLength()) {
							return;
						} else {
							ParseResponse(t.Result);
							if (udplistener != null) {
								ListenForNextStatusMessage();
							}
						}
					}
				});
		}

		private void ParseResponse(byte[] response) {
			// The last byte of each datagram is left out of the decoded text.
			string message = Encoding.UTF8.GetString(response, 0, response.Length - 1);
			ClipStatusMessage clipStatusMessage;
			// A message that fails to parse, or that arrives with no subscriber, is dropped
			// silently.
			if (StatusChanged != null && ClipStatusMessage.TryParse(message, out clipStatusMessage)) {
				StatusChanged(clipStatusMessage);
			}
		}
	}
}
