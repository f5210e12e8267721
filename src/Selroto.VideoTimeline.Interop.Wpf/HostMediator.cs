/*
 * Connects the timeline control to a host reached through IVideoHostServiceInterop, which may be a
 * COM object. Outgoing calls are forwarded only while a host is set. Incoming host callbacks
 * (selection, edit, session end) first restore a WPF synchronization context, then convert
 * database ids to payload URIs through IdMediator and raise .NET events. It also keeps the inline
 * payloads read from inbound feed entries, keyed by Atom entry id, and writes them back into
 * matching entries of outbound feeds after IdMediator has stamped those entries. A successful
 * SetHostService with both configuration values must come first, because the listener callbacks,
 * EditItem and outbound feed preparation all use idMediator.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Selroto.VideoTimeline.Controls.Wpf;
using System.Xml.Linq;
using Selroto.Vdf;
using Selroto.Vdf.Serializing;
using System.Collections.Generic;
using Selroto.Web.OpenSearch;
using System.Xml;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	class HostMediator : IVideoHostService, IHostServiceListener
	{
		const string ErrorMessageMissingOrMalformedAppServer = "The configuration parameter 'app_server' is missing or malformed! Without it the application cannot work properly. Please either call support or fill in the required field with the hostname and port of the Pilot Application Server and restart the application!";
		const string ErrorMessageMissingPayloadUriTemplate = "The configuration parameter 'payload_uri_template' is missing! Without it the application cannot work properly. Please call support!";

		readonly IVdfService vdfService;
		/// <summary>
		/// Maps an Atom entry id to the payload parsed from that entry's content.
		/// FillInlinePayloadDict fills it, ItemEdited re-keys it, and
		/// AddInlinePayloadFromDictWhereAppropriate reads it.
		/// </summary>
		private readonly Dictionary<string, Payload> inlinePayloadDictionary = new Dictionary<string, Payload>();
		/// <summary>
		/// Set only when SetHostService finds both an app server and a payload template; until then
		/// it is null.
		/// </summary>
		IdMediator idMediator;
		IVideoHostServiceInterop hostService;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public event EventHandler<ItemEditedEventArgs> ItemEdited;
		public event EventHandler SessionEnded;

		public HostMediator(IVdfService vdfService)
		{
			this.vdfService = vdfService;
		}

		public void SetHostService(IVideoHostServiceInterop host)
		{
			// The previous host is detached and, if it is COM, released before the new one is
			// stored, so passing null simply disconnects.
			CleanupOldHostService();
			hostService = host;

			if (hostService != null)
			{
				// The listener is registered before the configuration is read, so the early return
				// below keeps the listener but leaves idMediator as it was.
				hostService.SetHostServiceListener(this);

				var appServer = hostService.GetAppServer();
				// For the value "-", setup stops here without creating an IdMediator and without
				// an error.
				if (appServer == "-")
				{
					return;
				}
				var payloadUriTemplate = hostService.GetPayloadUriTemplate();
				if (String.IsNullOrEmpty(payloadUriTemplate))
				{
					throw new Exception(ErrorMessageMissingPayloadUriTemplate);
				}
				try
				{
					// A malformed app server string throws UriFormatException, which is wrapped in
					// the user-facing message with the original kept as the inner exception.
					var appServerUri = new Uri(appServer);
					this.idMediator = new IdMediator(appServerUri, payloadUriTemplate);
				}
				catch (UriFormatException ex)
				{
					throw new Exception(ErrorMessageMissingOrMalformedAppServer, ex);
				}
			}
		}

		public void EditItem(string uri)
		{
			if (hostService == null)
			{
				return;
			}

			string id;
			if (this.idMediator.TryConvertToDatabaseId(uri, out id))
			{
				this.hostService.EditItem(id);
			}
			else
			{
				this.hostService.EditItem(uri);
			}
		}

		public void SelectItemToAdd()
		{
			if (hostService != null)
			{
				hostService.SelectItemToAdd();
			}
		}

		public void TimelineChanged()
		{
			if (hostService != null)
			{
				hostService.OnTimelineChanged();
			}
		}

		public void TimelineValidityChanged(bool isTimelineValid)
		{
			if (hostService != null)
			{
				hostService.OnTimelineValidityChanged(isTimelineValid);
			}
		}

		public void TimelineSaved(bool succeeded, string id, string message)
		{
			if (hostService != null)
			{
				hostService.OnTimelineSaved(succeeded, id, message);
			}
		}

		#region IHostServiceListener

		void IHostServiceListener.ItemSelected(string id, string description)
		{
			// Host callbacks can arrive without a current context. Restoring it lets handlers, and
			// the ConfigureAwait(true) continuation in ItemEdited, run on the dispatcher.
			RestoreSynchronizationContext();
			var pilotDbUri = idMediator.ConvertToUri(id);
			OnItemSelected(new ItemSelectedEventArgs(pilotDbUri, description));
		}

		async void IHostServiceListener.ItemEdited(string id, string newId, string description, bool cancelled)
		{
			RestoreSynchronizationContext();
			var uri = idMediator.ConvertToUri(id);
			var newUri = idMediator.ConvertToUri(newId);

			// Only ids that came with an inline payload are refreshed. The payload is fetched
			// again from the new URI and stored under newId, and if that fails the old key stays
			// and the event is still raised.
			if (inlinePayloadDictionary.ContainsKey(id))
			{
				try
				{
					var payload = await vdfService.GetPayloadAsync(new Uri(newUri), CancellationToken.None).ConfigureAwait(true);
					// Removing before adding means an unchanged id (newId equal to id) replaces
					// its entry instead of colliding with it.
					inlinePayloadDictionary.Remove(id);
					inlinePayloadDictionary.Add(newId, payload);
				}
				catch
				{
					/* ignore any errors*/
				}
			}

			OnItemEdited(new ItemEditedEventArgs(uri, newUri, description, cancelled));
		}

		void IHostServiceListener.SessionEnded()
		{
			RestoreSynchronizationContext();
			OnSessionEnded(EventArgs.Empty);
		}
		#endregion

		public void PrepareOutboundSecondaryEventFeed(XElement feed)
		{
			idMediator.PrepareOutboundSecondaryEventFeed(feed);
			// The order matters: ids and links are set first, then the stored payloads are written
			// back as content.
			AddInlinePayloadFromDictWhereAppropriate(feed);
		}

		public void PrepareInboundSecondaryEventFeed(XElement feed)
		{
			// Each inbound feed replaces the whole dictionary.
			FillInlinePayloadDict(feed);
		}

		internal void LogErrorToHost(string formatMessageString, params object[] messageFormatArgs)
		{
			if (hostService != null)
			{
				string message = String.Format(formatMessageString, messageFormatArgs);
				hostService.LogError(message);
			}
		}

		internal void LogTaskErrorToHost(Task task, string formatMessageString, params object[] messageFormatArgs)
		{
			string errorMessage = GetErrorMessage(task);
			if (errorMessage != string.Empty)
			{
				// The error text is appended as the last format argument. For example, with one
				// caller argument, the format string refers to the error as {1}.
				var formatArgs = messageFormatArgs.Concat(new List<object>() { errorMessage }).ToArray();
				LogErrorToHost(formatMessageString, formatArgs);
			}
		}

		protected virtual void OnItemSelected(ItemSelectedEventArgs e)
		{
			// Copying the delegate to a local keeps an unsubscribe between the check and the call
			// from causing a null invocation.
			var handler = ItemSelected;
			if (handler != null) handler(this, e);
		}

		protected virtual void OnItemEdited(ItemEditedEventArgs e)
		{
			var handler = ItemEdited;
			if (handler != null) handler(this, e);
		}

		protected virtual void OnSessionEnded(EventArgs e)
		{
			var handler = SessionEnded;
			if (handler != null) handler(this, e);
		}

		private void FillInlinePayloadDict(XElement feed)
		{
			inlinePayloadDictionary.Clear();
			var atomNs = AssetSearchConstants.AtomNs;

			// Only entries whose content element has child elements are examined.
			foreach (XElement entry in feed.Elements(atomNs + "entry").Where(c => c.Element(atomNs + "content") != null && c.Element(atomNs + "content").HasElements))
			{
				XElement content = entry.Element(atomNs + "content");
				if (content != null)
				{
					var payloadElm = content.Element(VdfConstants.VizNs + "payload");
					if (payloadElm != null)
					{
						// Entries without an Atom id are skipped after the payload is read. A
						// duplicate id makes Add throw ArgumentException.
						Payload retVal = VdfSerializer.ReadPayload(payloadElm.CreateReader());
						XElement id = entry.Element(atomNs + "id");
						if (id != null)
						{
							inlinePayloadDictionary.Add(id.Value, retVal);
						}

					}
				}
			}
		}

		private void AddInlinePayloadFromDictWhereAppropriate(XElement feed)
		{
			XNamespace atomNs = AssetSearchConstants.AtomNs;

			foreach (XElement entry in feed.Elements(atomNs + "entry"))
			{
				var idElm = entry.Element(atomNs + "id");
				// An entry without an id gets the empty string as its lookup key.
				string id = idElm != null ? idElm.Value : string.Empty;

				if (inlinePayloadDictionary.ContainsKey(id))
				{
					Payload payload = inlinePayloadDictionary[id];

					var content = entry.Element(atomNs + "content");
					// Any existing content is replaced, and the new content element is appended at
					// the end of the entry.
					if (content != null)
						content.Remove();

					content = new XElement(atomNs + "content", new XAttribute("type", "application/vnd.selroto.payload+xml"));
					XmlWriter writer = content.CreateWriter();
					VdfSerializer.WritePayload(payload, writer);
					// Closing the writer flushes the serialized payload into the content element,
					// so it must happen before the element is added.
					writer.Close();

					entry.Add(content);
				}
			}
		}

		private void RestoreSynchronizationContext()
		{
			//When an old window object reference is reused, the SynchronizationContext.Current might be null if the
			//garbage collector kicked in to clean the reference.
			//Triggering the garbage collector manually is not an option, since it is somewhat expensive
			//and would transparantly delay every method of the interop.
			//Hence the context is set back to the one defined in Application.Current,
			//if the Application.Current exists and belongs to the calling thread.

			//If Application.Current is lost or owned by a different thread, we won't be able to find the Dispatcher
			//we would act on.
			if (SynchronizationContext.Current != null)
				return;

			if (Application.Current == null)
				return;
			if (Application.Current.Dispatcher == null)
				return;
			if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
				return;
			// The context is installed only when the calling thread is the application
			// dispatcher's thread.
			SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
		}

		void CleanupOldHostService()
		{
			if (hostService != null)
			{
				hostService.SetHostServiceListener(null);
				// ReleaseComObject applies only to COM wrappers, so it is guarded here.
				if (Marshal.IsComObject(hostService))
				{
					Marshal.ReleaseComObject(hostService);
				}
			}
		}

		private string GetErrorMessage(Task task)
		{
			if (task.Exception == null) return string.Empty;
			// Flatten unwraps nested AggregateExceptions, and the first inner exception supplies
			// the message. Cancellations log nothing.
			var innerException = task.Exception.Flatten().InnerException;
			if (innerException == null || innerException is OperationCanceledException)
				return string.Empty;
			return innerException.Message;
		}
	}
}
