/*
 * Turns Vdom operations such as get, insert, move, copy and set into commands and sends them over
 * an IPlainTalk transport, and turns the transport's incoming messages back into command replies
 * and Vdom change notifications. Commands issued while the socket is not connected are buffered in
 * call order and replayed when the transport reports Connected. Under the "peptalk" protocol each
 * sent command gets a rising numeric id and waits in a FIFO queue until a reply with a matching id
 * arrives. Messages whose id is "*" are events, which become VDomEventArgs pushed through the
 * listener tree. After a reconnect, every active listener path is fetched again, and the state
 * stays Refreshing until the reply for the last path arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Linq;

using Selroto.Collections;
using Selroto.Collections.Trees;

using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Mse.MseClient.XmlBindings;


namespace Selroto.Mse.MseClient.Model
{
	/// <summary>
	///   A component that is aware about MSE Vdom connections.
	/// </summary>
	public class MseConnectionModel : NotifyPropertyChangedBase, IMseConnectionModel
	{
		readonly IPlainTalk plainTalk;
		ConnectionState connectionState;
		/// <summary>
		/// The next id to hand out, which is also the number of commands sent so far. It counts
		/// only commands that were actually sent, not buffered ones.
		/// </summary>
		int commandId;
		/// <summary>
		/// Set when the transport reports Disconnected, so that the next Connected is handled as a
		/// reconnect that refreshes the active paths.
		/// </summary>
		bool connectionLost;


		public MseConnectionModel(IPortableDispatcher disp)
			: this(new PlainTalk(disp)) { }

		public MseConnectionModel()
			: this(new SyncPlainTalk()) { }

		/// <summary>
		/// The callback and the property handler are attached before the current state is read. If
		/// the transport is already connected, buffered work is then handled at once.
		/// connectionLost is reset afterwards because an initially disconnected transport would
		/// have set it, and the first real connect would then be treated as a reconnect.
		/// </summary>
		public MseConnectionModel(IPlainTalk plainTalk)
		{
			if (plainTalk != null)
			{
				this.plainTalk = plainTalk;
				plainTalk.Callback = CommandResponseCallback;
				plainTalk.PropertyChanged += PlainTalk_PropertyChanged;

				// ConnectionFailed is only forwarded from the concrete PlainTalk type, so other
				// IPlainTalk implementations never raise this model's ConnectionFailed.
				var cli = plainTalk as PlainTalk;
				if (cli != null)
				{
					cli.ConnectionFailed += PlainTalk_ConnectionFailed;
				}
				HandlePlainTalkConnectionState(plainTalk.ConnectionState);
				connectionLost = false;
			}
		}


		/// <summary>
		/// Commands issued while the socket is not connected, in call order. They are sent and the
		/// list is cleared when the state becomes Connected.
		/// </summary>
		readonly List<ICommand> commandsToSend = new List<ICommand>();
		/// <summary>
		/// Sent commands awaiting replies. Ids are assigned just before Enqueue, so the queue is
		/// always in ascending id order, which GetCommand depends on.
		/// </summary>
		readonly Queue<ICommand> commandsWaitingForResponse = new Queue<ICommand>();
		/// <summary>
		/// Caches one XmlBindingsInspector per receiver runtime type, so each type is inspected
		/// only once.
		/// </summary>
		readonly Dictionary<Type, XmlBindingsInspector> inspectedTypes = new Dictionary<Type, XmlBindingsInspector>();
		readonly ListenerTree.ListenerTree listenerTree = new ListenerTree.ListenerTree();

		public event EventHandler Finished;				// Asynchronous only
		public event EventHandler ConnectionFailed;		// Asynchronous only

		[Obsolete("This property will be removed. Use ConnectionState instead.")]
		public bool Connected { get { return connectionState == ConnectionState.Connected; } }
		public string ConnectedHost { get { return plainTalk.ConnectedHost; } }
		public bool AutoReconnect { get { return plainTalk.AutoReconnect; } set { plainTalk.AutoReconnect = value; } }
		public bool Synchronous { get { return plainTalk is SyncPlainTalk; } }

		public IPortableDispatcher Dispatcher { get { return plainTalk.Dispatcher; } }
		public ListenerTree.ListenerTree ListenerTree { get { return listenerTree; } }		// For optimizations
		public int BytesReceived { get { return plainTalk.BytesReceived; } set { plainTalk.BytesReceived = value; } }

		public bool PrettyPrint
		{
			set { plainTalk.PrettyPrint = value; }
			get { return plainTalk.PrettyPrint; }
		}

		public ConnectionState ConnectionState
		{
			get { return connectionState; }
			private set
			{
				connectionState = value;
				FirePropertyChanged("ConnectionState");
			}
		}

		public int CommandsSentCount { get { return commandId; } }

		public void Connect(string host)
		{
			// The host string is parsed into a URI, and only its Host and Port are passed on to
			// the transport.
			System.Uri uriCandidate = UriCreator.CreateMseqTcpUri(host);
			plainTalk.Connect(uriCandidate.Host, uriCandidate.Port);
		}

		public void Disconnect()
		{
			plainTalk.Disconnect();
		}

		/// <summary>
		/// Loads data from the specified path. If it is asynchronous, it connects the receiver to the specified path.
		/// If the path already exists, it assigns the latest value to the receiver.
		/// </summary>
		/// <param name="receiver">Object that will be notified about changes to path at the respective property</param>
		/// <param name="path">The absolute path to the Vdom element that should be synchronized with the receiver</param>
		public void LoadData(INotifyPropertyChanged receiver, string path)
		{
			LoadData(receiver, path, true);
		}

		public void LoadData(INotifyPropertyChanged receiver, string path, bool logInexistent)
		{
			// Each call creates its own ElementDispatcher around the receiver. That dispatcher
			// performs the fetch through this model.
			var xmlFetcher = new ElementDispatcher(receiver);
			xmlFetcher.LoadXml(path, this, logInexistent);
		}

		public void Move(string sourcePath, string targetParentPath, Where where, string existingChildPath)
		{
			if (string.IsNullOrEmpty(sourcePath))
			{
				AppLog.Warning("sourcePath is null or empty in a MoveTo operation. Nothing will be done.");
				return;
			}

			// Only the last path level of existingChildPath is sent, so the sibling is named
			// relative to the target parent.
			SendCommand(new Move(sourcePath, targetParentPath, where, existingChildPath.GetLastPathLevel()));
		}

		public void Copy(string sourcePath, string targetParentPath, Where where, string existingChildPath)
		{
			// Builds the target path by appending the source's last path level to
			// targetParentPath, so the copy keeps its name under the new parent.
			CopyTo(sourcePath, targetParentPath.AddPath(sourcePath.GetLastPathLevel()), where, existingChildPath);
		}

		public void CopyTo(string sourcePath, string targetPath, Where where, string existingChildPath)
		{
			if (string.IsNullOrEmpty(sourcePath))
			{
				AppLog.Warning("sourcePath is null or empty in a CopyTo operation. Nothing will be done.");
				return;
			}

			SendCommand(new Copy(sourcePath, targetPath, where, existingChildPath.GetLastPathLevel()));
		}

		public void Replace(string path, string xml)
		{
			SendCommand(new Replace(path, xml));
		}

		public void Replace(string path, byte[] xml)
		{
			SendCommand(new Replace(path, xml));
		}

		public void CheckForCapability(string capability, Action<bool> resultCallback)
		{
			// Logging of inexistent paths is off. The capability counts as present whenever any
			// reply bytes arrive, even empty ones, unlike IsPathExisting.
			GetXml("/system/capabilities/" + capability,
			       (string path, byte[] xml) => { resultCallback(xml != null); },
				   false);
		}

		// Sync and async
		public void GetXml(string path, XmlByteCallback callback, bool logInexistent = true, int depth = -1)
		{
			// logInexistent is inverted into the Get command's ignore flag. A depth of -1 is the
			// default value passed when no depth is given.
			SendCommand(new Get(path, callback, !logInexistent, depth));
		}

		public void GetUri(string path, string collectionPath, StringValueCallback callback, bool ignoreError)
		{
			SendCommand(new Protocol.Commands.Uri(path, collectionPath, callback, ignoreError));
		}

		public void SetAttribute(string path, string name, string value)
		{
			// A null value is sent as an empty string.
			SendCommand(new SetAttribute(path, name, value ?? string.Empty));
		}

		public void SetChildText(string path, string value)
		{
			SendCommand(new SetText(path, value ?? string.Empty));
		}

		public void IsPathExisting(string path, BoolCallback callback)
		{
			GetXml(path, (p, xml) =>
				{
					// A depth-0 fetch is enough here; the path exists only when the reply is
					// non-null and non-empty.
					var pathExists = xml != null && xml.Length > 0;
					callback(pathExists);
				}, false, 0);
		}

		public void EnsurePathExists(string path)
		{
			SendCommand(new EnsurePath(path));
		}

		public void AddChild(string parentPath, string xml, StringValueCallback actualNameCallback = null)
		{
			SendCommand(new Insert(parentPath, Where.last, null, xml, actualNameCallback));
		}

		public void AddChild(string parentPath, byte[] xml,StringValueCallback actualNameCallback = null)
		{
			SendCommand(new Insert(parentPath, Where.last, null, xml, actualNameCallback));
		}

		public void AddChild(string parentPath, string xml, Where insertionPoint, StringValueCallback actualNameCallback = null)
		{
			SendCommand(new Insert(parentPath, insertionPoint, null, xml, actualNameCallback));
		}

		public void InsertChildAt(string path, string xml, string sibling, bool insertBefore, StringValueCallback actualNameCallback = null)
		{
			// The new element is placed right before or right after the named sibling.
			SendCommand(new Insert(path, insertBefore ? Where.before : Where.after, sibling, xml, actualNameCallback));
		}

		public void RemovePath(string path, bool ignoreError)
		{
			SendCommand(new Delete(path, ignoreError));
		}

		public void ScheduleXml(XElement xml, IDictionary<string, string> contextMap = null)
		{
			SendCommand(new ScheduleXml(xml, contextMap));
		}

		public void Schedule(string path, string envPath, IDictionary<string, string> contextMap)
		{
			SendCommand(new Schedule(path, envPath, contextMap));
		}

		public void SendCommand(ICommand command)
		{
			// When not connected, the command is only stored. HandlePlainTalkConnectionState later
			// calls this method again for each stored command.
			if (plainTalk.ConnectionState != SocketConnectionState.Connected)
			{
				commandsToSend.Add(command);
				return;
			}

			if (plainTalk.Protocol.Equals("peptalk"))
			{
				// Post-increment means the first command sent gets id "0". The command is queued
				// before Send, so a reply handled during Send already finds it in the queue.
				command.CommandId = (commandId++).ToString();
				commandsWaitingForResponse.Enqueue(command);

				plainTalk.Send(command.ToPepTalk());
			}
		}

		public void SendCommand(IList<string> parts, PlainTalkEventCallback callback)
		{
			SendCommand(new RawCommand(parts, callback));
		}

		public void Dispose()
		{
			plainTalk.Dispose();
		}

        /// <returns>Null if <paramref name="receiver"/> is null.</returns>
		internal XmlBindingsInspector GetXmlBindingsInspector(object receiver)
		{
			// Returns null for a null receiver. Otherwise it returns the cached inspector or
			// creates and caches a new one.
			XmlBindingsInspector inspector = null;
			if (receiver != null && !inspectedTypes.TryGetValue(receiver.GetType(), out inspector))
			{
				inspector = new XmlBindingsInspector(receiver);
				inspectedTypes[receiver.GetType()] = inspector;
			}
			return inspector;
		}

		/// <summary>
		/// Set by a "begin" reply, so that events and the final reply arriving in between are
		/// attributed to that command. Cleared after the final reply.
		/// </summary>
		internal ICommand CurrentEventCommand { get; private set; }

		internal VdomEventType CurrentEvent { get; set; }

		void HandleResponseMessage(PlainTalkMessage msg)
		{
			// A usable message needs at least an id and a keyword.
			if (msg.Count < 2)
				return;

			if (plainTalk.Protocol.Equals("peptalk"))
			{
				if (msg[0] == "*" /* event */)
					HandlePepTalkEvent(msg);
				else
				{
					// GetCommand dequeues the command here. Later messages for the same command
					// must therefore use CurrentEventCommand, because a second lookup by id would
					// find nothing.
					if (msg[1].Equals("begin"))
					{
						CurrentEventCommand = GetCommand(msg[0]);
						return;
					}

					var command = CurrentEventCommand ?? GetCommand(msg[0]);
					if (command != null)
					{
						// Errors are logged unless the command ignores them: "inexistent" gives a
						// warning with the path, anything else is traced. In both cases the
						// command still receives the reply.
						if (msg[1].Equals("error") && !command.IgnoreError)
						{
							if (msg.Count > 2 && msg[2].Equals("inexistent"))
							{
								string path = "(unknown)";
								if (command is IPathCommand)
									path = ((IPathCommand) command).Path;

								AppLog.Warning("Inexistent path: " + path);
							}
							else
							{
								AppLog.Error("Internal PepTalk error. See logfile for more details.");
								Trace.TraceError("Peptalk error response: " + msg);
								Trace.TraceError("   Command: " + command.GetType());
								var pathCommand = command as PathCommand;
								if (pathCommand != null)
									Trace.TraceError("   Path: " + pathCommand.Path);
							}
						}

						command.HandleResponse(msg);
					}

					// Finished is raised after any reply that leaves no commands waiting.
					if (commandsWaitingForResponse.Count == 0)
						OnFinished();

					CurrentEventCommand = null;
				}
			}
		}

		/// <summary>
		/// msg[1] gives the event kind and the later fields carry paths, positions and content.
		/// CurrentEvent holds the kind while listeners are notified. A move between two different
		/// paths becomes a removal at the source followed by an insertion at the target, sharing
		/// one list that collects listeners to disconnect.
		/// </summary>
		void HandlePepTalkEvent(PlainTalkMessage msg)
		{
			VDomEventArgs args = null;
			List<ElementDispatcher> listenersToRemove = null;
			switch (msg[1])
			{
				case "set":
					CurrentEvent = VdomEventType.text_changed;
					// For text: msg[3] is the path and byte field 4 is the new text.
					if (msg[2] == "text")
						args = new VDomEventArgs(VdomEventType.text_changed, msg[3], msg[3], msg.ByteFields[4], string.Empty, default(Where), CurrentEventCommand);
					else if (msg[2] == "attribute")
					{
						// An attribute named "name" is reported as a rename rather than an
						// attribute change.
						if (msg[4].Equals("name"))
							args = new VDomEventArgs(VdomEventType.renamed, msg[3], msg[3], msg.ByteFields[5], msg[4], default(Where), CurrentEventCommand);
						else
							args = new VDomEventArgs(VdomEventType.attribute_changed, msg[3], msg[3], msg.ByteFields[5], msg[4], default(Where), CurrentEventCommand);
					}
					else if (msg[2] == "trailing-text")
						args = new VDomEventArgs(VdomEventType.trailing_text_changed, msg[3], string.Empty, msg.ByteFields[4], string.Empty, default(Where), CurrentEventCommand);
					else
						AppLog.Error("Unknown set event received: " + string.Join(" ", msg.ToStringArray()));
					break;
				case "insert":
					CurrentEvent = VdomEventType.inserted;
					// With first or last, byte field 4 holds the content. With before or after,
					// msg[4] is the sibling and the content moves to byte field 5.
					if (msg[3].Equals("last") || msg[3].Equals("first"))
						args = new VDomEventArgs(VdomEventType.inserted, msg[2], msg[2], msg.ByteFields[4], string.Empty, msg[3].Equals("first") ? Where.first : Where.last, CurrentEventCommand);
					else if (msg[3].Equals("after") || msg[3].Equals("before"))
						args = new VDomEventArgs(VdomEventType.inserted, msg[2], msg[2], msg.ByteFields[5], msg[4], msg[3].Equals("after") ? Where.after : Where.before, CurrentEventCommand);
					else
						AppLog.Warning(string.Format("Unhandled insert message: " + string.Join(" ", msg.ToStringArray()), CurrentEventCommand));
					break;
				case "delete":
					CurrentEvent = VdomEventType.removed;
					args = new VDomEventArgs(VdomEventType.removed, msg[2], msg[2], null, string.Empty, default(Where), CurrentEventCommand);
					break;
				case "move":
					CurrentEvent = VdomEventType.moved;
					// When source and target are equal, the move stays within one parent and is
					// reported as a single moved event.
					if (msg[2].Equals(msg[3]))
					{
						if (msg[4].Equals("last") || msg[4].Equals("first"))
							args = new VDomEventArgs(VdomEventType.moved, msg[2], msg[2], msg.ByteFields[5], string.Empty, msg[4].Equals("first") ? Where.first : Where.last, CurrentEventCommand);
						else if (msg[4].Equals("after") || msg[4].Equals("before"))
							args = new VDomEventArgs(VdomEventType.moved, msg[2], msg[2], msg.ByteFields[6], msg[5], msg[4].Equals("after") ? Where.after : Where.before, CurrentEventCommand);
					}
					else
					{
						listenersToRemove = new List<ElementDispatcher>();
						// The removal is sent first, so listeners under the source path can add
						// themselves to listenersToRemove.
						ListenerTree.Notify(new VDomEventArgs(VdomEventType.removed, msg[2], string.Empty, null, string.Empty, default(Where), CurrentEventCommand, listenersToRemove));
						if (msg[4].Equals("last") || msg[4].Equals("first"))
							args = new VDomEventArgs(VdomEventType.inserted, msg[3], msg[3], msg.ByteFields[5], string.Empty, msg[4].Equals("first") ? Where.first : Where.last, CurrentEventCommand, listenersToRemove);
						else if (msg[4].Equals("after") || msg[4].Equals("before"))
							args = new VDomEventArgs(VdomEventType.inserted, msg[3], msg[3], msg.ByteFields[6], msg[5], msg[4].Equals("after") ? Where.after : Where.before, CurrentEventCommand, listenersToRemove);
						else
							AppLog.Warning("Unhandled move message: " + string.Join(" ", msg.ToStringArray()));
					}
					break;
				case "replace":
					CurrentEvent = VdomEventType.replaced;
					args = new VDomEventArgs(VdomEventType.replaced, msg[2], msg[2], msg.ByteFields[3], string.Empty, default(Where), CurrentEventCommand);
					break;
				default:
					AppLog.Error("Unknown event received: " + msg[1]);
					return;
			}

			// Fire the event, if any
			if (args != null)
				ListenerTree.Notify(args);

			// Listeners collected during a move are disconnected only after the insertion has been
			// notified.
			if (listenersToRemove != null)
			{
				foreach (var listener in listenersToRemove)
					listener.Disconnect();
			}

			CurrentEvent = VdomEventType.undefined;
		}

		void CommandResponseCallback()
		{
			for (; ; )
			{
				PlainTalkMessage msg;
				// The lock is held only while dequeuing. Each message is then handled outside the
				// lock, and the loop runs until the queue is empty.
				lock (plainTalk.Messages)
				{
					if (plainTalk.Messages.Count <= 0)
						break;

					msg = plainTalk.Messages.Dequeue();
				}

				HandleResponseMessage(msg);
			}
		}

		void PlainTalk_ConnectionFailed(object sender, EventArgs e)
		{
			if (ConnectionFailed != null)
				ConnectionFailed(sender, e);
		}

		void OnFinished()
		{
			if (Finished != null)
				Finished(this, EventArgs.Empty);
		}

		/// <summary>
		/// Drops older queued commands until the reply id is reached. For example, with ids 3, 4
		/// and 5 waiting, reply "5" discards 3 and 4 and returns 5. Reply "2" returns null and
		/// leaves the queue untouched, as does a non-numeric id. An empty queue also gives null.
		/// </summary>
		ICommand GetCommand(string id)
		{
			while (commandsWaitingForResponse.Count > 0)
			{
				var nextCommandId = commandsWaitingForResponse.Peek().CommandId;
				if (!nextCommandId.Equals(id))
				{
					int replyId;
					if (int.TryParse(id, out replyId))
					{
						if (replyId < Convert.ToInt32(nextCommandId))
							return null;
					}
					else
						return null;
					commandsWaitingForResponse.Dequeue();
				}
				else
					return commandsWaitingForResponse.Dequeue();
			}
			return null;
		}

		void OnReconnectXml(string path, byte[] xml)
		{
			// A null reply means the path is gone, so listeners are told it was removed; otherwise
			// its content was replaced.
			var eventType = xml == null ? VdomEventType.removed : VdomEventType.replaced;
			ListenerTree.Notify(new VDomEventArgs(eventType, path, null, xml, null));
		}

		void OnLastReconnectXml(string path, byte[] xml)
		{
			var eventType = xml == null ? VdomEventType.removed : VdomEventType.replaced;
			ListenerTree.Notify(new VDomEventArgs(eventType, path, null, xml, null));
			// This handler is attached only to the last refresh fetch, so its reply ends the
			// Refreshing state, provided the socket is still connected.
			if (plainTalk.ConnectionState == SocketConnectionState.Connected)
				ConnectionState = ConnectionState.Connected;
		}

		void HandlePlainTalkConnectionState(SocketConnectionState state)
		{
			switch (state)
			{
				case SocketConnectionState.Connected:
					// Commands still waiting from before the connection are dropped, so their ids
					// match nothing. Buffered commands are then sent in their original order.
					commandsWaitingForResponse.Clear();
					foreach (var command in commandsToSend)
						SendCommand(command);
					commandsToSend.Clear();
					if (connectionLost)
					{
						// If this is a re-connect, we need to re-get all active paths.
						connectionLost = false;
						var activeListeners = ListenerTree.GetActivePaths();
						if (activeListeners.Count > 0)
						{
							ConnectionState = ConnectionState.Refreshing;
							// With three active paths, paths 0 and 1 use OnReconnectXml and path 2
							// uses OnLastReconnectXml. Each fetch passes true, as GetXml does when
							// logInexistent is false.
							for (var i = 0; i < activeListeners.Count - 1; ++i)
							{
								SendCommand(new Get(activeListeners[i],
								                    OnReconnectXml,
								                    true));
							}
							SendCommand(new Get(activeListeners[activeListeners.Count - 1],
								                OnLastReconnectXml,
								                true));
						}
						else
							ConnectionState = ConnectionState.Connected;
					}
					else
						ConnectionState = ConnectionState.Connected;
					break;
				case SocketConnectionState.Connecting:
					ConnectionState = ConnectionState.Connecting;
					break;
				case SocketConnectionState.Disconnected:
					connectionLost = true;
					ConnectionState = ConnectionState.Disconnected;
					break;
			}
		}

		void PlainTalk_PropertyChanged(object o, PropertyChangedEventArgs e)
		{
			// Only ConnectionState changes are acted on, and the transport's current state is read
			// again each time.
			if (e.PropertyName == "ConnectionState")
				HandlePlainTalkConnectionState(plainTalk.ConnectionState);
		}
	}
}
