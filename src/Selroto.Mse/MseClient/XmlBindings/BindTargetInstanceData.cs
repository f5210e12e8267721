/*
 * Holds one receiver's state for a BindTarget binding. The bound property holds either an inline
 * child object, built from nested XML and driven by its own ElementDispatcher, or a reference by
 * path, resolved through the connection's listener tree to a dispatcher that may be shared. The
 * TargetDispatcher setter is where event subscriptions, the owner's IncompleteChildren count and
 * the value written into the property are kept in step. FillData does the first load. ReFillData
 * compares new XML with the stored tag, refPath and exists values and rebuilds only what changed.
 * HandleSetAttribute and HandleSetText apply incremental updates, and ToXml writes the state back.
 */
namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Security;
    using System.Text;

    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.XmlParser;
    using Selroto.Utilities.General;
    using Selroto.Utilities.Logging;

    internal class BindTargetInstanceData : BindBase, IDisposable
    {
        /// <summary>
        /// Shared description of the binding (sub-path, bound property, factory, inline rules);
        /// this class adds the state for one receiver.
        /// </summary>
        private readonly BindTarget targetBinding;

        /// <summary>
        /// The owner's dispatcher: its Receiver is the object whose property is set here, and its
        /// IncompleteChildren count is adjusted here.
        /// </summary>
        private readonly ElementDispatcher dispatcher;

        /// <summary>
        /// Target dispatcher, inline or referenced; the TargetDispatcher setter does the event and
        /// counter bookkeeping, and direct writes to this field skip it.
        /// </summary>
        private ElementDispatcher targetDispatcher;

        /// <summary>
        /// Tag of the last parsed node, reused by ToXml.
        /// </summary>
        private string tag;

        /// <summary>
        /// Referenced path with surrounding whitespace trimmed and newlines removed; for example
        /// "\n /a/b \n" becomes "/a/b".
        /// </summary>
        private string refPath;

        /// <summary>
        /// False only when the ref node's exists attribute is "no"; any other value counts as
        /// existing.
        /// </summary>
        private bool exists;

        public BindTargetInstanceData(BindTarget binding, ElementDispatcher dispatcher)
        {
            this.targetBinding = binding;
            this.dispatcher = dispatcher;
        }

        internal override string SubPath
        {
            get
            {
                return this.targetBinding.SubPath;
            }
        }

        internal override PropertyInfo Property
        {
            get
            {
                return this.targetBinding.Property;
            }

            set
            {
                this.targetBinding.Property = value;
            }
        }

        /// <summary>
        /// Set from targetBinding.IsInline for the current XML.
        /// </summary>
        internal bool InlineTarget { get; private set; }

        internal ElementDispatcher TargetDispatcher
        {
            get
            {
                return this.targetDispatcher;
            }

            private set
            {
                // Assigning the same dispatcher again does nothing, so handlers are never
                // subscribed twice.
                if (this.targetDispatcher == value)
                {
                    return;
                }

                // An unfinished old target still counts among the owner's incomplete children, so
                // it is taken off the count; once a target has completed,
                // TargetDispatcher_Complete has already decremented it.
                if (this.targetDispatcher != null)
                {
                    this.targetDispatcher.CompleteEvent -= this.TargetDispatcher_Complete;
                    this.targetDispatcher.IsCompleteAndReceiverChanged -= this.TargetDispatcher_IsCompleteAndReceiverChanged;
                    if (!this.dispatcher.IsComplete && !this.targetDispatcher.IsComplete)
                    {
                        this.dispatcher.IncompleteChildren--;
                    }
                }

                this.targetDispatcher = value;
                if (this.targetDispatcher != null)
                {
                    // A complete target is exposed at once. An unfinished one adds one incomplete
                    // child and leaves the property null until TargetDispatcher_Complete fills it.
                    if (this.targetDispatcher.IsComplete)
                    {
                        this.Property.SetValue(this.dispatcher.Receiver, this.targetDispatcher.Receiver, null);
                    }
                    else
                    {
                        this.dispatcher.IncompleteChildren++;
                        this.Property.SetValue(this.dispatcher.Receiver, null, null);
                    }

                    // Subscribed after the value is written, so the handlers see only later
                    // changes.
                    this.targetDispatcher.CompleteEvent += this.TargetDispatcher_Complete;
                    this.targetDispatcher.IsCompleteAndReceiverChanged += this.TargetDispatcher_IsCompleteAndReceiverChanged;
                }
                else
                {
                    // Clearing the target also clears the owner's property.
                    this.Property.SetValue(this.dispatcher.Receiver, null, null);
                }
            }
        }

        public void Dispose()
        {
            // Going through the setter unsubscribes from the target and corrects the counter.
            this.TargetDispatcher = null;
        }

        /// <summary>
        /// Has no effect; this binding changes the property only through its target dispatcher, as
        /// in the methods below.
        /// </summary>
        internal override void SetValue(string value, object receiver)
        {
        }

        /// <summary>
        /// Wraps the object the property already holds in a new dispatcher whose path is the
        /// owner's path plus SubPath, then connects its bindings; this applies only to bindings
        /// that allow inline targets.
        /// </summary>
        internal void SetNewTarget()
        {
            if (!this.targetBinding.CanBeInline)
            {
                return;
            }

            this.InlineTarget = true;

            var inlineTarget = this.Property.GetValue(this.dispatcher.Receiver, null);
            if (inlineTarget == null)
            {
                this.targetDispatcher = null;
                return;
            }

            // The new dispatcher shares the owner's MSE connection.
            this.targetDispatcher = new ElementDispatcher(inlineTarget) { MseConnection = this.dispatcher.MseConnection, Path = this.dispatcher.Path.AddPath(this.SubPath) };
            this.targetDispatcher.ConnectBindings();
        }

        internal override void FillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            this.tag = xmlParser.NodeTag;
            this.InlineTarget = this.targetBinding.IsInline(xmlParser);
            if (this.InlineTarget)
            {
                // If the XML is inline but the binding cannot be inline, nothing is built and the
                // property is left as it is.
                if (this.targetBinding.CanBeInline)
                {
                    this.InitInlineItem(this.targetBinding.CreateItem(xmlParser), xmlParser);
                }
            }
            else
            {
                // For a ref node, the text content is the target path. For example, <ref
                // exists="no">/a/b</ref> gives refPath "/a/b" and exists false, so LoadTarget only
                // drops any current target.
                this.exists = !xmlParser.GetAttributeValue("exists").Equals("no");
                this.refPath = xmlParser.ChildText.Trim().Replace("\n", string.Empty);
                this.LoadTarget();
            }
        }

        internal override void ReFillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            this.tag = xmlParser.NodeTag;

            // A switch between the inline and ref forms reuses nothing: the old target is dropped
            // and the new form is built from scratch.
            if (this.InlineTarget != this.targetBinding.IsInline(xmlParser))
            {
                // Inlinity has changed.
                this.InlineTarget = !this.InlineTarget;

                if (this.InlineTarget)
                {
                    // Rebuild the target as inline target.
                    this.Property.SetValue(dispatcher.Receiver, null, null);
                    this.TargetDispatcher = null;
                    if (this.targetBinding.CanBeInline)
                    {
                        this.InitInlineItem(this.targetBinding.CreateItem(xmlParser), xmlParser);
                    }
                }
                else
                {
                    // Remove details about the inline target. (just clean and rebuild)
                    if (this.targetDispatcher != null)
                    {
                        this.Property.SetValue(dispatcher.Receiver, null, null);
                        // The old inline dispatcher was created by this binding, so after it is
                        // detached it is disconnected; FillData then loads the ref form.
                        this.targetDispatcher.IsCompleteAndReceiverChanged -= this.TargetDispatcher_IsCompleteAndReceiverChanged;
                        var oldTarget = this.targetDispatcher;
                        this.TargetDispatcher = null;
                        oldTarget.Disconnect();
                    }

                    this.FillData(xmlParser, dispatcher);
                }

                return; // We are done!
            }

            if (this.InlineTarget)
            {
                if (this.targetBinding.CanBeInline)
                {
                    // In the same inline form, the existing dispatcher first tries to reuse its
                    // receiver for the new XML; only when that fails is a new dispatcher built
                    // around the item it returns.
                    if (this.targetDispatcher != null)
                    {
                        object reusedItem;
                        if (!this.targetDispatcher.TryReuseReceiver(xmlParser, out reusedItem))
                        {
                            this.InitInlineItem(reusedItem, xmlParser);
                        }
                    }
                    else
                    {
                        this.InitInlineItem(this.targetBinding.CreateItem(xmlParser), xmlParser);
                    }
                }
            }
            else
            {
                // Not an inline target.
                if (!xmlParser.ChildText.Equals(this.refPath))
                {
                    this.FillData(xmlParser, dispatcher);
                }
                else
                {
                    // Check for existence.
                    var newExists = !xmlParser.GetAttributeValue("exists").Equals("no");
                    // Same path that was missing and now exists: load it.
                    if (!this.exists && newExists)
                    {
                        this.FillData(xmlParser, dispatcher);
                        return;
                    }

                    // A change from existing to missing reloads only when there is no target with
                    // a receiver; when one is present, nothing changes here.
                    if (this.exists != newExists && !(this.targetDispatcher != null && this.targetDispatcher.Receiver != null))
                    {
                        this.FillData(xmlParser, dispatcher);
                    }
                }
            }
        }

        internal void Clear()
        {
            // Marks the reference as missing and detaches the target, which also nulls the
            // property.
            this.exists = false;
            this.TargetDispatcher = null;
        }

        internal string ToXml(Dictionary<string, string> attributes, string name)
        {
            // Inline targets are written by their own dispatcher under the stored tag. A ref is
            // written as a single element whose text is the path. The result is empty when there
            // is no target dispatcher.
            if (this.InlineTarget)
            {
                if (this.targetBinding.CanBeInline && this.targetDispatcher != null)
                {
                    return this.targetDispatcher.ToXml(this.targetDispatcher.BindingsRoot, this.tag, name, attributes);
                }
            }
            else if (this.targetDispatcher != null)
            {
                var sb = new StringBuilder();
                if (string.IsNullOrEmpty(this.tag))
                {
                    // A missing tag defaults to "ref" and is stored. For example, name "logo", one
                    // attribute with an empty value and path "/a&b" give <ref
                    // name="logo">/a&amp;b</ref>.
                    this.tag = VdomConstants.RefTag;
                }

                sb.Append('<').Append(this.tag);
                // The name attribute is left out when it equals the tag.
                if (!string.IsNullOrEmpty(name) && !name.Equals(this.tag))
                {
                    sb.Append(" name=\"").Append(SecurityElement.Escape(name)).Append('"');
                }

                foreach (var attribute in attributes)
                {
                    // Attributes with empty values are skipped; keys are written without escaping.
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        sb.Append(' ').Append(attribute.Key).Append("=\"").Append(SecurityElement.Escape(attribute.Value)).Append('"');
                    }
                }

                sb.Append('>').Append(SecurityElement.Escape(this.refPath)).Append("</").Append(this.tag).Append('>');

                return sb.ToString();
            }

            return string.Empty;
        }

        internal void HandleSetAttribute(string name, string value)
        {
            // Inline targets receive the change as an attribute_changed event on their own path.
            // For refs, only the "exists" attribute is acted on and other names are ignored.
            if (this.InlineTarget)
            {
                if (this.TargetDispatcher != null)
                {
                    this.TargetDispatcher.ProcessEvent(new VDomEventArgs(VdomEventType.attribute_changed, this.TargetDispatcher.Path, string.Empty, Encoding.UTF8.GetBytes(value), name), this.TargetDispatcher.BindingsRoot);
                }
            }
            else if ("exists".Equals(name))
            {
                // Any value other than "no" means the target exists: the property gets the loaded
                // receiver, or the target is loaded if there is none yet. "no" only clears the
                // property and keeps the dispatcher.
                this.exists = !value.Equals("no");
                if (this.exists)
                {
                    if (this.targetDispatcher == null)
                    {
                        this.LoadTarget();
                    }
                    else
                    {
                        this.Property.SetValue(this.dispatcher.Receiver, this.targetDispatcher.Receiver, null);
                    }
                }
                else
                {
                    this.Property.SetValue(this.dispatcher.Receiver, null, null);
                }
            }
        }

        internal void HandleSetText(string value)
        {
            // Inline text is forwarded as a text_changed event; for refs, a different path
            // detaches the old target and loads the new one.
            if (this.InlineTarget)
            {
                if (this.TargetDispatcher != null)
                {
                    this.TargetDispatcher.ProcessEvent(new VDomEventArgs(VdomEventType.text_changed, this.TargetDispatcher.Path, string.Empty, Encoding.UTF8.GetBytes(value), string.Empty), this.TargetDispatcher.BindingsRoot);
                }
            }
            else if (value != this.refPath)
            {
                this.refPath = value.Trim().Replace("\n", string.Empty);
                this.TargetDispatcher = null;
                this.LoadTarget();
            }
        }

        /// <summary>
        /// A null item means there is nothing to build. The dispatcher is filled from the parser
        /// before it is assigned, so the setter sees its completion state after filling.
        /// </summary>
        private void InitInlineItem(object item, VdomParser parser)
        {
            if (item == null)
            {
                return;
            }

            var dispatcher = new ElementDispatcher(item) { Factory = this.targetBinding.Factory, ReceiverType = this.Property.PropertyType };

            dispatcher.FillElement(this.dispatcher.Path.AddPath(this.SubPath), parser, this.dispatcher.MseConnection);
            this.TargetDispatcher = dispatcher;
        }

        private void LoadTarget()
        {
            // If the listener for the path already has a dispatcher, it is reused. Otherwise a new
            // dispatcher with no receiver yet is created, registered on the listener and asked to
            // load the path.
            if (!this.InlineTarget && this.exists && !string.IsNullOrEmpty(this.refPath))
            {
                var targetType = this.Property.PropertyType;
                var listener = this.dispatcher.MseConnection.ListenerTree.GetChild(this.refPath, true);
                var loadedDispatcher = listener.GetDispatcher();
                if (loadedDispatcher == null)
                {
                    loadedDispatcher = new ElementDispatcher(null) { Factory = this.targetBinding.Factory, ReceiverType = targetType };
                    listener.AddDispatcher(loadedDispatcher);
                    loadedDispatcher.LoadXml(this.refPath, this.dispatcher.MseConnection, true);
                    this.TargetDispatcher = loadedDispatcher;
                }
                else
                {
                    // Type checking
                    var receiver = loadedDispatcher.Receiver;
                    // A reused dispatcher whose receiver does not fit the property type is logged
                    // and left unbound; a receiver that is still null passes this check.
                    if (receiver != null && !targetType.IsInstanceOfType(receiver))
                    {
                        AppLog.Error("TargetType {0} is not assignable from Dispatcher.Reciever type {1}. Trying to load path: {2}", targetType, receiver.GetType(), this.refPath);
                        return;
                    }

                    this.TargetDispatcher = loadedDispatcher;
                }
            }
            else if (this.targetDispatcher != null && !this.exists)
            {
                this.TargetDispatcher = null;
            }
        }

        private void TargetDispatcher_Complete(ElementDispatcher sender)
        {
            // Writes the completed target's receiver into the property between
            // SetInternalEvent(true) and SetInternalEvent(false), then removes the target from the
            // owner's incomplete count while the owner is still incomplete.
            this.dispatcher.SetInternalEvent(true);
            this.Property.SetValue(this.dispatcher.Receiver, sender.Receiver, null);
            this.dispatcher.SetInternalEvent(false);

            if (!this.dispatcher.IsComplete)
            {
                this.dispatcher.IncompleteChildren--;
            }
        }

        private void TargetDispatcher_IsCompleteAndReceiverChanged(ElementDispatcher sender)
        {
            // Keeps the property in step when a completed target swaps its receiver.
            this.Property.SetValue(this.dispatcher.Receiver, sender.Receiver, null);
        }
    }
}
