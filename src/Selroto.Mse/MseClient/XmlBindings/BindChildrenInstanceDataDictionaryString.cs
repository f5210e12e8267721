/*
 * Binds a dictionary of strings to a collection of entry nodes on the MSE server, where each node
 * name gives a key and the node text gives its value; no per-entry dispatchers are made. mirrormap
 * holds the server-side view, keyed by native node name, while the local dictionary is keyed by
 * ChildrenBinding.Converter's translation of that name. A name that converts to null or empty is
 * kept only in mirrormap. Server data arrives through FillData, ReFillData and ProcessChildEvent,
 * which write the dictionary with InternalEvent set. Local edits raise OnCollectionChanged, whose
 * handlers send Insert, Delete or SetChildText directly, and queue Insert and Delete on
 * RollbackQueue so ProcessChildEvent can recognise their echoes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.MseClient.XmlBindings
{
    internal class BindChildrenInstanceDataDictionaryString : BindChildrenInstanceDataDictionary
    {
        /// <summary>
        /// Server-side mirror mapping each native node name to its node text, including names that
        /// have no local key.
        /// </summary>
        private Dictionary<string, string> mirrormap = new Dictionary<string, string>();

        public BindChildrenInstanceDataDictionaryString(BindChildren binding, ElementDispatcher dispatcher) : base(binding, dispatcher) { }

        public override void Dispose()
        {
            base.Dispose();
            mirrormap.Clear();
        }

        internal override void ToXml(StringBuilder sb)
        {
            if (Dictionary == null)
                return;

            var collection = (IEnumerable) Dictionary;
            // Pairs are read through dynamic so Key and Value work for whatever pair type the
            // dictionary enumerates. Only the key is converted.
            foreach (dynamic pair in collection)
            {
                // the bindchildren.converter converts the key, but not the passed string value it seems;
                // This means the bindvalue should take care of the different ( i.e. uri mapping )
                string key = ChildrenBinding.Converter.ConvertToNative(pair.Key);
                // SecurityElement.Escape makes the name and the value XML-safe; for example, a key
                // a&b is written as name="a&amp;b".
                sb.Append("<entry name=\"").Append(SecurityElement.Escape(key)).Append("\">");
                sb.Append(SecurityElement.Escape(pair.Value)).Append("</entry>");
            }
        }

        internal override void FillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            for (var hasChild = xmlParser.GetChild(); hasChild; hasChild = xmlParser.NextSibling())
            {
                // Only children that match the binding's predicate become entries.
                if (!ChildrenBinding.SatisfiesPredicate(xmlParser))
                    continue;
                var entryValue = xmlParser.ChildText;
                // during initial filling, new entries should be appended, but never added in front using Where.AnywhereButFirst
                // otherwise, an orderby mse element would be completly broken because we aren't able ( due to lack of a child data model )
                // to reproduce the mse internal ordering during initial refill
                AddToCollection(null, entryValue, xmlParser.NodeName, null, Where.Last);
            }
        }

        internal override void ReFillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            if (Dictionary == null)
                return;

            // mirrormap is rebuilt from the server children below. Its entries are added with Add,
            // so matching children must have unique names.
            mirrormap.Clear();
            // entriesToRemove starts as a copy of every local entry. Keys the server still has are
            // struck off, and the rest are removed at the end. For example, local {x:1, y:2}
            // against server children x=3 and z=4 sets x to 3, adds z and removes y.
            var entriesToRemove = new Dictionary<string, string>();
            var collection = (IEnumerable) Dictionary;
            foreach (dynamic pair in collection)
                entriesToRemove[pair.Key] = pair.Value;

            for (var hasChild = xmlParser.GetChild(); hasChild; hasChild = xmlParser.NextSibling())
            {
                if (!ChildrenBinding.SatisfiesPredicate(xmlParser))
                    continue;

                // Update mirror map with new values from MSE
                mirrormap.Add(xmlParser.NodeName, xmlParser.ChildText);

                // the child list (server) delivers the valur in the server domain, 
                // qualified by uri's, so one has to make sure to convert them to the domain of MSEQ 
                // ( The bindchilds.converter allows to do this, but only deals with the element name
                // and not its content ( which can also contain URI's in  mse )
                string key = ChildrenBinding.Converter.ConvertFromNative(xmlParser.NodeName);
                // A name with no local key stays in mirrormap but never reaches the dictionary.
                if (string.IsNullOrEmpty(key))
                    continue;

               if (!Dictionary.Contains(key))
                {
                    InternalEvent = true;
                    Dictionary.Add(key, xmlParser.ChildText);
                    InternalEvent = false;
                }
                else
                {
                    InternalEvent = true;
                    // A key already present locally is updated in place and struck off the removal
                    // list. A key that is new locally is added and was never on that list.
                    Dictionary[key] = xmlParser.ChildText;
                    entriesToRemove.Remove(key);
                    InternalEvent = false;
                }
            }
            // Removals also run under InternalEvent, so none of this reconciliation is sent back
            // to the server as Delete commands.
            InternalEvent = true;
            foreach (var key in entriesToRemove.Keys)
                Dictionary.Remove(key);
            InternalEvent = false;
        }

        internal override void ClearCollection()
        {
            base.ClearCollection();
            mirrormap.Clear();
        }

        internal override void ProcessChildEvent(VDomEventArgs args, string childname, MseClient.Model.MseConnectionModel mseConnection)
        {
            if (Dictionary == null)
                return;

            // The head of RollbackQueue is the oldest local command still waiting for its server
            // echo. Events that match it are consumed rather than applied.
            CollectionCommand cmd = null;
            if (RollbackQueue.Count > 0)
                cmd = RollbackQueue.Peek();

            if (args.EventType == VdomEventType.removed)
            {
                if (cmd != null)
                {
                    // Removing the very child that a pending Delete named is that command's echo:
                    // the local entry is already gone, so the command is only dequeued.
                    if ((cmd.Command is Delete) && cmd.ItemName == childname)
                    {
                        RollbackQueue.Dequeue();
                        return;
                    }
                    // Any event that does not match while a command is pending calls
                    // RollbackChanges first, and then the event is applied.
                    RollbackChanges();
                }
                RemoveFromCollection(childname, true);
            }
            else if (args.EventType == VdomEventType.inserted)
            {
                // args.Value carries the inserted node, so the parser steps into its first child
                // to read the name and text.
                var parser = VdomParser.Create(args.Value);
                if (parser.GetChild())
                {
                    if (cmd != null)
                    {
                        // An insert echo is recognised when the node name and text equal the
                        // pending command's ItemName and Item, as set in HandleAdd. The command
                        // type is not checked.
                        if (cmd.ItemName == parser.NodeName && (string) cmd.Item == parser.ChildText)
                        {
                            RollbackQueue.Dequeue();
                            return;
                        }
                        RollbackChanges();
                    }
                    AddToCollection(null, parser.ChildText, parser.NodeName, null, Where.Last);
                }
            }
            else if (args.EventType == VdomEventType.text_changed)
            {

                // Only names already mirrored are updated. The mirror changes even when the name
                // has no local key.
                if (mirrormap.ContainsKey(childname))
                {
                    var key = ChildrenBinding.Converter.ConvertFromNative(childname);
                    InternalEvent = true;
                    if (!string.IsNullOrEmpty(key))
                        Dictionary[key] = args.ValueString;
                    InternalEvent = false;
                    mirrormap[childname] = args.ValueString;
                }
                else
                    AppLog.Info("We got a text_changed event from mseq, but we do not know the key: " + childname + " on path: " + args.FullPath);
            }
            else if (args.EventType == VdomEventType.replaced)
            {
                // A replaced node can change its name, its value or both. A node that fails the
                // predicate, or that has no child, removes the entry.
                var parser = VdomParser.Create(args.Value);
                if (parser.GetChild())
                {
                    if (ChildrenBinding.SatisfiesPredicate(parser))
                    {
                        // change key (if it has changed, otherwise only value changed)
                        if (!childname.Equals(parser.NodeName))
                        {
                            // A changed name is handled as a removal plus an add, so mirrormap and
                            // the dictionary stay keyed consistently.
                            RemoveFromCollection(childname, true);
                            AddToCollection(null, parser.ChildText, parser.NodeName, null, Where.Last);
                        }
                        else // update child entry
                        {
                            var key = ChildrenBinding.Converter.ConvertFromNative(parser.NodeName);
                            InternalEvent = true;
                            if (!string.IsNullOrEmpty(key))
                                Dictionary[key] = parser.ChildText;
                            mirrormap[parser.NodeName] = parser.ChildText;
                            InternalEvent = false;
                        }
                    }
                    else
                        RemoveFromCollection(childname, true);
                }
                else
                    RemoveFromCollection(childname, true);
            }
            else if (args.EventType == VdomEventType.renamed)
            {
                // args.ValueString holds the new node name.
                RenameChild(childname, args.ValueString);
            }
        }

        internal override void ConnectToChildren()
        {
            // create mirrormap
            var collection = (IEnumerable) Dictionary;
            foreach (dynamic pair in collection)
            {
                // Mirror keys are the converted native names, the same form that ToXml and the
                // handlers write.
                string key = ChildrenBinding.Converter.ConvertToNative(pair.Key);
                mirrormap.Add(key, pair.Value);
                // connecting is not needed for strings
            }
        }

        protected override void AddToCollection(ElementDispatcher dispatcher, object item, string name, string sibling, Where @where)
        {
            if (item == null || Dictionary == null)
                return;

            var key = ChildrenBinding.Converter.ConvertFromNative(name);

            if (mirrormap.ContainsKey(name))
            {
                // A name that is already mirrored is logged along with the whole mirror and the
                // current XML, for diagnosis.
                AppLog.Error("What? The mirrormap already contains key: " + name + " on path: " + dispatcher.Path + "/" + SubPath);
                var maptext = "Mirrormap contains: " + Environment.NewLine;
                foreach (var pair in mirrormap)
                    maptext += pair.Key + " = " + pair.Value + Environment.NewLine;
                AppLog.Error(maptext);
                var sb = new StringBuilder();
                ToXml(sb);
                AppLog.Error(sb.ToString());
            }
            // mirrormap is filled even when the name converts to no local key, so later events for
            // that node can still find it.
            mirrormap.Add(name, item as string);
            if (!string.IsNullOrEmpty(key))
            {
                // An existing local key is overwritten with the server value instead of being
                // skipped, unlike the base class.
                if (!Dictionary.Contains(key))
                {
                    InternalEvent = true;
                    Dictionary.Add(key, item);
                    InternalEvent = false;
                }
                else
                {
                    InternalEvent = true;
                    Dictionary[key] = item;
                    InternalEvent = false;
                }
            }
        }

        protected override ElementDispatcher RemoveFromCollection(string removeName, bool dispose)
        {
            // The mirror is keyed by the native name and the dictionary by its converted key, so
            // each is removed under its own key. Null is returned because no dispatcher exists.
            var key = ChildrenBinding.Converter.ConvertFromNative(removeName);

            mirrormap.Remove(removeName);
            if (!string.IsNullOrEmpty(key))
            {
                InternalEvent = true;
                Dictionary.Remove(key);
                InternalEvent = false;
            }
            return null;
        }

        protected override void RenameChild(string oldName, string newName)
        {
            // The value moves to the new name in the mirror. Locally the old key is removed and
            // the new key is added only if absent, so an existing entry under the new key keeps
            // its own value.
            var val = mirrormap[oldName];
            mirrormap.Remove(oldName);
            mirrormap.Add(newName, val);
            var oldKey = ChildrenBinding.Converter.ConvertFromNative(oldName);
            InternalEvent = true;
            if (!string.IsNullOrEmpty(oldKey) && Dictionary.Contains(oldKey))
                Dictionary.Remove(oldKey);
            var newKey = ChildrenBinding.Converter.ConvertFromNative(newName);
            if (!string.IsNullOrEmpty(newKey) && !Dictionary.Contains(newKey))
                Dictionary.Add(newKey, val);
            InternalEvent = false;
        }

        protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Unlike the base class, each handler sends its own commands instead of collecting
            // them in toSend.
            if (InternalEvent || Dictionary == null)
                return;

            if (e.Action == NotifyCollectionChangedAction.Add)
                HandleAdd(e);
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                HandleRemove(e);
            else if (e.Action == NotifyCollectionChangedAction.Replace)
                HandleReplace(e);
            else if (e.Action == NotifyCollectionChangedAction.Reset)
                HandleReset(e);
        }

        private void HandleReplace(NotifyCollectionChangedEventArgs e)
        {
            // SetChildText changes the node text in place. It is not put on RollbackQueue, and
            // mirrormap is not changed here.
            if (e.NewItems == null) return;

            foreach (dynamic pair in e.NewItems)
            {
                string key = ChildrenBinding.Converter.ConvertToNative(pair.Key);
                if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    ElementDispatcher.MseConnection.SetChildText(
                        ElementDispatcher.Path.AddPath(SubPath).AddPath(key),
                        (string) pair.Value);
                }
            }
        }

        private void HandleRemove(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems == null) return;

            foreach (dynamic pair in e.OldItems)
            {
                string key = ChildrenBinding.Converter.ConvertToNative(pair.Key);
                // Delete one at a time since we need to keep track about which elements should be removed.
                var cmd = new CollectionCommand(this) { ItemName = key, Item = pair.Value };
                // ItemName holds the native name, the form ProcessChildEvent compares with
                // childname. The mirror entry is dropped before the Delete is sent.
                mirrormap.Remove(key);
                cmd.Command =
                    new Delete(ElementDispatcher.Path.AddPath(SubPath).AddPath(key));
                // The command is queued before sending, so the queue keeps send order for matching
                // the echoes.
                RollbackQueue.Enqueue(cmd);
                ElementDispatcher.MseConnection.SendCommand(cmd.Command);
            }
        }

        private void HandleAdd(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null) return;

            foreach (dynamic pair in e.NewItems)
            {
                string key = pair.Key;
                // The entry is mirrored at once because the matching inserted echo is dequeued
                // without calling AddToCollection.
                mirrormap.Add(
                    ChildrenBinding.Converter.ConvertToNative(key),
                    pair.Value);
                // The entry has the same shape ToXml writes; for example, key k and value v give
                // <entry name="k">v</entry> after conversion and escaping.
                var entry = "<entry name=\"" + SecurityElement.Escape(ChildrenBinding.Converter.ConvertToNative(key)) +
                            "\">" + SecurityElement.Escape(pair.Value) + "</entry>";
                // Insert one at a time
                var cmd = new CollectionCommand(this) { ItemName = ChildrenBinding.Converter.ConvertToNative(key), Item = pair.Value };
                // EnsurePathExists(SubPath) runs before the Insert into SubPath is sent.
                ElementDispatcher.EnsurePathExists(SubPath);
                cmd.Command =
                    new Insert(ElementDispatcher.Path.AddPath(SubPath), Where.InSequence, string.Empty, entry);
                RollbackQueue.Enqueue(cmd);
                ElementDispatcher.MseConnection.SendCommand(cmd.Command);
            }
        }

        private void HandleReset(NotifyCollectionChangedEventArgs e)
        {
            // A Reset event carries no item lists, so the deletions come from mirrormap, which
            // still reflects the server.
            var removeKeys = new List<string>();
            foreach (var pair in mirrormap)
            {
                // Convert the key because ToXML does the same, and the key of mirrormap is as serverside, ( mirrormap is a serverside representation)
                // of the local mseq side  dictionary. the conversion should only result in the expectedd presence or absence of uris etc.
                var key = ChildrenBinding.Converter.ConvertToNative(pair.Key);
                // Names whose conversion is empty get no Delete and stay mirrored.
                if (string.IsNullOrEmpty(key)) continue;
                removeKeys.Add(pair.Key);
                // Delete items one at a time
                var cmd = new CollectionCommand(this) { ItemName = pair.Key, Item = pair.Value };
                cmd.Command = new Delete(ElementDispatcher.Path.AddPath(SubPath).AddPath(key));
                RollbackQueue.Enqueue(cmd);
                ElementDispatcher.MseConnection.SendCommand(cmd.Command);
            }
            // Mirror keys are removed after the loop, because changing a Dictionary while
            // enumerating it throws.
            foreach (var key in removeKeys)
                mirrormap.Remove(key);
        }
    }
}
