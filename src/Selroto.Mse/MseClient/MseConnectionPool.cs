/*
 * Keeps at most one MseConnection per host key and creates it on first request, with a null or
 * empty host treated as "localhost". New connections are built from whichever constructor argument
 * the pool was given: a dispatcher, else the IPlainTalk protocol, else neither. When a protocol is
 * given, the same instance is passed to every connection the pool creates.
 */
using System.Collections.Generic;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Utilities.General;


namespace Selroto.Mse.MseClient
{
	/// <summary>
	///   Handles MSE connections by host.
	/// </summary>
	/// <remarks>
	///   This class makes sure that we use only one MseConnection object per host.
	/// </remarks>
	public class MseConnectionPool
	{
		/// <summary>
		/// Uses the default string comparer, so host keys are case-sensitive.
		/// </summary>
		readonly Dictionary<string, MseConnection> hostToMse = new Dictionary<string, MseConnection>();
		readonly IPortableDispatcher portableDispatcher;
		readonly IPlainTalk connectionProtocol;

		public MseConnectionPool()
		{
			portableDispatcher = null;
			connectionProtocol = null;
		}

		public MseConnectionPool(IPlainTalk protocol)
		{
			portableDispatcher = null;
			connectionProtocol = protocol;
		}

		public MseConnectionPool(IPortableDispatcher dispatcher)
		{
			portableDispatcher = dispatcher;
			connectionProtocol = null;
		}

		public int Count { get { return hostToMse.Count; } }

		public IPlainTalk Protocol { get { return connectionProtocol; } }

		public IPortableDispatcher Dispatcher { get { return portableDispatcher; } }

		/// <summary>
		/// Forgets all stored connections; later requests create new ones.
		/// </summary>
		public void Clear()
		{
			hostToMse.Clear();
		}

		public bool TryGetExistingMseConnection(string host, out MseConnection connection)
		{
			if (string.IsNullOrEmpty(host))
				host = "localhost";

			return hostToMse.TryGetValue(host, out connection);
		}

		public MseConnection GetMseConnection(string host)
		{
			if (string.IsNullOrEmpty(host))
				host = "localhost";

			MseConnection connection;
			if (TryGetExistingMseConnection(host, out connection))
				return connection;

			// Stored under the normalized host, so later lookups for the same host return this
			// instance.
			hostToMse[host] = CreateMseConnection();
			return hostToMse[host];
		}

		MseConnection CreateMseConnection()
		{
			// A dispatcher takes precedence over a protocol, and neither being set falls back to
			// the parameterless constructor.
			if (portableDispatcher != null)
				return new MseConnection(portableDispatcher);

			if (connectionProtocol != null)
				return new MseConnection(connectionProtocol);

			return new MseConnection();
		}
	}
}
