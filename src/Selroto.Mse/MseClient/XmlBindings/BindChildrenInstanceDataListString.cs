/*
 * Keeps a receiver's list of strings in step with a set of named entry child elements. Server-side
 * XML, read through VdomParser and VDom events, updates the list, and local edits raised through
 * INotifyCollectionChanged become commands sent over the connection. A private NameListMap mirrors
 * the list's order as a linked list plus a dictionary from name to node, so sibling names can be
 * found when building Insert, Move and Delete commands. InternalEvent is set around the list edits
 * this class makes itself, so OnCollectionChanged ignores those echoes. Each sent command is
 * queued on RollbackQueue, and ProcessChildEvent uses that queue to tell a confirmation of its own
 * command from an unrelated server change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.XmlBindings
{

    internal class BindChildrenInstanceDataListString : BindChildrenInstanceData
    {
        /// <summary>
        /// The receiver's list, read from Property by InitList. It is null until then and after
        /// Dispose; ToXml, ReFillData, ClearCollection and ProcessChildEvent return early while it
        /// is null.
        /// </summary>
        IList list;
        /// <summary>
        /// Commands built by the Handle methods during one OnCollectionChanged call; they are sent
        /// and the list is cleared at the end of that same call.
        /// </summary>
        List<CollectionCommand> toSend = new List<CollectionCommand> ();
        /// <summary>
        /// Names in list order. Names must be unique, because NameListMap adds through
        /// Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        NameListMap nameMap = new NameListMap ();
        /// <summary>
        /// Receiver and the dispatcher are set before InitList because InitList reads Receiver; if
        /// Property or Receiver is null the list stays null and Collection retries later.
        /// </summary>
        public BindChildrenInstanceDataListString (BindChildren binding, ElementDispatcher dispatcher)
        {
            ChildrenBinding = binding;
            Receiver = dispatcher.Receiver;
            ElementDispatcher = dispatcher;
            InitList ();
        }

        protected override object Collection {
            // Retries InitList lazily when the list could not be read at construction.
            get { return list ??  InitList (); }
        }

        /// <summary>
        /// Unhooks the change handler so later edits to the receiver's list no longer produce
        /// commands, then drops the reference so the null checks elsewhere make later calls no-ops.
        /// </summary>
        public override void Dispose ()
        {
            if (list == null) {
                return;
            }
            if (list is System.Collections.Specialized.INotifyCollectionChanged) {
                (list as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
            }
            list = null;
        }

        /// <summary>
        /// Writes one entry element per string, with the name escaped by SecurityElement.Escape;
        /// for example a&amp;b is written as name="a&amp;amp;b".
        /// </summary>
        internal override void ToXml (StringBuilder sb)
        {
            if (list == null) {
                return;
            }
            foreach (string item in list) {
                sb.Append ("<entry name=\"").Append (SecurityElement.Escape (item)).Append ("\"/>");
            }
        }

        /// <summary>
        /// Appends each child's node name at the end in document order, so children a, b, c give a
        /// list of [a, b, c]; unlike the other entry points this does not check list for null.
        /// </summary>
        internal override void FillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            bool more = xmlParser.GetChild ();
            while (more) {
                AddToCollection (null, xmlParser.NodeName, xmlParser.NodeName, null, Where.Last);
                more = xmlParser.NextSibling ();
            }
        }

        /// <summary>
        /// Update the list to reflect the latest set of data in the Xml.
        /// Names already present are moved into place, new names are inserted
        /// and any surplus entries at the end are removed.
        /// </summary>
        /// <param name="xmlParser">Xml parser.</param>
        internal override void ReFillData (VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            if (list == null) {
                return;
            }
            // Set so the inserts, moves and removals below are not reported back as local edits.
            InternalEvent = true;
            // idx is the position of the current XML child; after the loop idx+1 equals the number
            // of children, which the trimming step relies on.
            int idx = -1;
            NameListMap newNameMap = new NameListMap ();
            bool more = xmlParser.GetChild ();
            while (more) {
                idx++;
                // Known names are searched from idx onward, since positions before idx are already
                // settled. Example: list [a,b,c] and XML c,a: c is found at 2 and moved to 0,
                // giving [c,a,b]; a is already at 1; trimming to 2 items leaves [c,a].
                if (nameMap.GetNode (xmlParser.NodeName) != null) {
                    //check the current name is in the right place i.e. we have moved, so move the name too
                    for (int i = idx; i < list.Count; i++) {
                        if (xmlParser.NodeName.Equals ((string)list[i])) {
                            if (i > idx) {
                                Move (i, idx);
                            }
                            newNameMap.AddLast (xmlParser.NodeName);
                            break;
                        }
                    }
                } else {
                    newNameMap.AddLast (xmlParser.NodeName);
                    list.Insert (idx, xmlParser.NodeName);
                }
                more = xmlParser.NextSibling ();
            }
            // The new map is built in XML order and replaces the old one only after the loop, so
            // the loop's membership checks still see the previous names.
            nameMap.Clear ();
            nameMap = newNameMap;
            // Removes surplus entries from the end until the list has exactly one item per XML
            // child; an empty XML list leaves idx at -1 and removes everything.
            while (list.Count > idx + 1) {
                list.RemoveAt (list.Count - 1);
            }
            InternalEvent = false;
        }

        internal override void ClearCollection ()
        {
            if (list == null) {
                return;
            }
            InternalEvent = true;
            // Removes from the end one item at a time while InternalEvent is set, so no Remove
            // commands are generated.
            for (int i = list.Count - 1; i >= 0; i--) {
                list.RemoveAt (i);
            }
            nameMap.Clear ();
            InternalEvent = false;
        }

        /// <summary>
        /// The head of RollbackQueue is the oldest command this object sent that the server has not
        /// yet echoed. An event whose SourceCommand equals that command is its confirmation: it is
        /// dequeued and dropped, because the local list already holds the change. Any other event
        /// while commands are pending first calls RollbackChanges and then applies the server
        /// change.
        /// </summary>
        internal override void ProcessChildEvent (VDomEventArgs args, string childname, Model.MseConnectionModel mseConnection)
        {
            if (list == null) {
                return;
            }
            CollectionCommand comm = null;
            if (RollbackQueue.Count > 0) {
                comm = RollbackQueue.Peek ();
            }
            if (args.EventType == VdomEventType.moved) {
                if (comm != null) {
                    if (args.SourceCommand == comm.Command) {
                        RollbackQueue.Dequeue ();
                        return;
                    } else {
                        //so far this is the only consistently better way
                        RollbackChanges ();
                    }
                }
                MoveChild (childname, args.Name, args.Where);
            } else if (args.EventType == VdomEventType.removed) {
                if (comm != null) {
                    // A removal counts as confirmation only if the removed name also matches the
                    // queued item.
                    if (args.SourceCommand == comm.Command && comm.ItemName == childname) {
                        RollbackQueue.Dequeue ();
                        return;
                    } else {
                        //so far this is the only consistently better way
                        RollbackChanges ();
                    }
                }
                RemoveFromCollection (childname, true);
            } else if (args.EventType == VdomEventType.inserted) {
                // The event's Value holds the inserted XML; its first child's node name is the new
                // string.
                VdomParser parser = VdomParser.Create (args.Value);
                bool more = parser.GetChild ();
                if (more) { //including this check to handle strange edge case
                    if (comm != null) {
                        if (args.SourceCommand == comm.Command) {
                            // The server may store the entry under a different name than the one
                            // sent, so the local string is renamed to match before the command is
                            // confirmed.
                            if (!parser.NodeName.Equals (comm.ItemName)) {
                                RenameChild (comm.ItemName, parser.NodeName);
                            }
                            RollbackQueue.Dequeue ();
                            return;
                        } else {
                            //so far this is the only consistently better way
                            RollbackChanges ();
                        }
                    }

                    AddToCollection (null, parser.NodeName, parser.NodeName, args.Name, args.Where);
                }
            } else if (args.EventType == VdomEventType.replaced) {
                // Pending commands are rolled back on any replace, without checking whether the
                // event came from one of them.
                if (comm != null) {
                    RollbackChanges ();
                }
                VdomParser parser = VdomParser.Create (args.Value);
                bool more = parser.GetChild ();
                if (more) {
                    if (!parser.NodeName.Equals (childname)) {
                        RenameChild (childname, parser.NodeName);
                    }
                } else { //empty entry causes element to disappear
                    RemoveFromCollection (childname, true);
                }
            } else if (args.EventType == VdomEventType.renamed) {
                // For a rename, ValueString holds the name the server actually used; if it differs
                // from the one sent, the local string is renamed again to match.
                if (comm != null) {
                    if (args.SourceCommand == comm.Command) {
                        RollbackQueue.Dequeue ();
                        if (!args.ValueString.Equals (comm.ItemName)) {
                            RenameChild (comm.ItemName, args.ValueString);
                        }
                        return;
                    } else {
                        //so far this is the only consistently better way
                        RollbackChanges ();
                    }
                }
                RenameChild (childname, args.ValueString);
            }
        }

        /// <summary>
        /// Left empty; the entries are plain strings with no child elements of their own to bind.
        /// </summary>
        internal override void ConnectToChildren ()
        {
        }

        /// <summary>
        /// Keeps nameMap and the list in step at matching positions; insertitem is cast to string
        /// for nameMap and stored as the list element itself. Example: with [a,c], Where.After and
        /// sibling a, the new item b goes to index 1, giving [a,b,c]. If the sibling is not in the
        /// list, the item is appended to the list.
        /// </summary>
        protected override void AddToCollection (ElementDispatcher dispatcher, object insertitem, string itemname,
                                                 string sibling, Where @where)
        {
            InternalEvent = true;
            int idx = -1;
            switch (@where) {
            case Where.First:
                nameMap.AddFirst ((string)insertitem);
                list.Insert (0, insertitem);
                break;
            case Where.Last:
                nameMap.AddLast ((string)insertitem);
                list.Add (insertitem);
                break;
            case Where.Before:
                nameMap.AddBefore ((string)insertitem, sibling);
                idx = list.IndexOf (sibling);
                if (idx > -1) {
                    list.Insert (idx, insertitem);
                } else {
                    list.Add (insertitem);
                }
                break;
            case Where.After:
                nameMap.AddAfter ((string)insertitem, sibling);
                idx = list.IndexOf (sibling);
                if (idx > -1) {
                    list.Insert (idx + 1, insertitem);
                } else {
                    list.Add (insertitem);
                }
                break;
            default:
                nameMap.AddLast ((string)insertitem);
                list.Add (insertitem);
                break;
            }
            InternalEvent = false;
        }

        /// <summary>
        /// Removes the first matching string from the list and its node from nameMap; the name must
        /// be in nameMap, because NameListMap.Remove uses the dictionary indexer. Returns null.
        /// </summary>
        protected override ElementDispatcher RemoveFromCollection (string removename, bool dispose)
        {
            nameMap.Remove (removename);
            InternalEvent = true;
            list.Remove (removename);
            InternalEvent = false;
            return null;
        }

        /// <summary>
        /// The target index allows for Move removing the item first: a sibling after the item
        /// shifts down by one. Example: [a,b,c,d], moving a before c gives target 1 and [b,a,c,d];
        /// moving a after c gives target 2, so after removal [b,c,d] it is inserted at 2, giving
        /// [b,c,a,d].
        /// </summary>
        protected override void MoveChild (string itemName, string sibling, Where @where)
        {
            int idx = -1;
            int oldIdx = list.IndexOf (itemName);
            // An item that is not in the list has nothing to move, and InternalEvent is left
            // untouched.
            if (oldIdx == -1) {
                return;
            }
            InternalEvent = true;
            switch (@where) {
            case Where.First:
                nameMap.Remove (itemName);
                nameMap.AddFirst (itemName);
                Move (oldIdx, 0);
                break;
            case Where.Last:
                nameMap.Remove (itemName);
                nameMap.AddLast (itemName);
                // The count does not change during a move, so Count-1 is still the last index
                // after removal.
                Move (oldIdx, list.Count - 1);
                break;
            case Where.Before:
                idx = list.IndexOf (sibling);
                if (idx > -1) {
                    nameMap.Remove (itemName);
                    nameMap.AddBefore (itemName, sibling);
                    Move (oldIdx, idx > oldIdx ? idx - 1 : idx);
                }
                break;
            case Where.After:
                idx = list.IndexOf (sibling);
                if (idx > -1) {
                    nameMap.Remove (itemName);
                    nameMap.AddAfter (itemName, sibling);
                    Move (oldIdx, idx > oldIdx ? idx : idx + 1);
                }
                break;
            }
            InternalEvent = false;
        }

        /// <summary>
        /// Keeps the name's position in nameMap by adding the new name after the old node's
        /// predecessor, or at the head if it had none, and replaces the list element at the same
        /// index. Example: [a,b,c] renaming b to x gives [a,x,c].
        /// </summary>
        protected override void RenameChild (string oldName, string newName)
        {
            //note that in this context oldName and newName are the Strings themselves, not object names
            LinkedListNode<string> oldNameEntry = nameMap.GetNode (oldName);
            if (oldNameEntry != null) {
                LinkedListNode<string> previousNameEntry = oldNameEntry.Previous;
                nameMap.Remove (oldName);
                if (previousNameEntry != null) {
                    nameMap.Map.Add (newName, nameMap.List.AddAfter (previousNameEntry, newName));
                } else {
                    nameMap.Map.Add (newName, nameMap.List.AddFirst (newName));
                }
            }

            //find the old name in the collection and replace it with the new one			
            int idx = list.IndexOf (oldName);
            if (idx > -1) {
                InternalEvent = true;
                list.RemoveAt (idx);
                list.Insert (idx, newName);
                InternalEvent = false;
            }
        }

        /// <summary>
        /// Subscribes only when the list raises INotifyCollectionChanged; a plain IList is still
        /// read and written, but local edits to it are never reported to the server.
        /// </summary>
        IList InitList ()
        {
            if (Property != null && Receiver != null) {
                list = (IList)Property.GetValue (Receiver, null);
                if (list is System.Collections.Specialized.INotifyCollectionChanged) {
                    (list as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged +=
                        OnCollectionChanged;
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the list type's own public Move when Property's type has one, for example
        /// ObservableCollection&lt;T&gt;.Move, which raises a single Move notification. Otherwise
        /// the item is removed and then inserted, so newIndex is read as an index in the list after
        /// removal.
        /// </summary>
        void Move (int oldIndex, int newIndex)
        {
            if (Property.PropertyType.GetMethod ("Move") != null) {
                Property.PropertyType.InvokeMember ("Move", BindingFlags.InvokeMethod, null, list, new object[] {
                      oldIndex,
                      newIndex
                    });
            } else {
                object entry = list[oldIndex];
                list.RemoveAt (oldIndex);
                list.Insert (newIndex, entry);
            }
        }

        /// <summary>
        /// Turns edits made by others to the list into server commands; edits made while
        /// InternalEvent is set are skipped. Each command is enqueued on RollbackQueue before
        /// sending, so incoming events can be matched against it in order.
        /// </summary>
        void OnCollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (InternalEvent) {
                return;
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move) {
                HandleMove (e);
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset) {
                HandleReset (e);
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) {
                HandleAdd (e);
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove) {
                HandleRemove (e);
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) {
                HandleReplace (e);
            }
            //send all the accumulated commands
            foreach (CollectionCommand command in toSend) {
                RollbackQueue.Enqueue (command);
                ElementDispatcher.MseConnection.SendCommand (command.Command);
            }
            toSend.Clear ();
        }

        /// <summary>
        /// For each replaced string, a new name already in nameMap is made unique through
        /// UniquifyChildName and written back into the list. The nameMap node is then renamed in
        /// place, and a SetAttribute command changes the name attribute of the element at the old
        /// name's path.
        /// </summary>
        void HandleReplace (System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < e.OldItems.Count; i++) {
                string oldName = (string)e.OldItems[i];
                string newName = (string)e.NewItems[i];
                if (oldName.Equals (newName)) {
                    //on entering a replacement name the item is removed first then added.
                    //so some of them disappear but reappear with new names too.
                    return;
                }
                if (nameMap.Map.ContainsKey (newName)) {
                    newName = UniquifyChildName (newName, nameMap.Map);
                    InternalEvent = true;
                    list[e.NewStartingIndex] = newName;
                    InternalEvent = false;
                }
                LinkedListNode<string> oldNameEntry = nameMap.GetNode (oldName);
                if (oldNameEntry != null) {
                    LinkedListNode<string> previousNameEntry = oldNameEntry.Previous;
                    nameMap.Remove (oldName);
                    if (previousNameEntry != null) {
                        nameMap.Map.Add (newName, nameMap.List.AddAfter (previousNameEntry, newName));
                    } else {
                        nameMap.Map.Add (newName, nameMap.List.AddFirst (newName));
                    }
                }
                CollectionCommand collCom = new CollectionCommand (this);
                collCom.ItemName = newName;
                collCom.Item = oldName;
                collCom.Command =
                    new SetAttribute (ElementDispatcher.Path.AddPath (SubPath).AddPath (oldName), "name", newName);
                toSend.Add (collCom);
            }
        }

        /// <summary>
        /// Builds a Delete for each removed string known to nameMap and records the preceding
        /// sibling's name in PrevSiblingName; strings not in nameMap produce no command.
        /// </summary>
        void HandleRemove (System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (string item in e.OldItems) {
                LinkedListNode<string> remnode = nameMap.GetNode (item);
                if (remnode != null) {
                    CollectionCommand collCom = new CollectionCommand (this);
                    collCom.Item = item;
                    collCom.ItemName = remnode.Value;
                    collCom.PrevSiblingName = remnode.Previous != null ? remnode.Previous.Value : null;
                    collCom.Command = new Delete (ElementDispatcher.Path.AddPath (SubPath).AddPath (remnode.Value));
                    nameMap.Remove (item);
                    toSend.Add (collCom);
                }
            }
        }

        /// <summary>
        /// Each new item's index chooses the command. Index 0 gives Where.First; an index below the
        /// last gives Where.After the list element just before it; otherwise the item is last, so a
        /// sole item gets Where.Last. Example: [a,b,c] with x inserted at 1 gives [a,x,b,c]; 1 &lt;
        /// 3 and 1 is not 0, so x is placed after a.
        /// </summary>
        void HandleAdd (System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            int idx = 0;
            foreach (string newItem in e.NewItems) {
                string newEntry = "<entry name=\"" + SecurityElement.Escape (newItem) + "\"/>";
                CollectionCommand collCom = new CollectionCommand (this);
                collCom.ItemName = newItem;
                ElementDispatcher.EnsurePathExists (SubPath, null, null, null);
                if (e.NewStartingIndex + idx < list.Count - 1) {
                    if (e.NewStartingIndex + idx == 0) {
                        nameMap.AddFirst (newItem);
                        collCom.Command =
                            new Insert (ElementDispatcher.Path.AddPath (SubPath), Where.First, String.Empty, newEntry, null);
                    } else {
                        // AddAfter returns the new node, so its Previous is the sibling name the
                        // Insert is placed after.
                        LinkedListNode<string> prevNode =
                            nameMap.AddAfter (newItem, (string)list[e.NewStartingIndex + idx - 1]);
                        collCom.Command =
                            new Insert (ElementDispatcher.Path.AddPath (SubPath), Where.After,
                                        prevNode.Previous.Value, newEntry, null);
                    }
                } else {
                    nameMap.AddLast (newItem);
                    collCom.Command = new Insert (ElementDispatcher.Path.AddPath (SubPath), Where.Last,
                                                  String.Empty, newEntry, null);
                }
                toSend.Add (collCom);
                idx++;
            }

        }

        /// <summary>
        /// Walks nameMap from last to first, issuing a Delete for each name and recording its
        /// predecessor, then empties nameMap; only deletions are issued here.
        /// </summary>
        void HandleReset (System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            for (LinkedListNode<string> node = nameMap.List.Last; node != null; node = node.Previous) {
                string item = node.Value;
                CollectionCommand collCom = new CollectionCommand (this);
                collCom.Item = item;
                collCom.ItemName = item;
                collCom.PrevSiblingName = node.Previous == null ? null : node.Previous.Value;
                collCom.Command = new Delete (ElementDispatcher.Path.AddPath (SubPath).AddPath (item));
                toSend.Add (collCom);
            }
            nameMap.Clear ();
        }

        /// <summary>
        /// Equal old and new indices mean no move. nodePrevious is read from the list after the
        /// move and stored as each command's PrevSiblingName.
        /// </summary>
        void HandleMove (System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewStartingIndex == e.OldStartingIndex) {
                return;
            }
            object nodePrevious = null;
            if (e.NewStartingIndex > e.OldStartingIndex) {
                nodePrevious = e.OldStartingIndex > 0 ? list[e.OldStartingIndex - 1] : null;
            } else {
                nodePrevious = e.OldStartingIndex > 0 ? list[e.OldStartingIndex] : null;
            }
            int idx = 0;
            foreach (string newItem in e.NewItems) {
                CollectionCommand collCom = new CollectionCommand (this);
                collCom.PrevSiblingName = (string)nodePrevious;
                collCom.ItemName = newItem;
                nameMap.Remove (newItem);
                string path = ElementDispatcher.Path.AddPath (SubPath).AddPath (newItem);
                // Chooses the target the same way HandleAdd does, with each Move giving the item's
                // parent path as the destination. Example: [a,b,c] with c moved to index 0 gives
                // [c,a,b]; the new index is 0, so the command is Where.First.
                if (e.NewStartingIndex + idx < list.Count - 1) {
                    if (e.NewStartingIndex + idx == 0) {
                        nameMap.AddFirst (newItem);
                        collCom.Command =
                            new Move (path,
                                      path.RemoveLastPathLevel (),
                                      Where.First,
                                      String.Empty);
                    } else {
                        string prev = (string)list[e.NewStartingIndex + idx - 1];
                        nameMap.AddAfter (newItem, prev);
                        collCom.Command =
                            new Move (path,
                                      path.RemoveLastPathLevel (),
                                      Where.After,
                                      prev);
                    }
                } else {
                    nameMap.AddLast (newItem);
                    collCom.Command =
                        new Move (path,
                                  path.RemoveLastPathLevel (),
                                  Where.Last,
                                  String.Empty);
                }
                toSend.Add (collCom);
                idx++;
            }
        }

        /// <summary>
        /// Names in list order in a linked list, plus a dictionary from name to node for fast
        /// lookup of a name's neighbours. Map and List are exposed so that RenameChild and
        /// HandleReplace can insert a node next to a given one and keep both in step.
        /// </summary>
        class NameListMap
        {
            Dictionary<object, LinkedListNode<string>> map = new Dictionary<object, LinkedListNode<string>> ();
            LinkedList<string> list = new LinkedList<string> ();

            public LinkedList<string> List {
                get { return list; }
            }

            public Dictionary<object, LinkedListNode<string>> Map {
                get { return map; }
            }

            public void AddLast (string item)
            {
                map.Add (item, list.AddLast (item));
            }

            public void AddFirst (string item)
            {
                map.Add (item, list.AddFirst (item));
            }

            /// <summary>
            /// The sibling must be present, because map[sibling] throws KeyNotFoundException
            /// otherwise. The new node is returned so callers can read its predecessor.
            /// </summary>
            public LinkedListNode<string> AddAfter (string item, string sibling)
            {
                LinkedListNode<string> nodeItem = new LinkedListNode<string> (item);
                list.AddAfter (map[sibling], nodeItem);
                map.Add (item, nodeItem);
                return nodeItem;
            }

            public void AddBefore (string item, string sibling)
            {
                map.Add (item, list.AddBefore (map[sibling], item));
            }

            /// <summary>
            /// The item must be present, because the indexer throws for an unknown name.
            /// </summary>
            public void Remove (string item)
            {
                list.Remove (map[item]);
                map.Remove (item);
            }

            /// <summary>
            /// Returns null for an unknown name instead of throwing, so callers use it as a
            /// membership test.
            /// </summary>
            public LinkedListNode<string> GetNode (string name)
            {
                LinkedListNode<string> retval;
                if (map.TryGetValue (name, out retval)) {
                    return retval;
                }
                return null;
            }

            public void Clear ()
            {
                map.Clear ();
                list.Clear ();
            }
        }
    }
}
