namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;

    using Selroto.Collections.Trees;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Mse.MseClient.Protocol.Commands;
    using Selroto.Mse.MseClient.XmlParser;
    using Selroto.Utilities.General;
    using Selroto.Utilities.Logging;

    using Where = Selroto.Collections.Trees.Where;

    /// <summary>
    /// Represents the instance data of the children binding.
    /// All the specific collection handlers (like dictionary) are supposed to be inherited
    /// from this class. This class declared as abstract, cannot be instantiated and doesn't
    /// implement all the abstract methods. Derived classes must be declared as abstract if
    /// they don't imlement all the methods and must implement users constructors.
    /// </summary>
    internal abstract class BindChildrenInstanceData : BindBase, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Queue is used to store temporary collection events issued by the user on the collection handled by
        /// current instance data. Events are supposed to be rolbacked on every received event that doesn't match the collection events.
        /// </summary>
        private readonly Queue<CollectionCommand> rollbackQueue = new Queue<CollectionCommand>();

        /// <summary>
        /// Each children bind instance data needs per item event dispatcher. This dispatcher will re-send
        /// any event recevied for the item. The dictionary declared to have at least one connected listener,
        /// that is a wrapper dispatcher object creates for the item during its creation. This is the dictionary
        /// that keeps children dispatchers. This object creates item dispatcher and connects the item data bind
        /// to. The dictionary is constructed in the constructor to have at least one connected listener and it
        /// can not happen in the case when dispatcher map constructed as an autoproperty declaration.
        /// </summary>
        private readonly Dictionary<string, ElementDispatcher> dispatcherMap = new Dictionary<string, ElementDispatcher>();

        #endregion

        #region Constructor

        protected BindChildrenInstanceData()
        {
        }

        #endregion

        #region Protected

        protected class CollectionCommand : IDisposable
        {
            private readonly BindChildrenInstanceData collection;

            public CollectionCommand(BindChildrenInstanceData collection)
            {
                this.collection = collection;
            }

            public ICommand Command { get; set; }

            public string ItemName { get; set; }

            public object Item { get; set; }

            public string PrevSiblingName { get; set; }

            public ElementDispatcher ItemDispatcher { get; set; }

            /// <summary>
            /// Each rollback applies the inverse of the local change. For example, a local delete
            /// is undone by adding the item back after its recorded previous sibling, or first when
            /// there was none.
            /// </summary>
            public void Rollback()
            {
                if (this.Command is Delete)
                {
                    this.collection.AddToCollection(this.ItemDispatcher, this.Item, this.ItemName, this.PrevSiblingName, this.PrevSiblingName == null ? Where.First : Where.After);
                }
                else if (this.Command is Insert)
                {
                    this.collection.RemoveFromCollection(this.ItemName, true);
                }
                else if (this.Command is Move)
                {
                    this.collection.MoveChild(this.ItemName, this.PrevSiblingName, this.PrevSiblingName == null ? Where.First : Where.After);
                }
                else if (this.Command is Replace)
                {
                    // For a replace, ItemDispatcher holds the previous item's dispatcher, which is
                    // put back.
                    this.collection.ReplaceChild(this.ItemName, this.ItemDispatcher);
                }
                else if (this.Command is SetAttribute &&
                            (this.Command as SetAttribute).AttributeName.Equals("name"))
                {
                    // For a rename, Item holds the name to restore, and ItemName is the name
                    // currently used in the collection.
                    this.collection.RenameChild(this.ItemName, (string)this.Item);
                }
            }

            public void Dispose()
            {
                // The dispatcher is disconnected when the command leaves the queue, either
                // confirmed or discarded, so pending items stop receiving events.
                if (this.ItemDispatcher != null)
                {
                    this.ItemDispatcher.Disconnect();
                }
            }
        }

        #endregion

        #region Public properties

        public ElementDispatcher ElementDispatcher { get; set; }
        public Dictionary<string, ElementDispatcher> DispatcherMap
        {
            get { return dispatcherMap; }
        }
        public object Receiver { get; set; }

        /// <summary>
        /// Gets the sub-path declared by the children binding.
        /// </summary>
        internal override string SubPath
        {
            get
            {
                return this.ChildrenBinding.SubPath;
            }
        }

        internal override PropertyInfo Property
        {
            get
            {
                return this.ChildrenBinding.Property;
            }

            set
            {
                this.ChildrenBinding.Property = value;
            }
        }

        /// <summary>
        /// Gets an unesponsed commands queue.
        /// </summary>
        protected Queue<CollectionCommand> RollbackQueue
        {
            get
            {
                return this.rollbackQueue;
            }
        }

        /// <summary>
        /// Gets or sets the children binding declaration which created this instance data.
        /// </summary>
        protected BindChildren ChildrenBinding { get; set; }

        /// <summary>
        /// Gets or sets whether the changes on the collection has came from the user's code or
        /// from the MSE tree. In hybrid mode (when collection can be changed both from the user (actions)
        /// and triggered by Vdom events)
        /// </summary>
        protected bool InternalEvent { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Checks whether the a child with the given name is already present in
        /// the dictionary and if so - creates unique child name for the given item.
        /// </summary>
        /// <param name="name">The child m-string id that is supposed to be changed.</param>
        /// <param name="dictionary">Dictionary to check whether the item name is already occipied.</param>
        /// <returns>The new name - or original name if the given one is unique.</returns>
        internal static string UniquifyChildName(string name, IDictionary dictionary)
        {
            string unmodified = name;

            // children collected within the same scene, shouldn't already have '#' in their name
            int e = name.LastIndexOf('#');
            // An existing "#n" suffix is stripped first. For example, when "clip" and "clip#2" are
            // both taken, "clip#2" becomes "clip#3", not "clip#2#2".
            if (e >= 0)
            {
                unmodified = name.Substring(0, e);
            }

            // Numbering starts at 2, so the second "clip" becomes "clip#2". A name that is already
            // free is returned unchanged.
            int attempt = 2;
            while (dictionary.Contains(name))
            {
                name = unmodified + '#' + attempt++;
            }

            return name;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Finds a child dispatcher with the name given in the parameters list.
        /// </summary>
        /// <param name="name">The name of the child dispatcher to be found.</param>
        /// <returns>The found dispatcher or NULL if there is no such dispatcher.</returns>
        internal ElementDispatcher GetDispatcher(string name)
        {
            ElementDispatcher netDispatcher;

            return this.DispatcherMap.TryGetValue(name, out netDispatcher) ? netDispatcher : null;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Does nothing. Collection does not supports simple string value
        /// assignment.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="receiver">Not used.</param>
        internal override void SetValue(string value, object receiver)
        {
        }

        /// <summary>
        /// Initialises the collection binding from the XML. Instantiates each item and provides its
        /// initialisation from the xml. Populates the instantiated item into the collection by
        /// deriving classes implementaion of the AddDispatcher() method.
        /// </summary>
        /// <param name="xmlParser">Xml section including collection data.</param>
        /// <param name="dispatcher">Dispatcher of the incapsulating object.</param>
        internal override void FillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            // Do Not Participate during collection inialization (since it can be changes in couse
            // of the object initialization.
            // NOTE! That's won't work for collection initialization since the collection behavior expected on the update.
            // The event will be received anyway on collection creattion.
            if (this.Collection == null)
            {
                // A null collection means the property has no collection to fill yet, so nothing
                // is created.
                return;
            }

            for (bool hasChild = xmlParser.GetChild(); hasChild; hasChild = xmlParser.NextSibling())
            {
                object newItem = this.ChildrenBinding.CreateItem(xmlParser);
                if (newItem != null)
                {
                    string name = xmlParser.NodeName;

                    // The child path is the owner path plus SubPath plus the node name, which is
                    // the same layout BindNewItem and the insert handling use.
                    ElementDispatcher childDispatcher =
                        InitItem(
                            newItem,
                            dispatcher.Path.AddPath(this.SubPath).AddPath(name),
                            xmlParser,
                            dispatcher.MseConnection);

                    // Children that are not fully filled yet are registered with the owning
                    // dispatcher, so it can track their completion.
                    if (!childDispatcher.IsComplete)
                    {
                        this.ElementDispatcher.AddIncompleteChild(childDispatcher);
                    }

                    // The initial fill keeps document order by always appending.
                    this.AddToCollection(childDispatcher, newItem, name, null, Where.Last);
                }
            }
        }

        /// <summary>
        /// Process children events. The children update actions are primary designed to work with MSE event and fully
        /// tuned for that. They also support basic actions implemented in user's code: add/remove/move. The tricky
        /// scenario is end events generation in hybrid cases when collectiona could  be updated both from the user
        /// (by issuingn an action), and by external (triggered remotely by MSE) event. In this case an event comes in
        /// shortly after the action, however the collection could be changed for additional time and we need to be
        /// sure that the event has came exactly in reply to the action in order to remove event from the rollback queue
        /// and do not rollback it. This logic is arranged thougth the command object that holds the MSE command posted 
        /// in reply for the action. Such object linked to the event, is created during the action until reply received
        /// and removed from the queue after the reply has came or on explicit event rollback, i.e. when unmatched event
        /// came in.
        /// </summary>
        /// <param name="args">Event arguments for the event</param>
        /// <param name="childname"></param>
        internal virtual void ProcessChildEvent(VDomEventArgs args, string childname, MseConnectionModel mseConnection)
        {
            if (this.Collection == null)
            {
                return;
            }

            // Only the oldest pending local command is compared with the event. Commands are
            // confirmed strictly in the order they were issued.
            CollectionCommand command = null;
            if (this.rollbackQueue.Count > 0)
            {
                command = this.rollbackQueue.Peek();
            }

            // Move is tricky because if not processed it may cause infinite method call recursion on device reboot when
            // user callbacks such as CollectionChanged are registered in cause of the expected collection change.

            switch (args.EventType)
            {
                case VdomEventType.moved:
                    {
                        // This move is the echo of our own command, which was already applied
                        // locally. Applying it again would move the item twice.
                        if (command != null && args.SourceCommand == command.Command)
                        {
                            command.Dispose();
                            this.rollbackQueue.Dequeue();
                            break;
                        }

                        this.MoveChild(childname, args.Name, args.Where);
                        // The event's value is parsed and positioned on its first child, but the
                        // result is not used.
                        VdomParser.Create(args.Value).GetChild();
                    }

                    break;

                case VdomEventType.removed:
                    {
                        if (command != null)
                        {
                            if (args.SourceCommand == command.Command)
                            {
                                command.Dispose();
                                this.rollbackQueue.Dequeue();
                                break;
                            }

                            // Any event that does not match the oldest pending command discards
                            // every pending local change, newest first, before the remote change
                            // is applied.
                            this.RollbackChanges();
                        }

                        // When args.Items is supplied, the removed dispatcher is kept alive
                        // instead of being disposed, so a following insert in the same batch can
                        // reuse it. This is how a remote move arrives as remove plus insert.
                        var child = this.RemoveFromCollection(childname, args.Items == null);

                        if (child != null && child.Receiver != null && args.Items != null)
                        {
                            args.Items.Add(child);
                        }
                    }

                    break;

                case VdomEventType.inserted:
                    {
                        VdomParser xmlParser = VdomParser.Create(args.Value);

                        if (xmlParser.GetChild())
                        {
                            object insertitem;

                            if (command != null)
                            {
                                if (args.SourceCommand == command.Command)
                                {
                                    // The server may store the inserted node under a different
                                    // name than the one proposed locally, so the local entry is
                                    // renamed to match.
                                    if (childname != command.ItemName)
                                    {
                                        this.RenameChild(command.ItemName, childname);
                                    }

                                    var childDispatcher = this.GetDispatcher(childname);

                                    if (childDispatcher != null)
                                    {
                                        // The acknowledgement is sent only after any rename, so
                                        // the dispatcher is looked up under the name the server
                                        // confirmed.
                                        childDispatcher.OnNewReceiverAcknowledged();
                                    }

                                    command.Dispose();
                                    this.rollbackQueue.Dequeue();
                                    break;
                                }

                                this.RollbackChanges();
                            }

                            // The oldest kept item is used first, which pairs removals and
                            // insertions in the order they arrived.
                            if (args.Items != null && args.Items.Count > 0)
                            {
                                var reusedItem = args.Items[0];
                                args.Items.RemoveAt(0);

                                if (this.ChildrenBinding.TryReuseItem(reusedItem.Receiver, xmlParser, out insertitem))
                                {
                                    // We should arange the reused dispatcher: path, and binding name if changed.
                                    // Otherwise we get all SetName commands from collections for sure,
                                    // but other cases  may be not controlled yet (that should be audited to BindChildren in particular)
                                    string newPath = this.ElementDispatcher.Path.AddPath(this.SubPath).AddPath(childname);
                                    if (!newPath.Equals(reusedItem.Path))
                                    {
                                        // The name is compared before Path is overwritten, so the
                                        // rename check uses the old value.
                                        var namechanged = !childname.Equals(reusedItem.Name);
                                        reusedItem.Path = newPath;
                                        if (namechanged)
                                        {
                                            // the directly send notify can not be handled correctly by some listeners,
                                            // so send it through the dispatcher itself.
                                            reusedItem.BindingsRoot.SetAttribute("name", childname, reusedItem.Receiver, reusedItem);
                                        }
                                    }

                                    this.AddToCollection(reusedItem, reusedItem.Receiver, childname, args.Name, args.Where);
                                    break;
                                }
                            }
                            else
                            {
                                // With no kept item to reuse, a fresh item is built. A null
                                // result, for example from a failed predicate, means nothing is
                                // inserted.
                                insertitem = this.ChildrenBinding.CreateItem(xmlParser);
                            }

                            // This is also reached when reuse failed. insertitem then holds the
                            // replacement that TryReuseItem created, or null.
                            if (insertitem != null)
                            {
                                var newChild = this.InitItem(insertitem, args.FullPath, xmlParser, mseConnection);

                                this.AddToCollection(newChild, insertitem, childname, args.Name, args.Where);
                            }
                        }
                    }

                    break;

                case VdomEventType.replaced:
                    {
                        VdomParser xmlParser = VdomParser.Create(args.Value);
                        if (xmlParser.GetChild())
                        {
                            if (command != null)
                            {
                                if (args.SourceCommand == command.Command)
                                {
                                    if (xmlParser.NodeName != command.ItemName)
                                    {
                                        this.RenameChild(command.ItemName, xmlParser.NodeName);
                                    }

                                    var childDispatcher = this.GetDispatcher(xmlParser.NodeName);
                                    if (childDispatcher != null)
                                    {
                                        childDispatcher.OnNewReceiverAcknowledged();
                                    }

                                    command.Dispose();
                                    this.rollbackQueue.Dequeue();
                                    break;
                                }

                                this.RollbackChanges();
                            }

                            // A replace keeps the existing item when its type still fits, and only
                            // refreshes its data. Otherwise the item is swapped or dropped.
                            var reusereplaceitem = this.GetDispatcher(childname);

                            if (reusereplaceitem != null)
                            {
                                if (this.ChildrenBinding.SatisfiesPredicate(xmlParser))
                                {
                                    object itemToReuse;
                                    if (this.ChildrenBinding.TryReuseItem(reusereplaceitem.Receiver, xmlParser, out itemToReuse))
                                    {
                                        if (!childname.Equals(xmlParser.NodeName))
                                        {
                                            this.RenameChild(childname, xmlParser.NodeName);
                                        }

                                        // The reused item is refilled from the new XML through its
                                        // own dispatcher. The event is rebuilt with an empty name,
                                        // so the child handles it at its own root.
                                        reusereplaceitem.ProcessEvent(
                                            new VDomEventArgs(args.EventType, args.FullPath, string.Empty, args.Value, args.Name),
                                            reusereplaceitem.BindingsRoot);
                                        break;
                                    }

                                    if (itemToReuse != null)
                                    {
                                        // The new item's path uses the node name from the XML,
                                        // which can differ from the name being replaced.
                                        string replaceFullPath = args.FullPath.RemoveLastPathLevel().AddPath(xmlParser.NodeName);
                                        this.ReplaceChild(childname, this.InitItem(itemToReuse, replaceFullPath, xmlParser, mseConnection));
                                    }
                                    else
                                    {
                                        // The item should be replaced, but the new one can not be created,
                                        // so just remove the previous one.
                                        this.RemoveFromCollection(childname, true);
                                    }
                                }
                                else
                                {
                                    this.RemoveFromCollection(childname, true);
                                }
                            }
                            else
                            {
                                var replaceitem = this.ChildrenBinding.CreateItem(xmlParser);

                                if (replaceitem != null)
                                {
                                    string name = xmlParser.NodeName;
                                    string replaceFullPath = args.FullPath.RemoveLastPathLevel().AddPath(name);
                                    var newChild = this.InitItem(replaceitem, replaceFullPath, xmlParser, mseConnection);

                                    this.AddToCollection(newChild, replaceitem, name, args.Name, args.Where);
                                }
                            }
                        }
                        else
                        {
                            // A replace with no child node in its value leaves nothing to bind, so
                            // the old item is removed.
                            this.RemoveFromCollection(childname, true);
                        }
                    }

                    break;

                case VdomEventType.renamed:
                    {
                        var childDispatcher = this.GetDispatcher(childname);

                        if (childDispatcher != null)
                        {
                            // The collection key is renamed first, so the child dispatcher
                            // processes the event under its new name.
                            this.RenameChild(childname, args.ValueString);

                            childDispatcher.ProcessEvent(
                                new VDomEventArgs(args.EventType, args.FullPath, string.Empty, args.Value, args.Name),
                                childDispatcher.BindingsRoot);
                        }
                    }

                    break;

                default:
                    {
                        // the other events (i.e. SetAttribute) are forwarded to the dispatched item
                        var dispatcher = this.GetDispatcher(childname);

                        if (dispatcher != null)
                        {
                            dispatcher.ProcessEvent(
                                new VDomEventArgs(
                                    args.EventType, args.FullPath, string.Empty, args.Value, args.Name),
                                dispatcher.BindingsRoot);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes and
        /// return pointer to the collection specific data (like List).
        /// </summary>
        protected abstract object Collection { get; }

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// Do top-level destruction of the handller.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// Serializes the handler content into XML.
        /// </summary>
        /// <param name="sb">StringBuilder to put XML into.</param>
        internal abstract void ToXml(StringBuilder sb);

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// Clears colelction content when connected and releases all child callbacks.
        /// </summary>
        internal abstract void ClearCollection();

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// (Re)Connects the intance to the MSE listeners callbacks.
        /// </summary>
        internal abstract void ConnectToChildren();

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// Removes the child from the collection.
        /// </summary>
        /// <param name="removeName">Name of the item to remove/disconnect.</param>
        /// <param name="dispose">If true - disconnects the item from collection (from MSE data), otherwise - just removes the item from the collection.</param>
        protected abstract ElementDispatcher RemoveFromCollection(string removeName, bool dispose);

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// Adds an item to the collecton. This method is the replacement for the MSE "insert" command
        /// when the collection instance maintains at least one MSE listener.
        /// </summary>
        /// <param name="dispatcher">Dispatcher of the item to be added.</param>
        /// <param name="refname">Reference name of the inserted object, i.e. prev sibling node name of the inserted node or an index</param>
        protected abstract void AddToCollection(ElementDispatcher dispatcher, object insertitem, string itemname, string sibling, Where where);

        /// <summary>
        /// Abstract method. Must be implemented by deriving classes.
        /// </summary>
        protected abstract void RenameChild(string oldName, string newName);

        /// <summary>
        /// Does nothing. Must be implemented by deriving classes.
        /// </summary>
        protected virtual void MoveChild(string itemName, string sibling, Where where)
        {
        }

        protected virtual void ReplaceChild(string oldItemName, ElementDispatcher newItem)
        {
        }

        /// <summary>
        /// Rolls back pending changes in the queue, then clears the queue.
        /// Pending changes are the changes coming as a response to the operation issued
        /// by the user, and returned back from the remote object. User's instance data shouldn't
        /// fire a collection event once the change occured due to the operation, and is waiting for
        /// MSE listener event. Unfortunately, the user's event may fire before it.
        /// </summary>
        protected void RollbackChanges()
        {
            // Rollback runs from the newest command to the oldest, so each inverse applies to the
            // state the later commands left behind.
            CollectionCommand[] events = this.rollbackQueue.ToArray();

            for (int idx = events.Length - 1; idx >= 0; idx--)
            {
                events[idx].Rollback();
            }

            // The queue is cleared without disposing the commands, so the dispatchers they hold
            // are not disconnected here.
            this.RollbackQueue.Clear();
        }

        /// <summary>
        /// Initiates connected element dispatcher for the item (whether new one or reused existing)
        /// and adds it to the dictionary.
        /// The generated data-bind items creates an element dispatcher with only one parameter - instance.
        /// (i.e. factory method call), however, the MSE paths are both known during the creation
        /// and provided there (fallback name and the item node).
        /// NOTE! That's meant to be only called from deriving classes constructors, but it can't be
        /// explicitly marked so.
        /// </summary>
        protected ElementDispatcher BindNewItem(string itemName, string fallbackName, object newItem)
        {
            ElementDispatcher childDispatcher = new ElementDispatcher(newItem);

            string name = itemName;
            // A caller-supplied name is used as given. Only generated names are made unique, so a
            // duplicate supplied name throws in Dictionary.Add below.
            if (string.IsNullOrEmpty(itemName))
            {
                itemName = childDispatcher.GetNameFromReceiver();
                if (string.IsNullOrEmpty(itemName))
                {
                    // The order of names is: the one given, then the name read from the item, then
                    // fallbackName, then "entry".
                    itemName = fallbackName ?? "entry";
                }

                name = itemName;
                if (this.dispatcherMap.ContainsKey(name))
                {
                    name = UniquifyChildName(name, this.dispatcherMap);
                }
            }

            childDispatcher.Path = this.ElementDispatcher.Path.AddPath(this.SubPath).AddPath(name);
            this.dispatcherMap.Add(name, childDispatcher);

            // The mask enables every bit, so the child dispatcher gets all node event types.
            childDispatcher.NodeMasks = uint.MaxValue;
            childDispatcher.MseConnection = this.ElementDispatcher.MseConnection;

            // wire up all input bindings on our behalf
            childDispatcher.ConnectBindings();

            var dispatcherAwareChild = newItem as IDispatcherHolder;
            if (dispatcherAwareChild != null)
            {
                // The item receives its dispatcher only after it is fully wired, so it never sees
                // an unconnected dispatcher.
                dispatcherAwareChild.Dispatcher = childDispatcher;
            }

            return childDispatcher;
        }

        /// <summary>
        /// Initialises a new item minimising the count of methods it must implements.
        /// Items that implement IFillable or use IEventsProcessor. IFillable minimises
        /// the number of methods a user class should implement, the second - that's an
        /// optimisation of details and will be changed together with generators.
        /// </summary>
        /// <param name="obj">Item to be initialised from XML.</param>
        /// <param name="itemPath">Full path of the item (from the scene level, including the scene).</param>
        /// <param name="xmlParser">XML section for the item.</param>
        /// <returns>The initialised collection object.</returns>
        protected ElementDispatcher InitItem(object obj, string itemPath, VdomParser xmlParser, MseConnectionModel mseConnection)
        {
            var netDispatcher = new ElementDispatcher(obj);
            // FillElement works from the parser's current position, so the parser must already be
            // on the item's node.
            netDispatcher.FillElement(itemPath, xmlParser, mseConnection);

            return netDispatcher;
        }

        #endregion
    }
}
