/*
 * Binds a receiver object to one element of the vdom reached through an MseConnectionModel: it
 * fills the receiver's bound properties from XML, applies vdom events to it, and turns the
 * receiver's property changes into SetAttribute, SetChildText, Replace or AddChild calls. A
 * binding tree (BindingsRoot, from an XmlBindingsInspector built lazily for the receiver) maps
 * sub-paths to bindings, and NodeMasks records which of its nodes currently exist in the vdom. The
 * usual order is LoadXml, then the OnXml callback (which registers with the listener tree and
 * fills), then OnVDomEvent calls that walk sub-paths through nested dispatchers into ProcessEvent.
 * Completion is counted through IncompleteChildren and CompleteEvent, while internalEvent and
 * dispatchArgs keep updates that came from the vdom from being sent back to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Text;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;
using Selroto.Collections;
using System.Reflection;

namespace Selroto.Mse.MseClient.ListenerTree
{
	public class ElementDispatcher : NotifyPropertyChangedBase
	{
		/// <summary>
		/// True while an update that came from the vdom is being applied, so that
		/// OnReceiverPropertyChanged ignores the property changes it causes.
		/// </summary>
		private bool internalEvent;
		private bool isComplete;
		/// <summary>
		/// Set once a fill has finished. It decides whether the root is refilled or filled, and it
		/// holds back completion in the IncompleteChildren setter. RemovePath on the root clears
		/// it.
		/// </summary>
		private bool filled;
		/// <summary>
		/// Tracks whether OnReceiverPropertyChanged is subscribed to the receiver, so that the
		/// handler is added at most once and can be detached while XML is being applied.
		/// </summary>
		private bool notifyListenerAdded;
		/// <summary>
		/// The event currently being applied. OnReceiverPropertyChanged compares against it to
		/// avoid sending back the value that just arrived.
		/// </summary>
		private VDomEventArgs dispatchArgs;
		private XmlBindingsInspector xmlBindingsInspector;
		private int incompleteChildren;
		private string path;
		private object receiver;
		/// <summary>
		/// Sized from the inspector's BindingInstanceDataCount when the inspector is created. It
		/// stays null when that count is zero or before any inspector exists.
		/// </summary>
		private BindBase[] bindingInstanceData;
		/// <summary>
		/// Bit set of the binding nodes present in the vdom. Each BindingsNode contributes its own
		/// NodeMask bit.
		/// </summary>
		private uint nodeMasks;

		public VdomEventHandler ChildEvent { get; set; }
		public object Receiver {
			get => receiver;
			private set {
				// Replacing a non-null receiver with a different one tears down the old receiver:
				// it unsubscribes, clears the holder back-reference and disposes instance data. It
				// also drops the inspector, so that the next access rebuilds bindings for the new
				// receiver's type.
				if (receiver != null && value != receiver) {
					if (notifyListenerAdded) {
						(receiver as INotifyPropertyChanged).PropertyChanged -= OnReceiverPropertyChanged;
						notifyListenerAdded = false;
					}
					if (receiver is IDispatcherHolder) {
						(receiver as IDispatcherHolder).Dispatcher = null;
					}
					DisconnectAllInstanceData();
					bindingInstanceData = null;
					xmlBindingsInspector = null;
					receiver = null;
					// Handlers run while receiver is still null, before the new value is stored
					// below.
					if (isComplete && IsCompleteAndReceiverChanged != null) {
						IsCompleteAndReceiverChanged(this);
					}
				}
				// Assigning the first receiver, or the same receiver again, skips the teardown;
				// the holder then receives a back-reference to this dispatcher.
				receiver = value;
				if (receiver is IDispatcherHolder) {
					(receiver as IDispatcherHolder).Dispatcher = this;
				}
			}
		}
		public bool Exists => NodeMasks != 0;
		public MseConnectionModel MseConnection { get; set; }

		internal event Action<ElementDispatcher> CompleteEvent;
		internal event Action<ElementDispatcher> IsCompleteAndReceiverChanged;

		internal string Path {
			get => path;
			set {
				// The value is rooted by adding it to "/", and Name becomes its last level.
				path = "/".AddPath(value);
				Name = path.GetLastPathLevel();
				// Pushes the new path and name into the root's BindPath and BindName bindings,
				// then re-paths nested dispatchers. Children dispatchers get path + sub-path +
				// their map key, and inline targets get path + sub-path.
				if (BindingsRoot != null) {
					foreach (var b in BindingsRoot.Bindings) {
						if (b is BindPath) {
							b.SetValue(Path, Receiver);
						}
						if (b is BindName) {
							b.SetValue(Name, Receiver);
						}
					}
				}
				if (bindingInstanceData == null) {
					return;
				}
				foreach (var bid in bindingInstanceData) {
					if (bid is BindChildrenInstanceData bcid && bcid.DispatcherMap != null) {
						foreach (var dp in bcid.DispatcherMap) {
							dp.Value.Path = path.AddPath(bid.SubPath).AddPath(dp.Key);
						}
					}
					if (bid is BindTargetInstanceData btid && btid.InlineTarget && btid.TargetDispatcher != null) {
						btid.TargetDispatcher.Path = path.AddPath(bid.SubPath);
					}
				}
			}
		}
		internal bool IsComplete {
			get => isComplete;
			private set {
				// A change is accepted only when the new value equals (incompleteChildren == 0).
				// With 2 incomplete children, setting true is ignored until ChildCompleted brings
				// the count to 0, and the IncompleteChildren setter then sets it.
				if (isComplete != value && value == (incompleteChildren == 0)) {
					isComplete = value;
					if (Receiver is ICompletable) {
						(Receiver as ICompletable).IsComplete = value;
					}
					if (value && CompleteEvent != null) {
						CompleteEvent(this);
					}
				}
				// Raised on every call made while complete with a receiver, even when the value
				// did not change, so each fill that ends with IsComplete = true raises it again.
				if (isComplete && receiver != null && IsCompleteAndReceiverChanged != null) {
					IsCompleteAndReceiverChanged(this);
				}
			}
		}
		internal string Name { get; set; }
		internal IElementFactory Factory { get; set; }
		internal Type ReceiverType { get; set; }
		internal int IncompleteChildren {
			get => incompleteChildren;
			set {
				incompleteChildren = value;
				// Completion waits for the first fill as well as for all children.
				if (incompleteChildren == 0 && filled && !isComplete) {
					IsComplete = true;
				}
			}
		}
		internal BindingsNode BindingsRoot => XmlBindingsInspector?.BindingsRoot;
		internal uint NodeMasks {
			get => nodeMasks;
			set {
				// Exists is announced only on a zero/non-zero transition: 0 to 4 fires, 4 to 6
				// does not.
				if ((value == 0 && nodeMasks > 0) || (value > 0 && nodeMasks == 0)) {
					nodeMasks = value;
					FirePropertyChanged("Exists");
					return;
				}
				nodeMasks = value;
			}
		}
		internal BindBase[] BindingInstanceData => bindingInstanceData;
		private bool Connected { get; set; }
		private XmlBindingsInspector XmlBindingsInspector {
			get {
				// Created only while a receiver exists. Once the Receiver setter has cleared it,
				// BindingsRoot is null until a new receiver is set.
				if (xmlBindingsInspector == null && Receiver != null) {
					xmlBindingsInspector = MseConnection != null ? MseConnection.GetXmlBindingsInspector(Receiver) : new XmlBindingsInspector(Receiver);
					if (xmlBindingsInspector.BindingInstanceDataCount > 0) {
						bindingInstanceData = new BindBase[xmlBindingsInspector.BindingInstanceDataCount];
					}
				}
				return xmlBindingsInspector;
			}
		}
		/// <summary>
		/// Needs a receiver, because XmlBindingsInspector is null without one.
		/// </summary>
		private Dictionary<string, BindBase> PropertyMap => XmlBindingsInspector.PropertyMap;

		public ElementDispatcher(object receiver)
		{
			Receiver = receiver;
		}
		/// <summary>
		/// Requests the element's XML. OnXml does the connecting and filling when the callback
		/// runs.
		/// </summary>
		public ElementDispatcher(object receiver, MseConnectionModel mseConnection, string path) : this(receiver)
		{
			LoadXml(path, mseConnection, true);
		}
		public ElementDispatcher(object receiver, MseConnection mseConnection, string path) : this(receiver, mseConnection.MseConnectionModel, path)
		{}
		public void Connect(MseConnectionModel mseConnection)
		{
			MseConnection = mseConnection;
			// MseConnection is always replaced, but registration in the listener tree happens only
			// once.
			if (! Connected && mseConnection != null) {
				// when connected to the vdom, the path to this element must exist
				mseConnection.ListenerTree.GetChild(Path, true).AddDispatcher(this);
				Connected = true;
			}
		}
		/// <summary>
		/// Looks up the listener without creating it, then clears Receiver, which disposes instance
		/// data and detaches handlers.
		/// </summary>
		public void Disconnect()
		{
			if (MseConnection != null && Connected) {
				var listener = MseConnection.ListenerTree.GetChild(path, false);
				listener?.RemoveDispatcher(this);
				Connected = false;
			}
			Receiver = null;
		}
		public object GetObjectAt(string fullpath)
		{
			// Plain prefix match on Path. For example, Path "/a/b" and fullpath "/a/b/c/d" give
			// the sub-path "/c/d".
			if (fullpath.StartsWith(Path)) {
				return GetObjectAtSubPath(fullpath.Remove(0, Path.Length));
			}
			return null;
		}
		public object GetObjectAtSubPath(string subPath)
		{
			return GetDispatcherAtSubPath(subPath)?.Receiver;
		}
		public ElementDispatcher GetDispatcherAtSubPath(string subPath)
		{
			if (BindingsRoot == null) {
				return null;
			}
			// Walks the binding tree alongside the path elements. Each element either selects a
			// child dispatcher through a children binding or descends to a named binding child.
			var elements = subPath.GetPathElements();
			var node = BindingsRoot;
			var dispatcher = this;
			var level = 0;
			// Runs elements.Length + 1 times; the last pass (i == 0) consumes no element and only
			// follows a target binding. With ["x","y"], i=2 takes "x", i=1 takes "y", and i=0
			// resolves an inline target at "y", if any.
			for (var i = elements.Length; i >= 0; i--) {
				string pathElement = null;
				if (i > 0) {
					pathElement = elements[level++];
				}
				if (node.TargetBinding != null) {
					var target = node.GetTargetBinding(dispatcher);
					if (target.InlineTarget && target.TargetDispatcher != null) {
						dispatcher = target.TargetDispatcher;
						// Every normal binding (non-children) should have been connected at this point.
						node = dispatcher.BindingsRoot;
						if (node == null) {
							return null;
						}
					}
				}
				// Under a children binding the element is a key into the child dispatchers, and
				// the walk continues in that dispatcher's own binding tree.
				if (i > 0 && node.ChildrenBinding != null) {
					dispatcher = node.GetChildrenBinding(dispatcher).GetDispatcher(pathElement);
					if (dispatcher == null) {
						return null;
					}
					node = dispatcher.BindingsRoot;
				} else if (i > 0) {
					if (! node.TryGetChild(pathElement, out node)) {
						return null;
					}
				}
			}
			return dispatcher;
		}

		public string ToXml()
		{
			return ToXml(BindingsRoot, string.Empty, GetNameFromReceiver(), null);
		}
		/// <summary>
		/// Returns without changes when the XML has no element.
		/// </summary>
		public void FillElement(byte[] xml)
		{
			var parser = VdomParser.Create(xml);
			if (! parser.GetChild()) {
				return;
			}
			FillElementFromPath(string.Empty, parser);
		}
		/// <summary>
		/// Falls back to the element's own path when the property is not bound.
		/// </summary>
		public string GetFullPathOfProperty(string propertyName)
		{
			if (PropertyMap.TryGetValue(propertyName, out var rb)) {
				return Path.AddPath(rb.SubPath);
			}
			return Path;
		}
		internal void SetInternalEvent(bool state)
		{
			internalEvent = state;
		}
		internal void ConnectBindings()
		{
			ConnectBindings(BindingsRoot);
		}
		/// <summary>
		/// True only when the sub-path is bound and its bit is set in NodeMasks. BindingsRoot must
		/// exist.
		/// </summary>
		internal bool SubPathExist(string subPath)
		{
			var child = BindingsRoot.GetChild(subPath);
			return child != null && (NodeMasks & child.NodeMask) != 0;
		}
		/// <summary>
		/// Sets connection and path from the caller and fills from XML that has already been
		/// parsed, without fetching anything.
		/// </summary>
		internal void FillElement(string vdomPath, VdomParser xmlParser, MseConnectionModel mseConnection)
		{
			MseConnection = mseConnection;
			Path = vdomPath;
			FillElementFromPath(string.Empty, xmlParser);
		}
		internal void LoadXml(string vdomPath, MseConnectionModel mseConnection, bool logInexistent)
		{
			MseConnection = mseConnection;
			Path = vdomPath;
			mseConnection.GetXml(vdomPath, OnXml, logInexistent);
		}
		/// <summary>
		/// Each call counts one more child and subscribes once; ChildCompleted undoes both when the
		/// child completes.
		/// </summary>
		internal void AddIncompleteChild(ElementDispatcher child)
		{
			IncompleteChildren++;
			child.CompleteEvent += ChildCompleted;
		}
		/// <summary>
		/// Serializes one binding node and its subtree. Tag, attributes, text and inner XML come
		/// from the node's bindings, children bindings append their items, and bound child nodes
		/// recurse with their map key as name.
		/// </summary>
		internal string ToXml(BindingsNode currentNode, string tag, string name, Dictionary<string, string> attributes)
		{
			var tree = new StringBuilder();
			var text = string.Empty;
			string innerXml = null;
			var xmlDispatcher = string.Empty;
			BindTargetInstanceData targetInstanceData = null;

			// Attributes already in the dictionary win because later ones are skipped by
			// ContainsKey. "name" is excluded here because it is written from the name argument.
			if (attributes == null) {
				attributes = new Dictionary<string, string>();
			}
			foreach (var b in currentNode.Bindings) {
				if (b is BindTagName btn) {
					tag = (string)btn.GetValue(Receiver);
				} else if (b is BindAttribute bat) {
					var attrName = bat.AttributeName;
					if (!attrName.Equals("name") && !attributes.ContainsKey(attrName)) {
						attributes.Add(attrName, b.GetValueAsString(Receiver));
					}
				} else if (b is BindText btt) {
					text = b.GetValueAsString(Receiver);
				} else if (b is BindAttributes bats) {
					// Reads each entry's Key and Value through reflection and converts the key
					// with the binding's Converter before using it as the attribute name.
					var attributesList = b.GetValue(Receiver);
					if (attributesList is IDictionary) {
						foreach (var kv in attributesList as IEnumerable) {
							var attributeKey = (string)kv.GetType().GetProperty("Key").GetValue(kv, null);
							var attributeValue = kv.GetType().GetProperty("Value").GetValue(kv, null);
							var attrName = bats.Converter.ConvertToNative(attributeKey);
							if (!attrName.Equals("name") && !attributes.ContainsKey(attrName)) {
								attributes.Add(attrName, b.GetValueString(attributeValue));
							}
						}
					}
				} else if (b is BindTarget btr) {
					targetInstanceData = (BindTargetInstanceData)currentNode.GetBinding(btr, this);
				} else if (b is BindInnerXml io) {
					innerXml = (string)io.GetValue(receiver);
				} else if (b is BindExists && !SubPathExist(b.SubPath)) {
					// When connected, the path must "exist" in order to send the content in replace, insert and other
					// commands that require the path to exist.
					return string.Empty;
				}
			}

			// An inline target can serialize the whole element. Only when it returns empty does
			// this method build the element itself.
			if (targetInstanceData != null) {
				xmlDispatcher = targetInstanceData.ToXml(attributes, name);
			}
			if (string.IsNullOrEmpty(xmlDispatcher)) {
				if (string.IsNullOrEmpty(tag)) {
					// Without a tag binding the tag is "entry". The name attribute is left out
					// when it equals the tag: name "entry" gives <entry>, name "x" gives <entry
					// name="x">.
					tag = "entry";
				}
				tree.Append('<').Append(tag);
				if (! string.IsNullOrEmpty(name) && !name.Equals(tag)) {
					tree.Append(" name=\"").Append(SecurityElement.Escape(name)).Append("\"");
				}
				foreach (var attributeElem in attributes) {
					if (! string.IsNullOrEmpty(attributeElem.Value)) {
						tree.Append(' ').Append(attributeElem.Key).Append("=\"").Append(SecurityElement.Escape(attributeElem.Value)).Append('"');
					}
				}
				// Inner XML is inserted unescaped and takes precedence over the escaped text.
				// Attributes with empty values were skipped above.
				tree.Append('>').Append(innerXml ?? SecurityElement.Escape(text));

				var cbi = currentNode.GetChildrenBinding(this);
				cbi?.ToXml(tree);

				if (currentNode.Children != null) {
					foreach (var node in currentNode.Children) {
						tree.Append(ToXml(node.Value, string.Empty, node.Key, null));
					}
				}
				tree.Append("</").Append(tag).Append('>');
			} else {
				tree.Append(xmlDispatcher);
			}
			return tree.ToString();
		}

		/// <summary>
		/// Returns true only when the node already exists, so the caller can send its update
		/// directly. Otherwise it builds the missing chain as XML, with the attribute on the target
		/// node and innerXml innermost, and sends one AddChild under the nearest existing ancestor.
		/// It returns false because that XML already carries the value. An unbound sub-path also
		/// returns false.
		/// </summary>
		internal bool EnsurePathExists(string subPath, string attributeName = null, string attributeValue = null, string innerXml = null)
		{
			var node = BindingsRoot.GetChild(subPath);

			if (node != null) {
				var existenceMask = NodeMasks;
				if ((NodeMasks & node.NodeMask) == 0) {
					var addNodes = new List<BindingsNode>();
					var currentNode = node;
					// Marks each missing node as present while climbing. Running out of parents
					// means no ancestor exists, so the mask is restored and nothing is sent.
					while ((NodeMasks & currentNode.NodeMask) == 0) {
						addNodes.Add(currentNode);
						NodeMasks |= currentNode.NodeMask;
						currentNode = currentNode.Parent;
						if (currentNode == null) {
							NodeMasks = existenceMask;
							return false;
						}
					}
					// Collects the non-empty names from the existing ancestor up to the root,
					// giving the path under which the new XML is added.
					var pathLevel = new List<string>();
					while (currentNode != null) {
						if (! string.IsNullOrEmpty(currentNode.Name)) {
							pathLevel.Add(currentNode.Name);
						}
						currentNode = currentNode.Parent;
					}
					pathLevel.Reverse();
					addNodes.Reverse();
					var element = string.Empty;
					var endElement = string.Empty;
					// addNodes was reversed, so elements open from the outermost missing node
					// inward. endElement is prepended so that the closing tags nest in the
					// opposite order.
					foreach (var addNode in addNodes) {
						var tagName = string.Empty;
						var name = addNode.Name;
						foreach (var bind in addNode.Bindings) {
							if (bind is BindTagName btn) {
								tagName = btn.GetValue(Receiver).ToString();
							}
						}
						if (string.IsNullOrEmpty(tagName)) {
							tagName = "entry";
						}
						element += "<" + tagName;
						if (!string.IsNullOrEmpty(name) && !name.Equals(tagName)) {
							element += " name=\"" + name + "\"";
						}
						if (addNode == node && !string.IsNullOrEmpty(attributeName)) {
							element += " " + attributeName + "=\"" + SecurityElement.Escape(attributeValue) + "\"";
						}
						element += ">";
						endElement = "</" + tagName + ">" + endElement;
					}
					if (! string.IsNullOrEmpty(innerXml)) {
						element += innerXml;
					}
					// For example, if neither "a" nor "a/b" exists and no tag bindings apply, this
					// sends <entry name="a"><entry name="b" attr="v">inner</entry></entry>.
					var fullPath = element + endElement;
					MseConnection.AddChild(Path.AddPath(pathLevel.SlashText()), fullPath);
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies an event already resolved to this dispatcher and one of its binding nodes.
		/// </summary>
		internal void ProcessEvent(VDomEventArgs args, BindingsNode node)
		{
			switch (args.EventType) {
				case VdomEventType.attribute_changed: {
						dispatchArgs = args;
						internalEvent = true;
						node.SetAttribute(args.Name, args.ValueString, Receiver, this);
						internalEvent = false;
						dispatchArgs = null;
						break;
					}
				case VdomEventType.text_changed: {
						dispatchArgs = args;
						internalEvent = true;
						node.SetTextValue(args.ValueString, Receiver, this);
						internalEvent = false;
						// A sub-tree binding on the node makes a text change re-fetch that
						// sub-tree's XML, which OnSubXml then fills.
						var innerXml = node.GetSubTreeBinding();
						if (innerXml != null) {
							MseConnection.GetXml(path.AddPath(innerXml.SubPath), OnSubXml);
						}
						dispatchArgs = null;
						break;
					}
				// Renaming the root changes Path, which also re-paths nested dispatchers. Renaming
				// a sub-node removes the old node and sets the bit of the node bound to the new
				// name, if there is one.
				case VdomEventType.renamed: {
						dispatchArgs = args;
						node.SetAttribute(args.Name, args.ValueString, Receiver, this);
						dispatchArgs = null;
						if (node == BindingsRoot) {
							Path = Path.RemoveLastPathLevel().AddPath(args.ValueString);
						} else {
							internalEvent = true;
							RemovePath(node);
							internalEvent = false;
							var renamedSubPath = args.SubPath.RemoveLastPathLevel().AddPath(args.ValueString);
							if (BindingsRoot != null) {
								var renamedBindingNode = BindingsRoot.GetChild(renamedSubPath);
								if (renamedBindingNode != null) {
									NodeMasks = NodeMasks | renamedBindingNode.NodeMask;
								}
							}
						}
						break;
					}
				case VdomEventType.removed: {
						internalEvent = true;
						RemovePath(node);
						internalEvent = false;
						break;
					}
				case VdomEventType.inserted: {
						var parser = VdomParser.Create(args.Value);
						if (parser.GetChild()) {
							FillElementFromPath(args.SubPath, parser);
						}
						break;
					}
				// A replacement at the root with a factory or ReceiverType either refills the
				// same-type receiver in place or swaps in a new receiver and fills it. Any other
				// replacement is refilled at its sub-path.
				case VdomEventType.replaced: {
						var parser = VdomParser.Create(args.Value);
						if (parser.GetChild()) {
							var subPath = args.SubPath;
							if (string.IsNullOrEmpty(subPath)) {
								if (Factory != null || ReceiverType != null) {
									if (TryReuseReceiver(parser, out var newReceiver)) {
										break;
									}
									Receiver = newReceiver;
									FillElementFromPath(string.Empty, parser);
									break;
								}
							} else if (args.FullPath.GetLastPathLevel() != parser.NodeName) {
								internalEvent = true;
								RemovePath(node);
								internalEvent = false;
								subPath = subPath.RemoveLastPathLevel().AddPath(parser.NodeName);
							}
							ReFillElementFromPath(subPath, parser);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Runs only while Name is empty. The last BindName or name-attribute binding in iteration
		/// order wins, the tag name is used as a fallback, and the result stays cached in Name.
		/// </summary>
		internal string GetNameFromReceiver()
		{
			if (string.IsNullOrEmpty(Name)) {
				string tagName = null;
				foreach (var b in BindingsRoot.Bindings) {
					if (b is BindName) {
						Name = (string)b.GetValue(Receiver);
					} else if (b is BindAttribute ba && ba.AttributeName.Equals("name")) {
						Name = (string)b.GetValue(Receiver);
					} else if (b is BindTagName btn) {
						tagName = (string)b.GetValue(Receiver);
					}
				}
				if (string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(tagName)) {
					Name = tagName;
				}
			}
			return Name;
		}
		internal void OnVDomEvent(object sender, VDomEventArgs args)
		{
			// A dispatcher without a receiver that can create one builds and fills it when its own
			// root element is inserted.
			if (receiver == null && (Factory != null || ReceiverType != null) && args.EventType == VdomEventType.inserted && string.IsNullOrEmpty(args.SubPath)) {
				var parser = VdomParser.Create(args.Value);
				if (parser.GetChild()) {
					FillElementFromPath(string.Empty, parser);
				}
				return;
			}
			// An available event re-fetches the full path, and OnSubXml fills whatever lies under
			// this element.
			if (args.EventType == VdomEventType.available) {
				MseConnection.GetXml(args.FullPath, OnSubXml);
				return;
			}
			if (BindingsRoot == null) {
				return;
			}
			var dispatcher = this;
			var node = BindingsRoot;
			// iPath becomes the sub-path handed to ProcessEvent. It is shortened only when the
			// walk moves into a child dispatcher, so that it stays relative to the dispatcher that
			// finally handles the event.
			var iPath = args.SubPath.Trim('/');
			// variables holding the current relative path in the tree that needs to be handled.
			var fullPath = iPath;
			var level = 0;
			var subPath = iPath.GetPathElements();
			// For example, with SubPath "/list/item1/label" and a children binding on "list":
			// "list" descends to that node, "item1" switches to the child dispatcher with iPath
			// "label", and "label" descends in that dispatcher's tree, so the child dispatcher
			// processes "label".
			for (var i = subPath.Length; i > 0; i--) {
				var pathElement = subPath[level++];
				// ChildEvent fires on the dispatcher reached at the last element, with this
				// dispatcher as sender.
				if (i == 1 && dispatcher.ChildEvent != null) {
					dispatcher.ChildEvent(this, args);
				}
				var innerXml = node.GetSubTreeBinding();
				if (innerXml != null) {
					MseConnection.GetXml(path.AddPath(innerXml.SubPath), OnSubXml);
				}
				if (node.TargetBinding != null) {
					var target = node.GetTargetBinding(dispatcher);
					if (target.InlineTarget && target.TargetDispatcher != null) {
						dispatcher = target.TargetDispatcher;
						// Every normal binding should already be connected at this point, though subpath bindings may have targetbindings
						node = dispatcher.BindingsRoot;
					}
				}
				// At the last element, events on a collection item are handled entirely by the
				// children binding.
				if (node.ChildrenBinding != null) {
					var cbi = node.GetChildrenBinding(dispatcher);
					if (i == 1) {
						cbi.ProcessChildEvent(args, pathElement, MseConnection);
						return;
					}
					dispatcher = cbi.GetDispatcher(pathElement);
					if (dispatcher == null) {
						return;
					}
					node = dispatcher.BindingsRoot;
					fullPath = fullPath.Substring(fullPath.IndexOf('/') + 1);
					iPath = fullPath;
				} else {
					// A rename at the last element whose new name is bound sets that node's bit
					// and fetches its XML into the dispatcher that owns it.
					if (i == 1 && args.EventType == VdomEventType.renamed && node.TryGetChild(args.ValueString, out var renamedNode)) {
						dispatcher.NodeMasks |= renamedNode.NodeMask;
						MseConnection.GetXml(args.FullPath.RemoveLastPathLevel().AddPath(args.ValueString), dispatcher.OnSubXml);
					}
					var lastNode = node;
					if (!node.TryGetChild(pathElement, out node)) {
						// A replacement whose old name is unbound is treated as an insert when the
						// new element's name is bound.
						if (i == 1 && args.EventType == VdomEventType.replaced) {
							var replacedParser = VdomParser.Create(args.Value);
							replacedParser.GetChild();
							if (lastNode.TryGetChild(replacedParser.NodeName, out node)) {
								dispatcher.ProcessEvent(new VDomEventArgs(VdomEventType.inserted, args.FullPath.RemoveLastPathLevel().AddPath(replacedParser.NodeName), replacedParser.NodeName, args.Value, args.Name), node);
							}
						}
						return;
					}
					fullPath = i > 1 ? fullPath.Substring(fullPath.IndexOf('/') + 1) : string.Empty;
				}
			}
			dispatcher.ProcessEvent(new VDomEventArgs(args.EventType, args.FullPath, iPath, args.Value, args.Name, args.Where, args.SourceCommand, args.Items), node);
		}
		/// <summary>
		/// Detaches the property handler so that values written from the XML are not sent back.
		/// Child nodes missing from the XML are removed, and a node with no children in the XML
		/// loses all of them.
		/// </summary>
		internal void ReFillElementFromPath(string relpath, VdomParser xmlParser)
		{
			if (notifyListenerAdded) {
				(Receiver as INotifyPropertyChanged).PropertyChanged -= OnReceiverPropertyChanged;
				notifyListenerAdded = false;
			}
			var node = BindingsRoot.GetChild(relpath);
			if (node != null) {
				NodeMasks |= node.NodeMask;
				node.ReFillBindings(xmlParser, this);
				if (xmlParser.GetChild()) {
					ReFillNodes(node, xmlParser);
				} else {
					ClearNodeChildren(node);
				}
			}
			if (!notifyListenerAdded && Receiver is INotifyPropertyChanged) {
				(Receiver as INotifyPropertyChanged).PropertyChanged += OnReceiverPropertyChanged;
				notifyListenerAdded = true;
			}
			// If any children-binding node is absent, the whole tree is walked so that every
			// children binding obtains its instance for this dispatcher anyway.
			if ((NodeMasks & xmlBindingsInspector.ChildrenMask) != xmlBindingsInspector.ChildrenMask) {
				AddHandlersToChildrenCollections(BindingsRoot);
			}
			filled = true;
			IsComplete = true;
		}
		/// <summary>
		/// Returns true only after refilling a receiver of the same type. On false, newItem holds
		/// the replacement to assign, which may be null.
		/// </summary>
		internal bool TryReuseReceiver(VdomParser parser, out object newItem)
		{
			if (Receiver == null || (Receiver is IDispatcherAware dispatcherAware && ! dispatcherAware.IsReuseAllowed())) {
				newItem = CreateReceiver(parser);
				return false;
			}
			bool sameType;
			// A factory that reports the type up front avoids building an item when the type is
			// unchanged. A plain factory builds one and compares types.
			if (Factory != null) {
				if (Factory is IElementFactoryEx factoryEx) {
					var newType = factoryEx.GetElementType(parser);
					if (newType == null) {
						newItem = null;
						return false;
					}
					sameType = newType == Receiver.GetType();
					newItem = sameType ? null : CreateReceiver(parser);
				} else {
					newItem = Factory.CreateElement(parser);
					if (newItem == null) {
						return false;
					}
					sameType = newItem.GetType() == Receiver.GetType();
				}
			} else if (ReceiverType != null && Receiver.GetType() == ReceiverType) {
				newItem = null;
				sameType = true;
			} else {
				newItem = ReceiverType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
				return false;
			}
			if (sameType) {
				ReFillElementFromPath(string.Empty, parser);
			}
			return sameType;
		}

		internal void OnNewReceiverAcknowledged()
		{
			IsComplete = true;
		}

		/// <summary>
		/// Bookmarks the parser so that the factory's reading does not move the position the caller
		/// fills from.
		/// </summary>
		private object CreateReceiver(VdomParser parser)
		{
			if (Factory != null) {
				var bookmark = parser.SetBookmark();
				var newItem = Factory.CreateElement(parser);
				parser.GotoBookmark(bookmark);
				return newItem;
			}
			if (ReceiverType != null) {
				return ReceiverType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
			}
			return null;
		}
		/// <summary>
		/// Entries that are null or not IDisposable are skipped.
		/// </summary>
		private void DisconnectAllInstanceData()
		{
			if (bindingInstanceData == null) {
				return;
			}
			foreach (var bid in bindingInstanceData) {
				if (bid is IDisposable dis) {
					dis.Dispose();
				}
			}
		}
		private void AddHandlersToChildrenCollections(BindingsNode currentNode)
		{
			currentNode.GetChildrenBinding(this);
			if (currentNode.Children != null) {
				foreach (var node in currentNode.Children) {
					AddHandlersToChildrenCollections(node.Value);
				}
			}
		}
		/// <summary>
		/// Ignores the callback when there is no receiver and no way to create one. Otherwise it
		/// connects first so that later events reach this dispatcher.
		/// </summary>
		private void OnXml(string vdomPath, byte[] xml)
		{
			if (Receiver == null && Factory == null && ReceiverType == null) {
				return;
			}

			Connect(MseConnection);

			var parser = VdomParser.Create(xml);
			if (parser.GetChild()) {
				FillElementFromPath(string.Empty, parser);
				return;
			}
			// The XML held no element, so bindings are still connected and the receiver is
			// subscribed and completed, leaving it ready for the element to be created later.
			ConnectBindings();
			if (!notifyListenerAdded && Receiver is INotifyPropertyChanged) {
				(Receiver as INotifyPropertyChanged).PropertyChanged += OnReceiverPropertyChanged;
				notifyListenerAdded = true;
			}
			IsComplete = true;
		}
		/// <summary>
		/// Drops XML outside this element and converts the vdom path into a sub-path relative to
		/// Path.
		/// </summary>
		private void OnSubXml(string vdomPath, byte[] xml)
		{
			if (!vdomPath.StartsWith(Path)) {
				return;
			}
			var iPath = vdomPath.Remove(0, Path.Length);
			var parser = VdomParser.Create(xml);
			parser.GetChild();
			FillElementFromPath(iPath, parser);
		}
		/// <summary>
		/// Creates the receiver if needed, applies bindings at relpath, then subscribes and
		/// completes. isComplete is cleared directly for a new receiver so that the closing
		/// IsComplete = true raises CompleteEvent again.
		/// </summary>
		private void FillElementFromPath(string relpath, VdomParser xmlParser)
		{
			if (Receiver == null && Factory != null) {
				isComplete = false;
				Receiver = Factory.CreateElement(xmlParser);
			} else if (Receiver == null && ReceiverType != null) {
				isComplete = false;
				Receiver = ReceiverType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
			}
			if (notifyListenerAdded) {
				(Receiver as INotifyPropertyChanged).PropertyChanged -= OnReceiverPropertyChanged;
				notifyListenerAdded = false;
			}
			var node = BindingsRoot.GetChild(relpath);
			if (node != null) {
				NodeMasks |= node.NodeMask;
				// A root that was already filled is refilled, which also removes children missing
				// from the XML; any sub-path is filled additively.
				if (filled && string.IsNullOrEmpty(relpath)) {
					node.ReFillBindings(xmlParser, this);
				} else {
					node.FillBindings(xmlParser, this);
				}
				if (xmlParser.GetChild()) {
					if (filled && string.IsNullOrEmpty(relpath)) {
						ReFillNodes(node, xmlParser);
					} else {
						FillNodes(node, xmlParser);
					}
				}
			}
			if (!notifyListenerAdded && Receiver is INotifyPropertyChanged) {
				(Receiver as INotifyPropertyChanged).PropertyChanged += OnReceiverPropertyChanged;
				notifyListenerAdded = true;
			}
			if ((NodeMasks & xmlBindingsInspector.ChildrenMask) != xmlBindingsInspector.ChildrenMask) {
				AddHandlersToChildrenCollections(BindingsRoot);
			}
			filled = true;
			IsComplete = true;
		}
		/// <summary>
		/// Matches sibling elements to bound children by element name and skips unmatched ones. It
		/// recurses only when both the bound child and the XML element have children.
		/// </summary>
		private void FillNodes(BindingsNode node, VdomParser parser)
		{
			do {
				if (node.TryGetChild(parser.NodeName, out var child)) {
					NodeMasks |= child.NodeMask;
					child.FillBindings(parser, this);
					if (child.ChildCount > 0 && parser.GetChild()) {
						FillNodes(child, parser);
					}
				}
			} while (parser.NextSibling());
		}
		private void ClearNodeChildren(BindingsNode node)
		{
			if (node.Children != null) {
				foreach (var child in node.Children) {
					internalEvent = true;
					RemovePath(child.Value);
					internalEvent = false;
				}
			}
		}
		/// <summary>
		/// Starts from a copy of the bound children and removes each one met in the XML. For
		/// example, with bound {a, b} and XML holding only a, b is removed afterwards.
		/// </summary>
		private void ReFillNodes(BindingsNode node, VdomParser parser)
		{
			Dictionary<string, BindingsNode> deleteNodes = null;
			if (node.Children != null) {
				deleteNodes = new Dictionary<string, BindingsNode>(node.Children);
			}
			do {
				if (node.TryGetChild(parser.NodeName, out var child)) {
					deleteNodes?.Remove(parser.NodeName);
					NodeMasks |= child.NodeMask;
					child.ReFillBindings(parser, this);
					if (child.ChildCount > 0 && parser.GetChild()) {
						ReFillNodes(child, parser);
					}
				}
			} while (parser.NextSibling());
			if (deleteNodes != null) {
				internalEvent = true;
				foreach (var delNode in deleteNodes) {
					RemovePath(delNode.Value);
				}
				internalEvent = false;
			}
		}
		/// <summary>
		/// Depth-first over the tree, sharing this dispatcher's instance-data array. The receiver
		/// subscription is added once.
		/// </summary>
		private void ConnectBindings(BindingsNode node)
		{
			if (node == null) {
				return;
			}
			node.ConnectBindings(bindingInstanceData, this);
			if (node.Children != null) {
				foreach (var child in node.Children.Values) {
					ConnectBindings(child);
				}
			}
			if (!notifyListenerAdded && Receiver is INotifyPropertyChanged) {
				(Receiver as INotifyPropertyChanged).PropertyChanged += OnReceiverPropertyChanged;
				notifyListenerAdded = true;
			}
		}
		/// <summary>
		/// Unsubscribes so that each registration counts down exactly once.
		/// </summary>
		private void ChildCompleted(ElementDispatcher child)
		{
			child.CompleteEvent -= ChildCompleted;
			IncompleteChildren--;
		}

		/// <summary>
		/// Sends receiver changes to the vdom according to the binding kind mapped to the property
		/// name. Changes made while applying vdom events, or from other senders, are ignored.
		/// </summary>
		private void OnReceiverPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (internalEvent) {
				return;
			}
			if (sender != receiver) {
				return;
			}
			// Each branch first skips a value equal to the event being applied to the same path,
			// so the vdom's own update is not echoed back.
			if (PropertyMap.TryGetValue(e.PropertyName, out var binding)) {
				if (binding is BindAttribute ba) {
					if (dispatchArgs != null && dispatchArgs.Name.Equals(ba.AttributeName) && dispatchArgs.FullPath.Equals(Path.AddPath(binding.SubPath)) && ba.Equals(dispatchArgs.ValueString, receiver)) {
						return;
					}
					var value = ba.GetValueAsString(Receiver);
					// When EnsurePathExists returns false, the XML it sent already carried this
					// attribute.
					if (EnsurePathExists(binding.SubPath, ba.AttributeName, value, null)) {
						MseConnection.SetAttribute(Path.AddPath(binding.SubPath), ba.AttributeName, value);
					}
				} else if (binding is BindText bt) {
					if (dispatchArgs != null && bt.Equals(dispatchArgs.ValueString, receiver) && dispatchArgs.FullPath.Equals(Path.AddPath(binding.SubPath))) {
						return;
					}
					var text = (binding as BindText).GetValueAsString(Receiver);
					if (EnsurePathExists(binding.SubPath, null, null, SecurityElement.Escape(text))) {
						MseConnection.SetChildText(Path.AddPath(binding.SubPath), text);
					}
				} else if (binding is BindInnerXml) {
					var value = (binding as BindInnerXml).GetValueAsString(Receiver);
					// Compared case-insensitively. A root-level binding replaces the whole
					// element; a sub-path binding replaces only that node's serialization.
					if (dispatchArgs != null && dispatchArgs.ValueString.Equals(value, StringComparison.InvariantCultureIgnoreCase) && dispatchArgs.FullPath.Equals(Path.AddPath(binding.SubPath))) {
						return;
					}
					if (EnsurePathExists(binding.SubPath, null, null, value)) {
						if (string.IsNullOrEmpty(binding.SubPath)) {
							MseConnection.Replace(Path, ToXml());
						} else {
							var xml = ToXml(BindingsRoot.GetChild(binding.SubPath), null, binding.SubPath.GetLastPathLevel(), null);
							MseConnection.Replace(Path.AddPath(binding.SubPath), xml);
						}
					}
				} else if (binding is BindName) {
					var value = (binding as BindName).GetValueAsString(Receiver);
					if (dispatchArgs != null && dispatchArgs.Value.Equals(value)  && dispatchArgs.Name.Equals("name") && dispatchArgs.FullPath.Equals(Path)) {
						return;
					}
					// Sent as a "name" attribute only when it differs from the current Name; the
					// renamed event then updates Path.
					if (! Name.Equals(value)) {
						MseConnection.SetAttribute(Path, "name", value);
					}
				} else if (binding is BindAttributes) {
					((BindAttributesInstanceData) BindingsRoot.GetBinding(binding, this)).OnCollectionPropertySet();
				} else if (binding is BindTarget) {
					// Non-inline targets only need SetNewTarget. Inline targets are also written
					// into this element's vdom subtree.
					var targetInstanceData = (BindTargetInstanceData) BindingsRoot.GetBinding(binding, this);
					targetInstanceData.SetNewTarget();
					if (! targetInstanceData.InlineTarget) {
						return;
					}
					// create the path to the target since it exist in our tree
					var node = BindingsRoot.GetChild(targetInstanceData.SubPath);
					// Compared to 1, so only a present node whose mask is bit 0 takes this branch.
					if ((NodeMasks & node.NodeMask) == 1) {
						// It must be the bindingsroot* The bindingsroot have to exist for it to be connected to the
						// vdom.
						MseConnection.Replace(Path.AddPath(targetInstanceData.SubPath), targetInstanceData.ToXml(null, targetInstanceData.SubPath.GetLastPathLevel()));
					} else if (node.Parent != null) {
						if ((NodeMasks & node.Parent.NodeMask) == 0) {
							// create the rest of the path if it doesnt exist, we aren't concerned about attributes and
							// innerXml since they are null and the bindingnode is not included anyway.
							EnsurePathExists(targetInstanceData.SubPath.RemoveLastPathLevel(), null, null, null);
						}
						// add the sub-path only, since it is connected to the vdom the path to this object exist
						MseConnection.AddChild(Path.AddPath(targetInstanceData.SubPath.RemoveLastPathLevel()), targetInstanceData.ToXml(null, targetInstanceData.SubPath.GetLastPathLevel()));
					}
				}
			}
		}
		/// <summary>
		/// Clears bindings and the existence bit of the node and, recursively, of its children.
		/// </summary>
		private void RemovePath(BindingsNode node)
		{
			if (node == null) {
				return;
			}
			// Removing the root marks the element unfilled. A dispatcher that can recreate its
			// receiver drops it (the setter tears it down) and leaves the masks unchanged;
			// otherwise listeners are told and the tree is cleared.
			if (node == BindingsRoot) {
				filled = false;
				if (Factory != null || ReceiverType != null) {
					Receiver = null;
					return;
				} else if (IsCompleteAndReceiverChanged != null) {
					IsCompleteAndReceiverChanged(this);
				}
			}
			node.Clear(this);
			NodeMasks = NodeMasks & ~node.NodeMask;

			if (node.Children != null) {
				foreach (var child in node.Children.Values) {
					RemovePath(child);
				}
			}
		}
	}
}
