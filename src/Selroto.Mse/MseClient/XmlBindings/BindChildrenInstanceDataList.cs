using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// Encapsulates a databinding, in order to handle children to the object being handled.
    /// </summary>
    internal class BindChildrenInstanceDataList : BindChildrenInstanceData
    {
        /// <summary>
        /// Constructor - typically called when completing a BindChildren object.
        /// </summary>
        /// <param name="binding">The BindChildren object used to bind the children.</param>
        /// <param name="dispatcher">The ElementDispatcher to which the children will be bound to.</param>
        public BindChildrenInstanceDataList(BindChildren binding, ElementDispatcher dispatcher)
        {
            // ChildrenBinding and Receiver are set before InitList, which needs Receiver to read
            // the list.
            this.ChildrenBinding = binding;
            this.Receiver = dispatcher.Receiver;
            this.ElementDispatcher = dispatcher;
            this.InitList();
        }

        /// <summary>
        /// The bound object, or list of child objects.
        /// </summary>
        protected override object Collection { get { return this.list ?? this.InitList(); } }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public override void Dispose()
        {
            // A null list means there is nothing bound, so calling Dispose again does nothing.
            if (this.list == null)
                return;
            if (this.list is INotifyCollectionChanged)
                (this.list as INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
            foreach (var dispatcher in this.DispatcherMap.Values)
                dispatcher.Disconnect();
            this.DispatcherMap.Clear();
            this.itemToDispatcher.Clear();
            // After this, a read of Collection calls InitList, which reads the property again and
            // subscribes again.
            this.list = null;
        }

        /// <summary>
        /// Stringifies the bound objects (children) to Xml.
        /// </summary>
        /// <param name="sb">The StingBuilder receiving the Xml.</param>
        internal override void ToXml(StringBuilder sb)
        {
            if (this.list == null)
                return;
            // The XML follows itemToDispatcher order.
            foreach (var item in this.itemToDispatcher.List)
            {
                sb.Append(item.ToXml());
            }
        }

        /// <summary>
        /// Fills this elements bindings from data in the supplied xml parser.
        /// </summary>
        /// <param name="xmlParser">The xml parser supplying new Xml to bind to.</param>
        /// <param name="dispatcher">The receiving ElementDispatcher to the <paramref name="xmlParser"/>.</param>
        internal override void ReFillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            // With no obtainable list there is nothing to merge into.
            if (this.InitList() == null)
                return;
            // Suppresses OnCollectionChanged while server data is merged in, so edits made here
            // are not sent back to the server as commands.
            this.InternalEvent = true;
            // Index counts only the server children that ended up in the list. It is decremented
            // again when no local item can be created, so it stays equal to the list position of
            // the current child.
            var index = -1; // Index refers to the index within the parsed Xml - it must be used as an index for the databound list, to make sure that
            // Index + Path refers to the full path within the show.
            var newMap = new ItemNodeMap();
            for (var gotItem = xmlParser.GetChild(); gotItem; gotItem = xmlParser.NextSibling())
            {
                index++;
                ElementDispatcher itemDispatcher;
                if (this.DispatcherMap.TryGetValue(xmlParser.NodeName, out itemDispatcher))
                {
                    // Same name, this is an existing child
                    object existingItem;
                    if (this.ChildrenBinding.TryReuseItem(itemDispatcher.Receiver, xmlParser, out existingItem))
                    {
                        // We just have to update the object, and move it if it's not in the right position.
                        itemDispatcher.ReFillElementFromPath("", xmlParser);
                        // The search starts at index because every position before it has already
                        // been matched to an earlier server child in this pass.
                        for (var i = index; i < this.list.Count; i++)
                        {
                            if (this.list[i] == itemDispatcher.Receiver)
                            {
                                // An item is only ever pulled forward to index. Example: list
                                // [A,B,C] with server order C,A,B: C is found at 2 and moved to 0,
                                // giving [C,A,B]. A and B are then already in place.
                                if (i > index) // Reorder the object
                                    this.Move(i, index);
                                // newMap is filled in server order and replaces itemToDispatcher
                                // at the end, so the item map follows the server's order.
                                newMap.AddLast(itemDispatcher.Receiver, itemDispatcher);
                                break;
                            }
                        }
                    }
                    else if (existingItem != null)
                    {
                        // We have to replace the object - remove existing and add new.
                        string itemname;
                        // The old receiver is taken out of the list before its replacement is
                        // inserted at index, so the list length stays the same.
                        for (var i = index; i < this.list.Count; i++)
                        {
                            if (this.list[i] == itemDispatcher.Receiver)
                            {
                                this.list.RemoveAt(i);
                                break;
                            }
                        }
                        // The name is removed before being added again below, because
                        // Dictionary.Add throws on a duplicate key.
                        this.DispatcherMap.Remove(xmlParser.NodeName);
                        itemDispatcher.Disconnect();
                        itemname = xmlParser.NodeName;
                        itemDispatcher = InitItem(existingItem, dispatcher.Path.AddPath(this.SubPath).AddPath(itemname), xmlParser, dispatcher.MseConnection);
                        // A dispatcher that is not yet complete is registered with the parent
                        // dispatcher.
                        if (!itemDispatcher.IsComplete)
                            this.ElementDispatcher.AddIncompleteChild(itemDispatcher);
                        this.DispatcherMap.Add(itemname, itemDispatcher);
                        newMap.AddLast(existingItem, itemDispatcher);
                        this.list.Insert(index, existingItem);
                    }
                }
                else
                {
                    // No item connected to databinding child name --> Add new :
                    var newReceiver = this.ChildrenBinding.CreateItem(xmlParser);
                    if (newReceiver != null)
                    {
                        var itemname = xmlParser.NodeName;
                        itemDispatcher = InitItem(newReceiver, dispatcher.Path.AddPath(this.SubPath).AddPath(itemname), xmlParser, dispatcher.MseConnection);
                        if (!itemDispatcher.IsComplete)
                            this.ElementDispatcher.AddIncompleteChild(itemDispatcher);
                        this.DispatcherMap.Add(itemname, itemDispatcher);
                        newMap.AddLast(newReceiver, itemDispatcher);
                        this.list.Insert(index, newReceiver);
                    }
                    else
                    {
                        // The server child has no local item, so this undoes the increment and the
                        // next child takes this list position.
                        index--;
                    }
                }
            }

            // Remove excess children:
            while (this.list.Count > index + 1)
            {
                // Anything past index is not in the server data. Example: 3 children parsed and 5
                // items in the list, so items 4 and then 3 are removed from the end.
                var item = this.list[this.list.Count - 1];
                var itemdispatcher = this.itemToDispatcher.GetDispatcher(item);
                // A trailing item may have no dispatcher. In that case only the list entry is
                // removed.
                if (itemdispatcher != null)
                    this.DispatcherMap.Remove(itemdispatcher.Name);
                this.list.RemoveAt(this.list.Count - 1);
            }
            // The old map is dropped in favour of the one built in server order above.
            this.itemToDispatcher.Clear();
            this.itemToDispatcher = newMap;
            this.InternalEvent = false;
        }

        /// <summary>
        /// Clears the bound collection (children).
        /// </summary>
        internal override void ClearCollection()
        {
            if (this.list == null)
                return;
            this.InternalEvent = true;
            // Items are removed one at a time from the end. Each removal raises a change event,
            // which InternalEvent keeps from being sent to the server.
            for (var i = this.list.Count - 1; i >= 0; i--)
                this.list.RemoveAt(i);
            this.InternalEvent = false;
            // Dispatchers are disconnected only after the list has been emptied.
            foreach (var kvp in this.DispatcherMap)
                kvp.Value.Disconnect();
            this.DispatcherMap.Clear();
            this.itemToDispatcher.Clear();
        }

        /// <summary>
        /// Couples the list items of this databinding instance with ElementDispatchers, if not already bound.
        /// <para />
        /// This method is always necesssary to be called in order for a databinding to or from the list.
        /// </summary>
        internal override void ConnectToChildren()
        {
            // A non-empty DispatcherMap means the items are already bound, so running this twice
            // does not bind them again.
            if (this.list == null || this.DispatcherMap.Count > 0)
                return;
            foreach (var item in this.list)
                this.itemToDispatcher.AddLast(item, this.BindNewItem(null, null, item));
        }

        /// <summary>Adds a new item to the collection.</summary>
        /// <param name="dispatcher">Dispatcher for the item to add.</param>
        /// <param name="insertitem">The item to add.</param>
        /// <param name="itemname">Name of the item to add.</param>
        /// <param name="sibling">Name of sibling to insert before or after.</param>
        /// <param name="where">Direction.</param>
        protected override void AddToCollection(ElementDispatcher dispatcher, object insertitem, string itemname, string sibling, Where where)
        {
            // Dictionary.Add throws if itemname is already mapped. This happens before
            // InternalEvent is set, so the list is not touched in that case.
            this.DispatcherMap.Add(itemname, dispatcher);
            this.InternalEvent = true;
            int index;
            ElementDispatcher d;
            switch (where)
            {
                case Where.First:
                    this.itemToDispatcher.AddFirst(insertitem, dispatcher);
                    this.list.Insert(0, insertitem);
                    break;

                case Where.Last:
                    this.itemToDispatcher.AddLast(insertitem, dispatcher);
                    this.list.Add(insertitem);
                    break;

                case Where.Before:
                    d = this.GetDispatcher(sibling);
                    // If the sibling is unknown, the item is appended at the end.
                    if (d != null)
                    {
                        index = this.list.IndexOf(d.Receiver);
                        this.itemToDispatcher.AddBefore(insertitem, dispatcher, d.Receiver);
                        this.list.Insert(index, insertitem);
                    }
                    else
                    {
                        this.itemToDispatcher.AddLast(insertitem, dispatcher);
                        this.list.Add(insertitem);
                    }
                    break;

                case Where.After:
                    d = this.GetDispatcher(sibling);
                    if (d != null)
                    {
                        index = this.list.IndexOf(d.Receiver);
                        this.itemToDispatcher.AddAfter(insertitem, dispatcher, d.Receiver);
                        // Inserting at index + 1 places the item directly after the sibling.
                        this.list.Insert(index + 1, insertitem);
                    }
                    else
                    {
                        this.list.Add(insertitem);
                        this.itemToDispatcher.AddLast(insertitem, dispatcher);
                    }
                    break;

                default:
                    this.itemToDispatcher.AddLast(insertitem, dispatcher);
                    this.list.Add(insertitem);
                    break;
            }

            this.InternalEvent = false;
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="removename">Name of child item.</param>
        /// <param name="dispose">True if the <see cref="ElementDispatcher"/> for the removed item is to be disposed.</param>
        /// <returns>The removed ElementDispatcher, if <paramref name="dispose"/> is false.</returns>
        protected override ElementDispatcher RemoveFromCollection(string removename, bool dispose)
        {
            var itemdispatcher = this.GetDispatcher(removename);
            // An unknown name returns null and leaves everything unchanged.
            if (itemdispatcher != null)
            {
                this.InternalEvent = true;
                this.list.Remove(itemdispatcher.Receiver);
                this.InternalEvent = false;
                this.DispatcherMap.Remove(removename);
                this.itemToDispatcher.Remove(itemdispatcher.Receiver);
                // With dispose false the dispatcher stays connected and is handed back to the
                // caller.
                if (dispose)
                    itemdispatcher.Disconnect();
                else
                    return itemdispatcher;
            }
            return null;
        }

        /// <summary>
        /// Renames a child item.
        /// </summary>
        /// <param name="oldName">Old name of item.</param>
        /// <param name="newName">New name of item.</param>
        protected override void RenameChild(string oldName, string newName)
        {
            var itemdispatcher = this.GetDispatcher(oldName);
            if (itemdispatcher != null)
            {
                this.DispatcherMap.Remove(oldName);
                // Dictionary.Add throws if newName is already mapped.
                this.DispatcherMap.Add(newName, itemdispatcher);
                itemdispatcher.Name = newName;
                // Only the last path level is swapped for the new name.
                itemdispatcher.Path = itemdispatcher.Path.RemoveLastPathLevel().AddPath(newName);
            }
        }

        /// <summary>
        /// Replaces a child.
        /// </summary>
        /// <param name="oldItemName">Name of child to replace.</param>
        /// <param name="newItem">ElementDispatcher for the new item to replace with.</param>
        protected override void ReplaceChild(string oldItemName, ElementDispatcher newItem)
        {
            ElementDispatcher olditem;
            if (this.DispatcherMap.TryGetValue(oldItemName, out olditem))
            {
                // The index is read before the old dispatcher is removed. The list slot is
                // overwritten in place below.
                var index = this.list.IndexOf(olditem.Receiver);
                // Need to pass the next item
                var nextdisp = this.itemToDispatcher.Map[olditem.Receiver].Next;

                this.DispatcherMap.Remove(oldItemName);
                this.itemToDispatcher.Remove(olditem.Receiver);
                olditem.Disconnect(); // Do not do this before the item is removed from the binding collection!

                this.DispatcherMap.Add(newItem.Name, newItem);
                var newItemDispatcherNode = new LinkedListNode<ElementDispatcher>(newItem);
                if (nextdisp != null)
                    this.itemToDispatcher.List.AddBefore(nextdisp, newItemDispatcherNode);
                else
                    this.itemToDispatcher.List.AddLast(newItemDispatcherNode);
                this.itemToDispatcher.Map.Add(newItem.Receiver, newItemDispatcherNode);
                this.InternalEvent = true;
                this.list[index] = newItem.Receiver; // NB! After the item has been removed from the ItemsMap!
                this.InternalEvent = false;
            }
        }

        /// <summary>
        /// Moves a child within the list.
        /// </summary>
        /// <param name="itemName">Name of item to move.</param>
        /// <param name="sibling">Name of target sibling.</param>
        /// <param name="where">Reletation to target sibling.</param>
        protected override void MoveChild(string itemName, string sibling, Where where)
        {
            int index;
            ElementDispatcher itemToMove;
            if (!this.DispatcherMap.TryGetValue(itemName, out itemToMove))
                return;
            // An item that is mapped but not in the list is left alone.
            var oldindex = this.list.IndexOf(itemToMove.Receiver);           
            if (oldindex == -1)
                return;
            var receiver = itemToMove.Receiver;
            this.InternalEvent = true;
            switch (where)
            {
                case Where.First:
                    this.itemToDispatcher.Remove(receiver);
                    this.itemToDispatcher.AddFirst(receiver, itemToMove);
                    this.Move(oldindex, 0);
                    break;

                case Where.Last:
                    this.itemToDispatcher.Remove(receiver);
                    this.itemToDispatcher.AddLast(receiver, itemToMove);
                    // Count - 1 is the last index. Move removes the item before reinserting it, so
                    // this stays in range.
                    this.Move(oldindex, this.list.Count - 1);
                    break;

                case Where.Before:
                    var sibdispatcher = this.GetDispatcher(sibling);
                    if (sibdispatcher != null)
                    {
                        index = this.list.IndexOf(sibdispatcher.Receiver);
                        this.itemToDispatcher.Remove(receiver);
                        this.itemToDispatcher.AddBefore(receiver, itemToMove, sibdispatcher.Receiver);
                        // Move removes the item first, so a sibling after the old position shifts
                        // down by one. Example: old 1, sibling 4: after removal the sibling is at
                        // 3, and inserting at 3 places the item before it.
                        this.Move(oldindex, index > oldindex ? index - 1 : index);
                    }
                    break;

                case Where.After:
                    sibdispatcher = this.GetDispatcher(sibling);
                    if (sibdispatcher != null)
                    {
                        index = this.list.IndexOf(sibdispatcher.Receiver);
                        this.itemToDispatcher.Remove(receiver);
                        this.itemToDispatcher.AddAfter(receiver, itemToMove, sibdispatcher.Receiver);
                        // Example with the sibling later: old 1, sibling 4: the sibling moves to
                        // 3, and inserting at 4 places the item after it. With the sibling
                        // earlier: old 4, sibling 1: inserting at 2 places it after.
                        this.Move(oldindex, index > oldindex ? index : index + 1);
                    }
                    break;
            }
            this.InternalEvent = false;
        }

        /// <summary>The list actually bound to through reflection (if it is implements IList)</summary>
        private IList list;

        /// <summary>Commands to be sent to the MSE.</summary>
        private readonly List<CollectionCommand> toSend = new List<CollectionCommand>();

        /// <summary>Mapping from bound child items to their ElementDispatchers, kept in list order.</summary>
        private ItemNodeMap itemToDispatcher = new ItemNodeMap();

        /// <summary>
        /// A mapping class to wrap the ItemToProperty mapping. We want to store both the ItemsDispatcherMap node, and the dispatcher.
        /// Also we want to keep the object-to-dispatcher mapping sorted with references to "next" and "previous". Thus the full list is kept,
        /// and we need both a dictionary and a list mapping in one.
        /// <para />
        /// The <see cref="Map"/> is sort of a Dictionary of (object, node) struct that also keeps {node.next, node.prev, node.value} references
        /// as if it was a sorted list, while its <see cref="List"/> contains a sorted list of {element}, which is referenced by the Map dictionary.
        /// </summary>
        private class ItemNodeMap
        {
            /// <summary>
            /// A list is kept describing which item belong to which dispatcher, and a full list is kept in order to utilize neighbour references between list items.
            /// Each item is represented as [Item, Dispatcher, Prev, Next].
            /// </summary>
            private readonly Dictionary<object, LinkedListNode<ElementDispatcher>> map =
                new Dictionary<object, LinkedListNode<ElementDispatcher>>();

            /// <summary>
            /// A full listing of mapped ElementDispatchers for the bound children.
            /// </summary>
            private readonly LinkedList<ElementDispatcher> list = new LinkedList<ElementDispatcher>();

            /// <summary>
            /// A full listing of mapped ElementDispatchers for the bound children.
            /// </summary>
            public LinkedList<ElementDispatcher> List { get { return this.list; } }
            /// <summary>
            /// A dictionary for mapping from a child object to a full doubly linked node containing the object and its ElementDispatcher.
            /// </summary>
            public Dictionary<object, LinkedListNode<ElementDispatcher>> Map { get { return this.map; } }

            /// <summary>
            /// Adds a new item to the map and list at the end of the list.
            /// </summary>
            /// <param name="item">Item to add.</param>
            /// <param name="dispatcher">Item dispatcher to add.</param>
            public void AddLast(object item, ElementDispatcher dispatcher)
            {
                var node = new LinkedListNode<ElementDispatcher>(dispatcher);
                this.list.AddLast(node);
                this.map.Add(item, node);
            }

            /// <summary>
            /// Adds a new item to the map and list at the beginning of the list.
            /// </summary>
            /// <param name="item">Item to add.</param>
            /// <param name="dispatcher">Item dispatcher to add.</param>
            public void AddFirst(object item, ElementDispatcher dispatcher)
            {
                var node = new LinkedListNode<ElementDispatcher>(dispatcher);
                this.list.AddFirst(node);
                this.map.Add(item, node);
            }

            /// <summary>
            /// Adds a new item to the map and list, after the sibling item.
            /// </summary>
            /// <param name="item">Item to add.</param>
            /// <param name="dispatcher">Item dispatcher to add.</param>
            /// <param name="sibling">The sibling item to insert after.</param>
            /// <returns>The created node containing the item and dispatcher.</returns>
            public LinkedListNode<ElementDispatcher> AddAfter(object item, ElementDispatcher dispatcher, object sibling)
            {
                var node = new LinkedListNode<ElementDispatcher>(dispatcher);
                // The sibling must already be mapped. Otherwise the dictionary indexer throws
                // KeyNotFoundException.
                this.list.AddAfter(this.map[sibling], node);
                this.map.Add(item, node);
                return node;
            }

            /// <summary>
            /// Adds a new item to the map and list, before the sibling item.
            /// </summary>
            /// <param name="item">Item to add.</param>
            /// <param name="dispatcher">Item dispatcher to add.</param>
            /// <param name="sibling">The sibling item to insert before.</param>
            public void AddBefore(object item, ElementDispatcher dispatcher, object sibling)
            {
                var node = new LinkedListNode<ElementDispatcher>(dispatcher);
                this.list.AddBefore(this.map[sibling], node);
                this.map.Add(item, node);
            }

            /// <summary>
            /// Removes an item from the map and list.
            /// </summary>
            /// <param name="item">The item to remove.</param>
            public void Remove(object item)
            {
                // The item must be mapped. Otherwise the dictionary indexer throws
                // KeyNotFoundException.
                this.list.Remove(this.map[item]);
                this.map.Remove(item);
            }

            /// <summary>
            /// Gets the ElementDispatcher for an item - if found in the map.
            /// </summary>
            /// <param name="item">The item to search the dispatcher for.</param>
            /// <returns>The ElementDispatcher mapped to the item. Null if not found.</returns>
            public ElementDispatcher GetDispatcher(object item)
            {
                LinkedListNode<ElementDispatcher> node;
                if (this.map.TryGetValue(item, out node))
                    return node.Value;
                return null;
            }

            /// <summary>
            /// Clears both the list, and the Map (doubly linked node access).
            /// </summary>
            public void Clear()
            {
                this.list.Clear();
                this.map.Clear();
            }
        }

        /// <summary>
        /// Handles when list items in the children list are replaced with a new object.
        /// The Item of the object to add is contained in <paramref name="e"/>.
        /// </summary>
        /// <param name="e">CollectionChangedEventArgs for the event.</param>
        private void HandleReplace(NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems are paired by position, so each old item is replaced by the
            // new item at the same index.
            for (var i = 0; i < e.OldItems.Count; i++)
            {
                var oldItem = e.OldItems[i];
                var newItem = e.NewItems[i];

                var oldItemDispatcher = this.itemToDispatcher.GetDispatcher(oldItem);
                if (oldItemDispatcher != null)
                {
                    // Need to pass the next item
                    var nextdisp = this.itemToDispatcher.Map[oldItemDispatcher.Receiver].Next;

                    this.itemToDispatcher.Remove(oldItem);
                    this.DispatcherMap.Remove(oldItemDispatcher.Name);

                    // The old name is reused, so the server Replace targets the same path the old
                    // child occupied.
                    var newItemDispatcher = this.BindNewItem(null, oldItemDispatcher.Name, newItem);
                    var command = new CollectionCommand(this)
                    {
                        ItemName = newItemDispatcher.Name,
                        ItemDispatcher = oldItemDispatcher,
                        Command = new Selroto.Mse.MseClient.Protocol.Commands.Replace(oldItemDispatcher.Path, newItemDispatcher.ToXml())
                    };
                    this.toSend.Add(command);
                    var newItemDispatcherNode = new LinkedListNode<ElementDispatcher>(newItemDispatcher);
                    if (nextdisp != null)
                        this.itemToDispatcher.List.AddBefore(nextdisp, newItemDispatcherNode);
                    else
                        this.itemToDispatcher.List.AddLast(newItemDispatcherNode);
                    this.itemToDispatcher.Map.Add(newItemDispatcher.Receiver, newItemDispatcherNode);
                }
            }
        }

        /// <summary>
        /// Handles when list items are removed from the children list.
        /// The position of the removed item(s) is contained in <paramref name="e"/>.
        /// </summary>
        /// <param name="e">CollectionChangedEventArgs for the event.</param>
        private void HandleRemove(NotifyCollectionChangedEventArgs e)
        {
            // The list no longer holds the removed items, so the item before the removed block is
            // still at OldStartingIndex - 1. The first item of the list has no previous sibling.
            var prevSibling = e.OldStartingIndex > 0 ? list[e.OldStartingIndex - 1] : null;
            foreach (var oldItem in e.OldItems)
            {
                var itemdispatcher = this.itemToDispatcher.GetDispatcher(oldItem);
                if (itemdispatcher != null)
                {
                    var command = new CollectionCommand(this)
                    {
                        Item = oldItem,
                        ItemName = itemdispatcher.Name,
                        ItemDispatcher = itemdispatcher,
                        PrevSiblingName = prevSibling != null ? this.itemToDispatcher.GetDispatcher(prevSibling).Name : null,
                        Command = new Selroto.Mse.MseClient.Protocol.Commands.Delete(this.ElementDispatcher.Path.AddPath(this.SubPath).AddPath(itemdispatcher.Name)),
                    };
                    this.DispatcherMap.Remove(itemdispatcher.Name);
                    this.itemToDispatcher.Remove(oldItem);
                    this.toSend.Add(command);
                }
                // When several items are removed, each one's previous sibling is the removed item
                // before it.
                prevSibling = oldItem;
            }
        }

        /// <summary>
        /// Handles when list items are added to the children list.
        /// The Items of the collection to add to is contained in <paramref name="e"/>.
        /// </summary>
        /// <param name="e">CollectionChangedEventArgs for the event.</param>
        private void HandleAdd(NotifyCollectionChangedEventArgs e)
        {
            var iter = 0;
            foreach (var obj in e.NewItems)
            {
                var dispatcher = this.BindNewItem(null, null, obj);
                var xml = dispatcher.ToXml();
                dispatcher.NodeMasks = uint.MaxValue; // Prepare this dispatcher for overwrite on already existing item (to avoid duplicates).
                var command = new CollectionCommand(this) { ItemName = dispatcher.Name };
                // The sub path is created on the server first, so the Insert has a parent to go
                // into.
                this.ElementDispatcher.EnsurePathExists(this.SubPath, null, null, null);
                // The list already contains the new item. Only a position before the last index
                // needs an anchor. Example: Count 5 and position 4 means the item is last, so
                // Where.Last is used.
                if (e.NewStartingIndex + iter < this.list.Count - 1)
                {
                    if (e.NewStartingIndex + iter == 0)
                    {
                        this.itemToDispatcher.AddFirst(obj, dispatcher);
                        command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Insert(this.ElementDispatcher.Path.AddPath(this.SubPath), Where.First, string.Empty, xml);
                    }
                    else
                    {
                        // The item is linked after the list item preceding it. The node before the
                        // new one holds that item's dispatcher, whose name becomes the Insert
                        // anchor.
                        var currentItem = this.itemToDispatcher.AddAfter(obj, dispatcher, this.list[e.NewStartingIndex + iter - 1]).Previous.Value;
                        command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Insert(this.ElementDispatcher.Path.AddPath(this.SubPath), Where.After, currentItem.Name, xml);
                    }
                }
                else
                {
                    this.itemToDispatcher.AddLast(obj, dispatcher);
                    command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Insert(this.ElementDispatcher.Path.AddPath(this.SubPath), Where.Last, string.Empty, xml);
                }
                this.toSend.Add(command);
                iter++;
            }
        }

        /// <summary>
        /// Handles when list items has been resetted in the children list.
        /// </summary>
        private void HandleReset()
        {
            // By the time of a Reset the list is already empty, so the items to delete come from
            // the item map. It is walked from last to first, recording each item's previous
            // sibling.
            for (var lnode = this.itemToDispatcher.List.Last; lnode != null; lnode = lnode.Previous)
            {
                var itemname = lnode.Value.Name;
                var command = new CollectionCommand(this)
                {
                    Item = lnode.Value.Receiver,
                    ItemName = itemname,
                    PrevSiblingName = lnode.Previous == null ? null : lnode.Previous.Value.Name,
                    ItemDispatcher = lnode.Value,
                    Command = new Selroto.Mse.MseClient.Protocol.Commands.Delete(this.ElementDispatcher.Path.AddPath(this.SubPath).AddPath(itemname))
                };
                this.toSend.Add(command);
            }
            // Both maps are cleared after the commands are built, because the commands still read
            // the dispatchers.
            this.DispatcherMap.Clear();
            this.itemToDispatcher.Clear();
        }

        /// <summary>
        /// Handles when list items are moved within the children list.
        /// The index of the item(s) moved is contained in <paramref name="e"/>.
        /// </summary>
        /// <param name="e">CollectionChangedEventArgs for the event.</param>
        private void HandleMove(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewStartingIndex == e.OldStartingIndex)
                return;
            object prevSibling;
            // The list already reflects the move. When moving forward, the old previous neighbour
            // is still at OldStartingIndex - 1. When moving backward, the items in between shifted
            // up by one. Example: [A,B,C,D] with D moved to 1 gives [A,D,B,C], and list[3] = C,
            // which was D's old previous neighbour.
            if (e.NewStartingIndex > e.OldStartingIndex)
                prevSibling = e.OldStartingIndex > 0 ? this.list[e.OldStartingIndex - 1] : null;
            else
                prevSibling = e.OldStartingIndex > 0 ? this.list[e.OldStartingIndex] : null;
            var iter = 0;
            foreach (var obj in e.NewItems)
            {
                var itemdispatcher = this.itemToDispatcher.GetDispatcher(obj);
                var command = new CollectionCommand(this)
                {
                    PrevSiblingName = prevSibling != null ? this.itemToDispatcher.GetDispatcher(prevSibling).Name : null,
                    ItemName = itemdispatcher.Name,
                };
                // The node is unlinked and then relinked at the new position using the same rules
                // as HandleAdd.
                this.itemToDispatcher.Remove(obj);
                if (e.NewStartingIndex + iter < this.list.Count - 1)
                {
                    if (e.NewStartingIndex + iter == 0)
                    {
                        this.itemToDispatcher.AddFirst(obj, itemdispatcher);
                        // The target parent is the item's own path with its last level removed, so
                        // the item is moved within its current parent.
                        command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Move(itemdispatcher.Path, itemdispatcher.Path.RemoveLastPathLevel(), Where.First);
                    }
                    else
                    {
                        var currentItem = this.itemToDispatcher.AddAfter(obj, itemdispatcher, this.list[e.NewStartingIndex + iter - 1]).Previous.Value;
                        command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Move(itemdispatcher.Path, itemdispatcher.Path.RemoveLastPathLevel(), Where.After, currentItem.Name);
                    }
                }
                else
                {
                    this.itemToDispatcher.AddLast(obj, itemdispatcher);
                    command.Command = new Selroto.Mse.MseClient.Protocol.Commands.Move(itemdispatcher.Path, itemdispatcher.Path.RemoveLastPathLevel(), Where.Last);
                }
                this.toSend.Add(command);
                iter++;
            }
        }

        /// <summary>
        /// Handles a collection changing.
        /// </summary>
        /// <param name="sender">The sender of the change event.</param>
        /// <param name="e">The event arguments.</param>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes made by this class itself are ignored, so they are not sent to the server.
            if (this.InternalEvent)
                return;

            if (e.Action == NotifyCollectionChangedAction.Add)
                this.HandleAdd(e);
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                this.HandleRemove(e);
            else if (e.Action == NotifyCollectionChangedAction.Move)
                this.HandleMove(e);
            else if (e.Action == NotifyCollectionChangedAction.Replace)
                this.HandleReplace(e);
            else if (e.Action == NotifyCollectionChangedAction.Reset)
                this.HandleReset();
            // Each command is queued in RollbackQueue before it is sent.
            foreach (var command in this.toSend)
            {
                this.RollbackQueue.Enqueue(command);
                this.ElementDispatcher.MseConnection.SendCommand(command.Command);
            }
            // The queue is cleared so the next change does not send these commands again.
            this.toSend.Clear();
        }

        /// <summary>
        /// Initializes the list (children) - before bindings can be accessed/initialized.
        /// </summary>
        /// <returns>The bound list, or null if it could not be obtained.</returns>
        private IList InitList()
        {
            // The list is read lazily and only once Property and Receiver exist. Until then this
            // returns null and later calls try again.
            if (this.list == null && this.Property != null && this.Receiver != null)
            {
                // The cast throws if the property value is not an IList.
                this.list = (IList)this.Property.GetValue(this.Receiver, null);
                // No use of unhooking this event as long as it is a singleton ListenerTree operated list.
                if (this.list is INotifyCollectionChanged)
                    (this.list as INotifyCollectionChanged).CollectionChanged += this.OnCollectionChanged;
            }
            return this.list;
        }

        /// <summary>
        /// Moves an item, if possible without creating a new collection.
        /// </summary>
        /// <param name="oldIndex">The index to move from.</param>
        /// <param name="newIndex">The index to move to.</param>
        private void Move(int oldIndex, int newIndex)
        {
            // If the collection type has its own Move, it is called so the collection can raise a
            // single Move change. Otherwise the item is removed and reinserted.
            if (Property.PropertyType.GetMethod("Move") != null) // To support ObservableCollection with drag'n'drop
            {
                Property.PropertyType.InvokeMember("Move", BindingFlags.InvokeMethod, null, this.list, new object[] { oldIndex, newIndex });
            }
            else // If not using "Move" move item manually.
            {
                var item = this.list[oldIndex];
                this.list.RemoveAt(oldIndex);
                this.list.Insert(newIndex, item);
            }
        }
    }
}
