using System.Reflection;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;

    using Selroto.Mse.MseClient.Protocol.Commands;

    /// <summary>
    /// Base abstract class of all the other data bind objects.
    /// Each of the Data Bind attributes that can be applied to data properties
    /// declared by user classes (like TextData or TextureData for example)
    /// are inherited from this class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class BindBase : Attribute
    {
        /// <summary>
        /// One cache is shared by every binding attribute in the process, so a transformer type is
        /// looked up or created through it rather than per attribute.
        /// </summary>
        private static readonly TransformersCache Transformers = new TransformersCache();

        /// <summary>
        /// The reflection information regaording the property this data bind attribute decorating.
        /// </summary>
        private PropertyInfo property;

        /// <summary>
        /// Instance of the transformer declared by this binding. If the type of the bound property is scalar
        /// explicit declaration of the transformer is not necessary (but can bu used for customized behavior).
        /// If no transformer either implicit or explicit defined, this field set to null.
        /// When this field is null, the string value will be directly assigned to the string property
        /// or null value will be assigned to a property of any other type.
        /// </summary>
        private ITransformer transformerInstance;

        /// <summary>
        /// Defines a custom data transformer. This property gets only declared type and returns its particular instance.
        /// </summary>
        public virtual Type Transformer { get; set; }

        /// <summary>
        /// If this property is defined, the data corresponding to this binding resides in children XML tree (XmlParser).
        /// </summary>
        internal virtual string SubPath { get; set; }

        /// <summary>
        /// Reflection information about the property this Data Bind object is applied to. This object is used by
        /// the framework to access this property via reflection.
        /// </summary>
        internal virtual PropertyInfo Property
        {
            get
            {
                return this.property;
            }

            set
            {
                this.property = value;
                // The transformer is resolved as soon as the property is known, because Equals
                // relies on this cached instance and never resolves one itself.
                this.transformerInstance = ResolveTransformer(this.property);
            }
        }
        
        #region Public methods

        /// <summary>
        /// Initializes the bound object (object decorated by data bindings) during creation. On this stage, data model
        /// is populated with PropertyBindBase-derived objects (each implements particular protocol either property or
        /// collection). Each of are queried for the corresponding instance data in order to get the data from XML and
        /// initialize the user's object (filling data model).
        /// </summary>
        /// <param name="xmlParser">A 'subtree' of the XML storage that contains particular 'this.Property' to be set.
        /// XmlParser should be positioned at the pare with the same key as 'this' has.</param>
        /// <param name="dispatcher">Element dispatcher (host) of the object. This object is required to get access 
        /// events (through the dispatcher) and fill the children recursively. </param>
        internal virtual void FillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Called once when the model definition changed so the data acceptor (like collection) is replaced:
        /// <code>
        /// [CanModify] List&lt;MyClass&gt; obj = getNewCollection();
        /// </code>
        /// or instance of the handler should be recreated for the same collection:
        /// <code>
        /// [DataBind("items[type:uid]", factory:typeof(MyFactory)]] List&lt;MyClass&gt; obj;
        /// </code>
        /// </summary>
        /// <param name="xmlParser"></param>
        /// <param name="dispatcher"></param>
        internal virtual void ReFillData(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            // By default refilling is the same as the first fill. Subclasses that need to replace
            // their collection handler override this.
            this.FillData(xmlParser, dispatcher);
        }

        /// <summary>
        /// Converts the string value of String type to the value of the bound object's property of the arbitrary type.
        /// For example, the value: " 100" of String type will be converted to Int32(100).
        /// </summary>
        /// <param name="value">A string value that needs to be converted.</param>
        /// <param name="receiver">An object which property the value should be written to.</param>
        internal virtual void SetValue(string value, object receiver)
        {
            // Conversion failures are logged and swallowed, so one bad value from the tree never
            // stops the rest of the object from being filled.
            try
            {
                Type propertyType = this.Property.PropertyType;

                // resolving the transformer belongs only to PropertyBind object
                ITransformer transformer = ResolveTransformer(this.Property);
                // When a transformer exists its result decides everything. If Transform reports
                // failure the property keeps its old value and the direct string path is not
                // tried.
                if (transformer != null)
                {
                    object convertedValue;
                    if (transformer.Transform(propertyType, value, out convertedValue))
                    {
                        this.Property.SetValue(receiver, convertedValue, null);
                    }

                    return;
                }

                // try to assign directly
                if (propertyType == typeof(string))
                {
                    this.Property.SetValue(receiver, value, null);
                }
                else    // error
                {
                    // A non-string property with no transformer is reset to null. For a value-type
                    // property this makes SetValue throw, which the catch below logs.
                    this.Property.SetValue(receiver, null, null);
                }
            }
            catch (Exception ex)
            {
                AppLog.Warning("Converting " + value + " to " + this.Property.PropertyType.ToString()
                    + " threw an exception: " + ex.Message);
                AppLog.Exception(ex);
            }
        }

        /// <summary>
        /// Converts the value of the arbitrary type to String representation.
        /// This is inverse operation of SetValue.
        /// </summary>
        /// <param name="value">A value which needs to be converted to string. If type of the value doesn't match declared type this function may throw an exception.</param>
        /// <returns>String encoding of the given value.</returns>
        internal string GetValueString(object value)
        {
            // Every failure, including a throwing transformer, ends in an empty string rather than
            // an exception.
            try
            {
                ITransformer transformer = this.ResolveTransformer(this.Property);
                if (transformer != null)
                {
                    return transformer.TransformBack(value);
                }

                // Null is written as an empty string only when no transformer exists. With a
                // transformer, TransformBack decides how null is encoded.
                if (value == null)
                {
                    return string.Empty;
                }

                // A value that is neither null nor a string, with no transformer, falls through to
                // the empty string at the end.
                if (value is string)
                {
                    return (string)value;
                }
            }
            catch (Exception ex)
            {
                AppLog.Exception(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the property and encodes it as SetValue would expect it back. Any reflection or
        /// conversion error yields an empty string.
        /// </summary>
        internal string GetValueAsString(object receiver)
        {
            try
            {
                // getting an untransformed data from the object
                var value = this.Property.GetValue(receiver, null);

                return this.GetValueString(value);
            }
            catch (Exception ex)
            {
                AppLog.Exception(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the value of the bound property of the bound object.
        /// </summary>
        /// <param name="receiver">An object from which we need get the property from.</param>
        /// <returns>A value of the object's property.</returns>
        internal object GetValue(object receiver)
        {
            // getting an untransformed data from the object
            return Property.GetValue(receiver, null);
        }

        /// <summary>
        /// Compares the string representation of the value (parameter "value") of the target object's property with
        /// the value of the target property (parameter "receiver"). This method is negative opposite to the SetValue and
        /// acts like its reciprocal with applying to the compare operation.
        /// </summary>
        /// <param name="value">A string representation of the value (with the type of the target object's property)
        /// for comparison.</param>
        /// <param name="receiver">An object which property target value should be compared to.</param>
        /// <returns>true if the given by parameter "value" and polled out of the property's object value are equals, false otherwise.</returns>
        internal bool Equals(string value, object receiver)
        {
            // This uses the transformer cached when Property was set, while SetValue and
            // GetValueString resolve one again on each call.
            if (this.transformerInstance != null)
            {
                // converting the given string value into the transformed value (it suppose to be of the type of the property, i.e. should be valid input for transformerInstance.AreEqual)
                object convertedValue = null;
                if (this.transformerInstance.Transform(this.Property.PropertyType, value, out convertedValue))
                {
                    return this.transformerInstance.AreEqual(convertedValue, GetValue(receiver));
                }

                // A failed transform is logged and then falls through to the direct string
                // comparison below, which is only used for string properties.
                AppLog.Error(string.Format("Could not transform object in order to do a compare. Type={0}, Data={1}", this.Property.PropertyType, value));
            }

            // try comparing strings directly
            if (this.Property.PropertyType == typeof(string))
            {
                // A null value throws here. The call is not guarded, so callers must pass a
                // non-null string.
                return value.Equals(GetValue(receiver));
            }

            // Any other type with no usable transformer never compares equal, so a caller sees
            // every such value as changed.
            return false;
        }
       
        #endregion

        #region Private methods

        /// <summary>
        /// Resolves runtime transformer object based on the property type and Transform (if declared) 
        /// </summary>
        /// <param name="property">A property everything is resolved for</param>
        /// <returns>An instance of a transformer</returns>
        private ITransformer ResolveTransformer(PropertyInfo property)
        {
            ITransformer transformer = null;

            Type proptType = property.PropertyType;

            // if transformer has been explicitly declared, resolve its instance
            if (this.Transformer != null)
            {
                // An explicitly declared transformer wins over any type-based default, even for
                // collection or enum properties.
                transformer = Transformers[this.Transformer];
            }
            else
            {
                // handling custom collection types
                if (proptType.IsGenericType)
                {
                    // getting the type of hosted elements
                    Type[] argument = proptType.GetGenericArguments();

                    // check whether the property type implements an IList interface
                    if (typeof(System.Collections.IList).IsAssignableFrom(proptType))
                    {
                        // For a generic list the element type decides the transformer. For
                        // example, List<int> resolves the int transformer.
                        proptType = argument[0];
                    }
                    // check whether the property type implements an IDictionary interface
                    else if (typeof(System.Collections.IDictionary).IsAssignableFrom(proptType))
                    {
                        // For a generic dictionary the value type decides the transformer. The key
                        // type is ignored.
                        proptType = argument[1];
                    }
                }

                // try resolve the transformer on base of the type
                if (Transformers.HasTransformer(proptType))
                {
                    // just create the default transformer for the given type
                    transformer = Transformers.Resolve(proptType);
                }
                else if (proptType.IsEnum)
                {
                    // Enums without their own transformer share the one registered for Enum, which
                    // receives the concrete property type in Transform.
                    transformer = Transformers.Resolve<Enum>();
                }
            }

            // Null means no transformer was found, and callers then fall back to plain string
            // handling.
            return transformer;
        }

        #endregion
    }
}
