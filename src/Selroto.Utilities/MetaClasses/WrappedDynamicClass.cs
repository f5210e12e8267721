using System;
using System.ComponentModel;
using Selroto.Collections;


namespace Selroto.Utilities.MetaClasses
{
	/// <summary>
    /// This class wraps an object together with a DynamicProperties instance, so that the
    /// properties of the wrapped type and the dynamic properties are exposed side by side.
	/// </summary>
	/// 
	/// <typeparam name="TWrapped">
	/// The type of the wrapped object.
	/// </typeparam>
	public class WrappedDynamicClass<TWrapped> : NotifyPropertyChangedBase, ICustomTypeDescriptor, IEquatable<WrappedDynamicClass<TWrapped>> 
	{
		#region Class fields
		DynamicProperties dynamicProperties;
		TWrapped wrappedObject;
		#endregion Class fields.

		#region Constructor
		/// <summary>
        /// Wrap the given object and create the dynamic properties for its type.
		/// </summary>
		/// 
		/// <param name="wrappedObject">
		/// The object instance of the type TWrapped that is wrapped by this instance.
        /// </param>
        public WrappedDynamicClass(TWrapped wrappedObject)
		{
			this.wrappedObject = wrappedObject;

			dynamicProperties = new DynamicProperties(typeof(TWrapped));
			dynamicProperties.NormalProperties = TypeDescriptor.GetProperties(typeof(TWrapped));
		}
		#endregion Constructor

        #region Public Properties
        /// <summary>
        /// Return the object that was passed as the parameter to the constructor.        
        /// </summary>
        /// 
        /// <returns>
        /// The WrappedObject returned is of the original TWappedObject class (type) that you started with
        /// </returns>
		public TWrapped _
		{ get { return wrappedObject; } }


        /// <summary>
        /// Return the DynamicProperties object that contains all of the prpeties associated
        /// with this instace.
        /// </summary>
        /// 
        /// <returns>
        /// The instance of DynamicProperties object that this object wrapps.
        /// </returns>
		public DynamicProperties DynamicProperties
		{ get { return dynamicProperties; } }
		#endregion Public Properties

		#region Extended Indexer
		/// <summary>
        /// See the original 'indexer' lookup by string key in the dynamic properties class
        /// </summary>
		public object this[string key]
		{
			get { return this[key, true]; }
			set { this[key, true] = value; }
		}

		public object this[string key, bool allowThrow]
		{
			get { var p = WrappedProperty(key); return p != null ? p.GetValue(wrappedObject) : this.DynamicProperties[key, allowThrow]; }
			set { var p = WrappedProperty(key); if (p != null) p.SetValue(wrappedObject, value); else this.DynamicProperties[key, allowThrow] = value; }
		}

		/// <summary>
		/// The normal properties are those of the wrapped type, so they are read and written on the
		/// wrapped object. Null for a dynamic or unknown name.
		/// </summary>
		PropertyDescriptor WrappedProperty(string key)
		{
			return dynamicProperties.HasDynamicProperty(key) ? null : dynamicProperties.NormalProperties[key];
		}
		#endregion Extended Indexer

        #region ICustomTypeDescriptor Methods

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetAttributes
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public AttributeCollection GetAttributes()
        {
            return dynamicProperties.GetAttributes();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetClassName
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public string GetClassName()
        {
            return dynamicProperties.GetClassName();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetComponentName
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public string GetComponentName()
        {
            return dynamicProperties.GetComponentName();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetConverter
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public TypeConverter GetConverter()
        {
            return dynamicProperties.GetConverter();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetDefaultEvent
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public EventDescriptor GetDefaultEvent()
        {
            return dynamicProperties.GetDefaultEvent();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetDefaultProperty
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty()
        {
            return dynamicProperties.GetDefaultProperty();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetEditor
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public object GetEditor(Type editorBaseType)
        {
            return dynamicProperties.GetEditor(editorBaseType);
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetEvents
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return dynamicProperties.GetEvents(attributes);
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetEvents
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public EventDescriptorCollection GetEvents()
        {
            return dynamicProperties.GetEvents();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetProperties
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return dynamicProperties.GetProperties(attributes);
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetProperties
        /// This object only serves information invoked on a dynamic properties object.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return dynamicProperties.GetProperties();
        }

        /// <summary>
        /// This is a dynamic bind to the ICustomTypeDescriptor method GetPropertyOwner.
        /// The dynamic properties object is returned as the owner of the property.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return dynamicProperties.GetPropertyOwner(pd);
        }
        #endregion ICustomTypeDescriptor Methods

        public bool Equals(WrappedDynamicClass<TWrapped> other)
        {
            return wrappedObject.Equals(other.wrappedObject);
        }

    }
}
