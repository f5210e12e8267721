/*
 * Keeps an observable dictionary, read from a property of the receiver, in step with a collection
 * node on the MSE server, and gives each entry its own ElementDispatcher in DispatcherMap under
 * the entry's name. Server data comes in through ReFillData, ConnectToChildren and the
 * AddToCollection, RemoveFromCollection, RenameChild and ReplaceChild overrides. Each of these
 * sets InternalEvent around its writes to the dictionary, so OnCollectionChanged ignores the
 * events they raise. Local edits go out through OnCollectionChanged: the Handle methods turn each
 * change into an Insert, Delete or Replace command in toSend, and each command is queued on
 * RollbackQueue before it is sent. Dispose unsubscribes from the dictionary and sets Dictionary to
 * null, and most members then return early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.MseClient.XmlBindings
{
    internal class BindChildrenInstanceDataDictionary : BindChildrenInstanceData
	{
		// the Dictionary that represents an observable collection in mse.
		protected IDictionary Dictionary { get; private set; }

		protected override Object Collection
		{
			get
			{
				// Falls back to InitDictionary when Dictionary is null, so the result can still be
				// null if Property or Receiver is missing.
				return Dictionary != null ? Dictionary : InitDictionary();
			}
		}

		public BindChildrenInstanceDataDictionary(BindChildren binding, ElementDispatcher dispatcher)
		{
			ChildrenBinding = binding;
			Receiver = dispatcher.Receiver;
			ElementDispatcher = dispatcher;

			// Must follow the assignments above, because InitDictionary reads Property from
			// Receiver and subscribes to the dictionary's changes.
			InitDictionary();
		}

		public override void Dispose()
		{
			if (Dictionary == null)
				return;

			// Only observable dictionaries were subscribed in InitDictionary, so only they need
			// unsubscribing.
			if (Dictionary is INotifyCollectionChanged)
				(Dictionary as INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;

			foreach (var dispatcher in DispatcherMap.Values)
				dispatcher.Disconnect();

			DispatcherMap.Clear();
			// A null Dictionary is the disposed state that the other members check before touching
			// the collection.
			Dictionary = null;
		}

		internal override void ToXml(StringBuilder sb)
		{
			foreach (var dispatcher in DispatcherMap.Values)
				sb.Append(dispatcher.ToXml());
		}

		internal override void ReFillData(VdomParser xmlParser, ElementDispatcher dispatcher)
		{
			if (Dictionary == null)
				return;

			// This new approach tries to reuse items in the observable dictionary

			var oldDispatchers = new Dictionary<string, ElementDispatcher>(DispatcherMap);

			// add or rename items
			for (var hasChild = xmlParser.GetChild(); hasChild; hasChild = xmlParser.NextSibling())
			{
				// oldDispatchers starts as a copy of every known entry. Each name found in the
				// server XML is struck off, and whatever remains after the loop is removed
				// locally. For example, with entries a and b and server children b and c, b is
				// refilled or replaced, c is created and appended, and a is removed.
				ElementDispatcher itemDispatcher;
				if (DispatcherMap.TryGetValue(xmlParser.NodeName, out itemDispatcher))
				{
					// reuse item and refill data
					object item;
					// The name is struck off before the reuse check, so the final sweep never
					// removes it a second time, even when the branch below has already dropped it.
					oldDispatchers.Remove(xmlParser.NodeName);
					// When the binding can keep the existing receiver, only its data is refilled
					// from the current node. Otherwise a non-null item is a new object that
					// replaces the old one under the same name.
					if (ChildrenBinding.TryReuseItem(itemDispatcher.Receiver, xmlParser, out item))
					{
						itemDispatcher.ReFillElementFromPath(string.Empty, xmlParser);
					}
					else if (item != null)
					{
						// replace item
						var newDispatcher = InitItem(
							item,
							dispatcher.Path.AddPath(SubPath).AddPath(
								xmlParser.NodeName),
							xmlParser,
							dispatcher.MseConnection);
						ReplaceChild(itemDispatcher.Name, newDispatcher);
					}
					else
					{
						// The binding produced no item for this node, so the stale entry and its
						// dispatcher are dropped.
						RemoveFromCollection(xmlParser.NodeName, true);
					}
				}
				else
				{
					// A name with no dispatcher is new: the item is built from the node and
					// appended, with a dispatcher at the parent path plus SubPath plus the node
					// name.
					var item = ChildrenBinding.CreateItem(xmlParser);
					if (item != null)
					{
						var itemName = xmlParser.NodeName;
						var newDispatcher = InitItem(
							item,
							dispatcher.Path.AddPath(SubPath).AddPath(
								xmlParser.NodeName),
							xmlParser,
							dispatcher.MseConnection);
						AddToCollection(newDispatcher, item, itemName, null, Where.Last);
					}
				}
			}

			// remove remaining old items
			foreach (var oldDispatcher in oldDispatchers)
				RemoveFromCollection(oldDispatcher.Key, true);
		}

		internal override void ClearCollection()
		{
			if (Dictionary == null)
				return;

			// Keys are copied first, because removing entries while enumerating Keys would
			// invalidate the enumerator.
			var keys = new List<object>();
			foreach (var key in Dictionary.Keys)
				keys.Add(key);
			// InternalEvent stops OnCollectionChanged from turning these local removals into
			// Delete commands for the server.
			InternalEvent = true;
			foreach (var key in keys)
				Dictionary.Remove(key);
			InternalEvent = false;
			foreach (var dispatcher in DispatcherMap)
				dispatcher.Value.Disconnect();
			DispatcherMap.Clear();
		}

		internal override void ConnectToChildren()
		{
			// A non-empty DispatcherMap means the children are already bound, so a second call
			// does nothing.
			if (Dictionary == null || DispatcherMap.Count > 0)
				return;

			// connect to children (they have been created earlier during refill)
			foreach (DictionaryEntry entry in Dictionary)
				BindNewItem((string)entry.Key, null, entry.Value);
		}

		protected override void AddToCollection(ElementDispatcher dispatcher, object item, string name, string sibling, Where where)
		{
			if (item == null || Dictionary == null)
				return;

			// A null dispatcher puts the item in the dictionary only, with no entry in
			// DispatcherMap.
			if (dispatcher != null)
				DispatcherMap.Add(name, dispatcher);

			InternalEvent = true;
			// An existing entry with the same name is left in place and is not overwritten.
			if (!Dictionary.Contains(name))
				Dictionary.Add(name, item);
			InternalEvent = false;
		}

		protected override ElementDispatcher RemoveFromCollection(string removename, bool dispose)
		{
			// Names without a dispatcher are ignored and give null.
			var dispatcher = GetDispatcher(removename);
			if (dispatcher != null)
			{
				InternalEvent = true;
				Dictionary.Remove(removename);
				InternalEvent = false;
				DispatcherMap.Remove(removename);
				// With dispose false, the detached dispatcher is returned to the caller still
				// connected. With true, it is disconnected and null is returned.
				if (dispose)
					dispatcher.Disconnect();
				else
					return dispatcher;

			}
			return null;
		}

		protected override void RenameChild(string oldName, string newName)
		{
			var dispatcher = GetDispatcher(oldName);
			if (dispatcher != null)
			{
				InternalEvent = true;
				Dictionary.Remove(oldName);
				Dictionary.Add(newName, dispatcher.Receiver);
				InternalEvent = false;
				DispatcherMap.Remove(oldName);
				DispatcherMap.Add(newName, dispatcher);
				dispatcher.Name = newName;
				// Only the last path level changes, so a path ending in SubPath/old now ends in
				// SubPath/new.
				dispatcher.Path = dispatcher.Path.RemoveLastPathLevel().AddPath(newName);
			}
		}

		protected override void ReplaceChild(string oldItemName, ElementDispatcher newItem)
		{
			InternalEvent = true;
			Dictionary.Remove(oldItemName);
			// The new entry is stored under newItem.Name, which need not equal oldItemName.
			Dictionary.Add(newItem.Name, newItem.Receiver);
			InternalEvent = false;
			ElementDispatcher oldDispatcher;
			// remove old dispatcher
			if (DispatcherMap.TryGetValue(oldItemName, out oldDispatcher))
			{
				DispatcherMap.Remove(oldItemName);
				oldDispatcher.Disconnect();
			}
			// set new one
			DispatcherMap.Add(newItem.Name, newItem);
		}

		protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Changes made by this class itself carry InternalEvent and must not be sent back to
			// the server.
			if (InternalEvent)
				return;

			if (e.Action == NotifyCollectionChangedAction.Reset)
				HandleReset(e);
			else if (e.Action == NotifyCollectionChangedAction.Add)
				HandleAdd(e);
			else if (e.Action == NotifyCollectionChangedAction.Remove)
				HandleRemove(e);
			else if (e.Action == NotifyCollectionChangedAction.Replace)
				HandleReplace(e);

			// Each command goes on RollbackQueue before it is sent, which keeps the queue in send
			// order. toSend is then emptied for the next event.
			foreach (var tosend in toSend)
			{
				RollbackQueue.Enqueue(tosend);
				ElementDispatcher.MseConnection.SendCommand(tosend.Command);
			}
			toSend.Clear();
		}

		private void HandleReplace(NotifyCollectionChangedEventArgs e)
		{
			// Old and new items are paired by index. dynamic reads Key and Value from whatever
			// pair type the dictionary raises.
			for (var i = 0; i < e.OldItems.Count; i++)
			{
				var oldItemDefinition = e.OldItems[i];
				var newItemDefinition = e.NewItems[i];

				dynamic oldPair = oldItemDefinition;
				string oldKey = (string)oldPair.Key;

				dynamic newPair = newItemDefinition;
				object newValue = newPair.Value;

				ElementDispatcher dispatcher;
                // Keys with no dispatcher are skipped, so no Replace is sent for them.
                if (!DispatcherMap.TryGetValue(oldKey, out dispatcher))
                    continue;
                DispatcherMap.Remove(oldKey);

			    // The new value is bound under the same key. The Replace targets the old
			    // dispatcher's path and carries the new dispatcher's XML, and the old dispatcher
			    // travels with the command.
			    var newDispatcher = BindNewItem(oldKey, null, newValue);

                var cmd = new CollectionCommand(this) { ItemName = oldKey, ItemDispatcher = dispatcher };
                cmd.Command = new Replace(dispatcher.Path, newDispatcher.ToXml());
                toSend.Add(cmd);
			}
		}

		private void HandleRemove(NotifyCollectionChangedEventArgs e)
		{
			foreach (dynamic pair in e.OldItems)
			{
				string key = (string)pair.Key;
                ElementDispatcher dispatcher;
                if (!DispatcherMap.TryGetValue(key, out dispatcher))
                    continue;

                var cmd = new CollectionCommand(this) 
                { 
                    ItemName = key, 
                    Item = dispatcher.Receiver, 
                    ItemDispatcher = dispatcher, 
                };
                // The Delete path is built from the parent path, SubPath and the key, not from the
                // item dispatcher's own path.
                cmd.Command = new Delete(ElementDispatcher.Path.AddPath(SubPath).AddPath(key));

                DispatcherMap.Remove(key);
				toSend.Add(cmd);
			}
		}

		private void HandleAdd(NotifyCollectionChangedEventArgs e)
		{
			foreach (dynamic pair in e.NewItems)
			{
				object item = pair.Value;
				string key = (string) pair.Key;
				var dispatcher = BindNewItem(key, null, item);

				// mseq internally represents all transitions as a collection (it seems)=> we mimic behavior when replacing the Slide in Transition.
				// During initialization there's a risk we haven't computed all masks, so we use this approach
				// to determine before creating the node how much in the item to serialize
				dispatcher.NodeMasks = uint.MaxValue; // could be more subtly tailored by going through an XmlCommand class for nested elements instead of just plain "Object" serialization. 
                var slideEntry = dispatcher.ToXml();
			    var cmd = new CollectionCommand(this) { ItemName = dispatcher.Name };
				cmd.Command = new Insert(ElementDispatcher.Path.AddPath(SubPath), Where.InSequence, string.Empty, slideEntry); 
				// EnsurePathExists(SubPath) runs before the queued Insert is sent at the end of
				// OnCollectionChanged.
				ElementDispatcher.EnsurePathExists(SubPath);
				toSend.Add(cmd);
			}
		}

		private void HandleReset(NotifyCollectionChangedEventArgs e)
		{
			// A Reset event carries no item lists, so the entries to delete are taken from
			// DispatcherMap, which still lists them.
			foreach (var pair in DispatcherMap)
			{
				var cmd = new CollectionCommand(this) 
                { 
                    ItemName = pair.Key, 
                    Item = pair.Value.Receiver, 
                    ItemDispatcher = pair.Value, 
                };
                cmd.Command = new Delete(ElementDispatcher.Path.AddPath(SubPath).AddPath(pair.Key));
                toSend.Add(cmd);
			}
			// DispatcherMap is cleared only after the loop, because clearing it during enumeration
			// would break the loop. The dispatchers are not disconnected here.
			DispatcherMap.Clear();
		}

		private IDictionary InitDictionary()
		{
			// Without Property or Receiver the dictionary cannot be read, and the current value,
			// possibly null, is returned.
			if (Property != null && Receiver != null)
			{
				Dictionary = (IDictionary)Property.GetValue(Receiver, null);

				if (Dictionary is INotifyCollectionChanged)
					(Dictionary as INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
			}
			return Dictionary;
		}

        /// <summary>
        /// Holds the commands built by one Handle call; OnCollectionChanged drains and clears it.
        /// </summary>
        private List<CollectionCommand> toSend = new List<CollectionCommand>();
    }
}
