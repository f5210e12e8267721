/*
 * Mirrors every attribute of an XML node into a string-keyed dictionary property on a receiver
 * object, and pushes changes made to that dictionary back to MSE. BindAttributes holds the shared
 * configuration: the target property, the dictionary's value type and the key converter that maps
 * attribute names to dictionary keys and back. For each dispatcher it creates a
 * BindAttributesInstanceData, which owns the live dictionary for one receiver. That object fills
 * or refills the dictionary from the parser, applies single attribute updates, and listens for
 * collection changes when the dictionary raises them. An internalEvent flag set around its own
 * writes keeps those writes from being echoed back to MSE, and a list of native attribute names
 * records what is currently mirrored so that removals and resets know what to clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Selroto.Utilities.General;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;

namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// Binds all attributes of the node to a dictionary.
    /// </summary>
    public class BindAttributes : BindBaseInstanceData
    {
        /// <summary>
        /// Stays null until a KeyConverter type is set or Converter is first read, which then
        /// installs a default converter.
        /// </summary>
        private IKeyConverter converter;
        private Type keyConverter;

        /// <summary>
        /// Setting a type instantiates it at once through its parameterless constructor; setting
        /// null leaves the current converter in place.
        /// </summary>
        public Type KeyConverter {
            get { return keyConverter; }
            set { keyConverter = value; InitialiseKeyConverter(keyConverter); }
        }

        public string SubPath
        {
            get { return base.SubPath; }
            set { base.SubPath = value; }
        }

        /// <summary>
        /// Validates the bound property type as it is assigned and records the dictionary's value
        /// type in ItemType.
        /// </summary>
        internal override PropertyInfo Property
        {
            get { return base.Property; }
            set
            {
                base.Property = value;
                Type collectionType = value.PropertyType;
                // Non-generic property types pass without validation and leave ItemType unset, so
                // GetItemValue would later reject every value with its unsupported-type exception.
                if (collectionType.IsGenericType)
                {
                    Type[] types = collectionType.GetGenericArguments();
                    // Requires the non-generic IDictionary interface and at least two type
                    // arguments: Dictionary<string, int> passes with ItemType int, while
                    // List<string> or Dictionary<int, string> throws.
                    if (collectionType.GetInterface("IDictionary") != null && types.Length > 1)
                    {
                        if (types[0] != typeof(string))
                            throw new Exception("We only support string as key type");
                        ItemType = types[1];
                        return;
                    }
                    throw new Exception("Unsupported collection received " + collectionType);
                }
            }
        }

        internal IKeyConverter Converter
        {
            get
            {
                // Falls back to a DefaultConverter on first use and keeps it for later calls.
                return converter ?? (converter = new DefaultConverter());
            }
            private set
            {
                converter = value;
            }
        }

        internal Type ItemType
        {
            get;
            private set;
        }

        /// <summary>
        /// Each dispatcher gets its own instance-data object, so several receivers can share this
        /// configuration while each keeps its own dictionary and attribute list.
        /// </summary>
        internal override BindBase CreateInstanceData(ListenerTree.ElementDispatcher dispatcher)
        {
            return new BindAttributesInstanceData(this, dispatcher);
        }

        /// <summary>
        /// Values arrive through the dictionary held by BindAttributesInstanceData rather than as a
        /// single string, so this override ignores them.
        /// </summary>
        internal override void SetValue(string value, object receiver)
        {
            // do nothing.
        }

        /// <summary>
        /// Creates an empty collection of the property's exact type through its parameterless
        /// constructor, assigns it to the receiver and returns it. Returns null when there is no
        /// receiver or the property has no public setter, so callers must handle null.
        /// </summary>
        internal IDictionary CreateAndSetValue(object receiver)
        {
            if (receiver == null)
                return null;
            MethodInfo setter = Property.GetSetMethod();
            if (setter != null && setter.IsPublic)
            {
                IDictionary newCollection = (IDictionary)Property.PropertyType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
                Property.SetValue(receiver, newCollection, null);
                return newCollection;
            }
            return null;
        }

        private void InitialiseKeyConverter(Type keyConverter)
        {
            if (keyConverter != null)
            {
                // Resolves the type by its full name within its own assembly and creates it with
                // its parameterless constructor.
                object k = System.Reflection.Assembly.GetAssembly(keyConverter).CreateInstance(keyConverter.FullName);
                if (k is IKeyConverter)
                {
                    Converter = k as IKeyConverter;
                }
                else
                {
                    throw new System.Exception("Unknown type used as keyconverter: " + keyConverter.FullName);
                }
            }
        }
    }

    /// <summary>
    /// Per-receiver state of an attributes binding. Property and SubPath delegate to the shared
    /// BindAttributes, so setting Property here changes it for every instance.
    /// </summary>
    internal class BindAttributesInstanceData : BindBase, IDisposable
    {
        private BindAttributes attributesBinding;
        private System.Collections.IDictionary dictionary;
        private Selroto.Mse.MseClient.ListenerTree.ElementDispatcher dispatcher;
        /// <summary>
        /// True while this object writes to the dictionary itself, which makes OnCollectionChanged
        /// ignore the resulting events.
        /// </summary>
        private bool internalEvent;
        /// <summary>
        /// Native attribute names currently mirrored into the dictionary; null until a dictionary
        /// is found or created.
        /// </summary>
        private List<string> attributes;

        public BindAttributesInstanceData(BindAttributes binding, Mse.MseClient.ListenerTree.ElementDispatcher disp)
        {
            this.attributesBinding = binding;
            this.dispatcher = disp;
            this.InitDictionary();
        }

        internal override string SubPath
        {
            get
            {
                return attributesBinding.SubPath;
            }
        }

        internal override System.Reflection.PropertyInfo Property
        {
            get
            {
                return attributesBinding.Property;
            }
            set
            {
                attributesBinding.Property = value;
            }
        }

        /// <summary>
        /// Returns the cached dictionary, or on first access creates one via CreateAndSetValue,
        /// subscribes to its change events and starts a fresh attribute list. It stays null while
        /// the receiver is missing or the property cannot be set.
        /// </summary>
        internal IDictionary Dictionary
        {
            get
            {
                if (dictionary == null)
                {
                    dictionary = attributesBinding.CreateAndSetValue(dispatcher.Receiver);
                    if (dictionary != null)
                    {
                        if (dictionary is INotifyCollectionChanged)
                            (dictionary as INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
                        this.attributes = new System.Collections.Generic.List<string>();
                    }
                }
                return dictionary;
            }
        }

        /// <summary>
        /// Unsubscribes before dropping the reference, so the dictionary no longer calls back into
        /// this object.
        /// </summary>
        public void Dispose()
        {
            if (dictionary is INotifyCollectionChanged)
                (dictionary as INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
            if(attributes != null)
                attributes.Clear();
            dictionary = null;
        }

        /// <summary>
        /// Clearing under internalEvent empties the dictionary without telling MSE to delete the
        /// attributes.
        /// </summary>
        internal void Clear()
        {
            this.internalEvent = true;
            if(attributes != null)
                attributes.Clear();
            if (dictionary != null)
                dictionary.Clear();
            this.internalEvent = false;
        }

        /// <summary>
        /// Adds every attribute whose converted key is not null; a null key from the converter
        /// means that attribute is not mirrored.
        /// </summary>
        internal override void FillData(XmlParser.VdomParser xmlParser, ListenerTree.ElementDispatcher dispatcher)
        {
            for (int i = 0; i < xmlParser.AttributeCount; i++)
            {
                string attributeName = xmlParser.GetAttributeName(i);
                string key = attributesBinding.Converter.ConvertFromNative(attributeName);
                if (key != null)
                {
                    if (Dictionary == null) // the Dictionary is null if the collection property was never set. If we use a name converter this might happen. However, it will be set by the client code in due time.
                        return;
                    internalEvent = true;
                    // Uses Add rather than the indexer, so on a standard Dictionary a key that is
                    // already present throws; ReFillData uses the indexer to overwrite instead.
                    dictionary.Add(key, GetItemValue(xmlParser.GetAttributeValue(i)));
                    attributes.Add(attributeName);
                }
            }
            internalEvent = false;
        }


        /// <summary>
        /// Synchronises the dictionary with the node by marking and sweeping. The previous
        /// attribute list becomes the set of removal candidates, and each attribute seen in the
        /// node is written and struck from it.
        /// </summary>
        internal override void ReFillData(XmlParser.VdomParser xmlParser, ListenerTree.ElementDispatcher dispatcher)
        {
            // when this is triggered, the dictionary of attributes shall only contain / well reflect the same attributes 
            // as are in the XMLnode
            List<string> oldNodeRegister = null;
            if (attributes != null) {
                oldNodeRegister = attributes;
                attributes = new List<string>(); 
            }

            internalEvent = true;
            for (int i = 0; i < xmlParser.AttributeCount; i++){
                string attributeName = xmlParser.GetAttributeName(i);
                string key = attributesBinding.Converter.ConvertFromNative(attributeName);
                if (key != null) {
                    if (Dictionary == null) { // the Dictionary is null if the collection property was never set. If we use a name converter this might happen. However, it will be set by the client code in due time.
                        internalEvent = false;
                        return;
                    }
                    dictionary[key] = GetItemValue(xmlParser.GetAttributeValue(i));
                    attributes.Add(attributeName);
                    if (oldNodeRegister != null)
                        oldNodeRegister.Remove(attributeName);
                }
            }
            // Whatever was not seen is gone from the node. For example, with old attributes a and
            // b and a node now holding b and c, the new list is b, c and only the key for a is
            // removed.
            if (oldNodeRegister != null){
                foreach (var node in oldNodeRegister)
                        dictionary.Remove(attributesBinding.Converter.ConvertFromNative(node));
            }
            internalEvent = false;
        }

        internal override void SetValue(string value, object receiver)
        {
            // Do nothing.
        }

        /// <summary>
        /// Applies one attribute change coming from MSE; a null or empty value means the attribute
        /// was removed.
        /// </summary>
        internal void SetAttribute(string attrname, string attrvalue, object receiver)
        {
            string key = attributesBinding.Converter.ConvertFromNative(attrname);
            if (key != null)
            {
                if(Dictionary == null) 
                    return;
                this.internalEvent = true;
                if (string.IsNullOrEmpty(attrvalue))
                {
                    this.attributes.Remove(attrname);
                    if (dictionary.Contains(key))
                        dictionary.Remove(key);
                }
                else
                {
                    // Only a newly added key extends the attribute list, so an update never
                    // records the same name twice.
                    if (dictionary.Contains(key))
                    {
                        dictionary[key] = GetItemValue(attrvalue); 
                    }
                    else
                    {
                        dictionary.Add(key, GetItemValue(attrvalue));
                        this.attributes.Add(attrname);
                    }
                }
                this.internalEvent = false;
            }
        }

        /// <summary>
        /// Called after client code has assigned the collection property. It picks up the assigned
        /// dictionary and sends each of its entries to MSE as an attribute of the bound path.
        /// </summary>
        internal void OnCollectionPropertySet()
        {
            if (dictionary != null)
                return; // this happens when "trying" to set an unset readonly collection.
            MethodInfo propertySet = Property.GetSetMethod();
            if (propertySet == null || !propertySet.IsPublic)
                return; // we can't set the collection, so there is no point in continuing, just return.
            this.InitDictionary();
            if (dictionary != null)
            {
                // The entry type depends on the dictionary's enumerator, which is why GetKey and
                // GetValue read Key and Value by reflection.
                foreach (var item in dictionary)
                {
                    Type t = item.GetType();
                    string attributeName = GetKey(item, t);
                    object itemValue = GetValue(item, t);
                    this.attributes.Add(attributeName);
                    dispatcher.MseConnection.SetAttribute(dispatcher.Path.AddPath(SubPath), attributeName, attributesBinding.GetValueString(itemValue));
                }
            }
        }

        /// <summary>
        /// Reads the entry's Key by reflection so that both DictionaryEntry and KeyValuePair items
        /// work, then maps it to the native attribute name. The cast needs string keys, which the
        /// Property setter enforces.
        /// </summary>
        private string GetKey(object item, Type type)
        {
            string attributeName = (string)type.GetProperty("Key").GetValue(item, null);
            return attributesBinding.Converter.ConvertToNative(attributeName);
        }

        private object GetValue(object item, Type type)
        {
            return type.GetProperty("Value").GetValue(item, null);
        }

        /// <summary>
        /// Forwards changes that client code makes to the dictionary to MSE. An empty attribute
        /// value is the same convention SetAttribute uses for removal.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.internalEvent) {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The list is copied first because it is cleared before the clearing requests are
                // sent.
                var tempAttributes = new List<string>(attributes);
                attributes.Clear();
                foreach (var attr in tempAttributes)
                {
                    // make sure we do not tell MSE to remove the name attribute.
                    if (!attr.Equals("name"))
                        dispatcher.MseConnection.SetAttribute(dispatcher.Path.AddPath(SubPath), attr, string.Empty);
                }
                // The name attribute, if tracked, is still cleared, but only after all the other
                // attributes.
                if (tempAttributes.Contains("name"))
                    dispatcher.MseConnection.SetAttribute(dispatcher.Path.AddPath(SubPath), "name", string.Empty);
                
            }
            // Add and Replace both deliver NewItems, but only Add records a new name, since a
            // replaced key is already tracked. OldItems is handled only when there are no
            // NewItems, as for Remove.
            if (e.NewItems != null) 
            {
                foreach (var newitem in e.NewItems)
                {
                    Type t = newitem.GetType();
                    string key = GetKey(newitem, t);
                    object value = GetValue(newitem, t);
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        this.attributes.Add(key);
                    }
                    dispatcher.MseConnection.SetAttribute(dispatcher.Path.AddPath(SubPath), key, attributesBinding.GetValueString(value));
                }
            } 
            else if (e.OldItems != null)
            {
                foreach (var olditem in e.OldItems)
                {
                    string attributeName = GetKey(olditem, olditem.GetType());
                    dispatcher.MseConnection.SetAttribute(dispatcher.Path.AddPath(SubPath), attributeName, string.Empty);
                    this.attributes.Remove(attributeName);
                }
            }
        }

        /// <summary>
        /// Reads the property's current value rather than creating one, so a read-only property
        /// whose collection the receiver has already set still binds.
        /// </summary>
        private void InitDictionary()
        {
            if (Property != null && dispatcher != null && dispatcher.Receiver != null)
            {
                this.dictionary = (System.Collections.IDictionary)this.Property.GetValue(this.dispatcher.Receiver, null);
                if (this.dictionary != null)
                {
                    if (this.dictionary is INotifyCollectionChanged)
                        (this.dictionary as INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
                    this.attributes = new System.Collections.Generic.List<string>();
                }
            }
        }

        /// <summary>
        /// Turns an attribute string into the dictionary's value type; a parse failure becomes the
        /// type's default value instead of throwing.
        /// </summary>
        private object GetItemValue(string value)
        {
            if (attributesBinding.ItemType == typeof(string))
                return value;
            if (attributesBinding.ItemType == typeof(bool))
            {
                bool result = false;
                // Anything other than "true" or "false" (in any letter case) yields false.
                return bool.TryParse(value, out result) ? result : false;
            }
            if (attributesBinding.ItemType == typeof(Double))
            {
                Double result = 0.0;
                // Commas become decimal points before the invariant parse, so "1,5" gives 1.5;
                // null, empty or unparsable text gives 0.0.
                if (!string.IsNullOrEmpty(value))
                    double.TryParse(value.Replace(',', '.'),
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out result);
                return result;
            }
            if (attributesBinding.ItemType == typeof(int))
            {
                int result = 0;
                // This is an invariant integer parse: "12" gives 12, while "1.5" or empty text
                // gives 0.
                return int.TryParse(value, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out result) ? result : 0;
            }

            // Only string, bool, double and int value types are supported.
            throw new System.Exception("Unsupported type received: " + attributesBinding.ItemType);
        }
    }
}
