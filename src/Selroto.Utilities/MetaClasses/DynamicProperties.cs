using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Selroto.Collections;


namespace Selroto.Utilities.MetaClasses
{
    /// <summary>
    /// The DynamicProperties class is a meta class that basically allows 
    /// properties of an object to be instantiated dynamically.
    /// </summary>
    ///
    /// <remarks>
    /// DynamicProperties represents a class that can be modified at run time to
    /// have new properties added or removed.  DynamicProperties implements the
    /// ICustomTypeDescriptor interface which is usually used to enable property
    /// editing in controls in a convenient manner.  Unlike most implementations
    /// of ICustomTypeDescriptor, DynamicProperties has a minimum of functinality.
    /// Most of the ICustomTypeDescriptor methds return null since they are not needed.
    /// The exception is GetProperties, which returns the normal and the
    /// dynamically added properties.
    /// </remarks>
    public class DynamicProperties : NotifyPropertyChangedBase, ICustomTypeDescriptor
    {
        #region Class fields and constructor(s)
        /// <summary>
        /// The dynamic class properties.  The top level of the dictionary is keyed by .NET type,
        /// the second level is keyed by property name.
        /// </summary>
        static Dictionary<Type, Dictionary<string, DynamicPropertyEntry>> classPropertyDictionary;

        /// <summary>
        /// The dynamic properties of this instance, keyed by property name.
        /// </summary>
        Dictionary<string, DynamicPropertyEntry> internalDictionary;

        /// <summary>
        /// This is the table that holds all the properties built dynamically and exposed
        /// to the clients of theis object.  This object is created in the constructor
        /// of this object  
        /// </summary>
        PropertyDescriptorCollection propertiesTable;

        /// <summary>
        /// This is a collection of those class properties that have been explicitly coded
        /// </summary>
        PropertyDescriptorCollection normalProperties;

        /// <summary>
        /// This is the type wit which this object is associated and from which object
        /// all properties are sought
        /// </summary>
        Type attachedType;

        static DynamicProperties()
        {
            /// Static initialization occurs before any method can be called and is thread safe
            classPropertyDictionary = new Dictionary<Type, Dictionary<string, DynamicPropertyEntry>>();
        }

        #region Constructor and initializer methods
        /// <summary>
        /// Creates dynamic properties that are associated with the type of this object.
        /// </summary>
        public DynamicProperties()
            : this(null)
        {
        }

        /// <remarks>
        /// Alternative constructor if we want to initialize this object with a
        /// particular runtype time type.  The version above will just get the
        /// .NET type from the object without any additional type information
        /// from the user.
        /// </remarks>
        ///
        /// <param name="associatedType">
        /// Alternative constructor intents to allow the user to specify the
        /// .NET tpye from which properties are to be derived.
        /// </param>
        public DynamicProperties(Type associatedType)
        {
            attachedType = associatedType != null ? associatedType : this.GetType();


            propertiesTable = null;		// Initialized when the normal properties are set
            internalDictionary = new Dictionary<string, DynamicPropertyEntry>();

            NormalProperties = TypeDescriptor.GetProperties(this, true);
        }

        #endregion Constructor and initializer methods
       
        #endregion Class fields and constructor

        #region Properties
        public int PropertyCount
        {
            get { return this.NormalPropertyCount + this.DynamicPropertyCount; }
        }

        public int DynamicPropertyCount
        {
            get { return internalDictionary.Count; }
        }


        /// <summary>
        /// Aggregation objects to the table of non-dynamic properties all of which should
        /// be contributed to the properties table of the dynamiclly returned type.
        /// </summary>
        public PropertyDescriptorCollection NormalProperties
        {
            get { return normalProperties; }
            set
            {
                normalProperties = value;
                RefreshPropertiesTable();
            }
        }

        /// <summary>
        /// Return the count of the normal / non meta properties in this type 
        /// </summary>
        public int NormalPropertyCount
        {
            get { return normalProperties.Count; }
        }

        /// <summary>
        /// The number of non-dynamic properties of the DynamicProperties class itself.
        /// </summary>
        internal static int NormalPropertiesInDynamicPropertiesClass
        {
            get { return 5; }
        }
        #endregion Properties

        #region Public interface
        public object this[string key]
        {
            get { return this[key, true]; }
            set { this[key, true] = value; }
        }

        /// <summary>
        /// Allows the use to read or write a dynamically stored property.  
        /// </summary> 
        /// 
        /// <param name="key">
        /// The name of the property being read or set
        /// </param>	
        public object this[string key, bool allowThrow]
        {
            get
            {
                if (false == HasProperty(key))
                {
                    if (allowThrow == true)
                    {
                        throw new MissingMemberException("Dynamic property " + key + " does not exist in " + this.GetType());
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (HasDynamicProperty(key) == false)
                {
                    return normalProperties[key].GetValue(this);
                }
                else
                {
                    return internalDictionary[key].PropertyValue;
                }
            }

            set
            {
                if (HasProperty(key) == false)
                {
                    if (allowThrow == true)
                    {
                        throw new MissingMemberException("Dynamic property " + key + " does not exist in " + this.GetType());
                    }
                    else
                    {
                        return;
                    }
                }
                if (HasDynamicProperty(key) == false)
                {
                    normalProperties[key].SetValue(this, value);
                    return;
                }
                var entry = internalDictionary[key];
                if (entry.LegalAssignment(value) == false)
                {
                    if (allowThrow == true)
                    {
                        throw new MemberAccessException("Unable to assign value of type " + value.GetType() + " to " + entry.PropertyType);
                    }
                    else
                    {
                       return;
                    }
                }
                if (Equals(entry.PropertyValue, value) == false)
                {
                    internalDictionary[key].AssignValue(value);
                    /// Fire the change notification
                    FirePropertyChanged(key);
                }
            }
        }
        #endregion Public interface

        #region Adding class Properties
        /// <summary>
        /// The types of properties added in this group of methods allows one to add a dynamic
        /// property which is associated with the class of this object rather than with the 
        /// instance.
        /// </summary>
        /// <param name="theType">
        /// the type added to the type this object enclosing the property
        /// </param>
        /// <param name="propertyName">
        /// The name of the property as you will address it 'by name' 
        /// </param>
        /// <param name="propertyType">
        /// The type of the property as you will find it in the code
        /// </param>
        /// <param name="defaultValue">
        /// The default value that the property will have until it is
        /// set explicitly by the user.
        /// </param>
        ///
        ///  <returns> True if the property addition succeeded </returns>
        public static bool AddDynamicClassProperty(Type theType, string propertyName, Type propertyType, object defaultValue)
        {
            Dictionary<string, DynamicPropertyEntry> dict = null;

            if (classPropertyDictionary.TryGetValue(theType, out dict) == false)
            {
                dict = new Dictionary<string, DynamicPropertyEntry>();
                classPropertyDictionary.Add(theType, dict);
            }
            if (dict.ContainsKey(propertyName) == true)
            {
                return false;
            }
            dict.Add(propertyName, new DynamicPropertyEntry(propertyName, propertyType, defaultValue));
            return true;
        }
        #endregion Adding class Properties


        #region Adding Instance Properties
        public void ClearDynamicProperties()
        {
            internalDictionary.Clear();
            RefreshPropertiesTable();
        }

        public bool AddDynamicProperty(string propertyName, Type propertyType, Object defaultValue)
        {
            if (HasProperty(propertyName) == true)
            {
                return false;
            }
            
            internalDictionary[propertyName] = new DynamicPropertyEntry(propertyName, propertyType, defaultValue);
            RefreshPropertiesTable();
            FirePropertyChanged(propertyName);
            return true;
        }

        public bool AddDynamicClassProperty(string propertyName, Type propertyType, Object defaultValue)
        {
            if (HasProperty(propertyName) == true)
            {
                return false;
            }
            if (AddDynamicClassProperty(attachedType, propertyName, propertyType, defaultValue) == false)
            {
                return false;
            }
            RefreshPropertiesTable();
            FirePropertyChanged(propertyName);
            return true;
        }
        #endregion Instance Properties

        #region Property Test (and check)
        /// <summary>
        /// Return true if there is a normal or dynamic property of the indicated name
        /// </summary>
        /// 
        /// <param name="propertyName">
        /// The property name to be tested for 'normal' (non-dynamic) or 'dynamic' properties
        /// </param>
        ///
        /// <returns>
        /// True if the 'this' pointer has a normal or dynamic property indicated by propertyName
        /// </returns>
        public bool HasProperty(string propertyName)
        {
            return HasDynamicProperty(propertyName) || HasNormalProperty(propertyName);
        }

        public bool RemoveDynamicProperty(string propertyName)
        {
            bool result = internalDictionary.Remove(propertyName);
            if (result == true)
            {
                FirePropertyChanged(propertyName);
                RefreshPropertiesTable();
            }
            return result;
        }

        /// <summary>
        /// Return true if in the dynamic properties dictionary there is a specific dynamic property
        /// 'added' on a per instance basis
        /// </summary>
        /// 
        /// <returns>
        /// True if there is a dynamic instance property of the spespecified name
        /// </returns>
        ///
        /// <param name="propertyName">
        /// The specific name of the dynamic instance property of interest
        /// </param>
        public bool HasDynamicProperty(string propertyName)
        {
            return internalDictionary.ContainsKey(propertyName);
        }

        /// <summary>
        /// Return true if there is a class level dynamic property of the given name for the
        /// attached type or any of its base types.
        /// </summary>
        /// 
        /// <returns>
        /// True if the property is a class property </returns>
        /// 
        /// <param name="propertyName">
        ///  The property name of the property being tested to see if it is a class property
        /// </param>
        public bool HasDynamicClassProperty(string propertyName)
        {
            for (Type testType = attachedType; testType != null; testType = testType.BaseType)
            {
                Dictionary<string, DynamicPropertyEntry> dict = null;
                if (classPropertyDictionary.TryGetValue(testType, out dict) == true &&
                    dict.ContainsKey(propertyName) == true)
                {
                    return true; // property found return booleen.
                }
            }
            return false;
        }

        /// <summary>
        /// Return true if the given valie is a known non-dynamic normal property of the types specified
        /// </summary>
        /// <returns>
        /// True if the property exists in the table of non-'dynamic' properties.
        /// </returns>
        ///
        /// <param name="propertyName">
        /// The value to test
        /// </param>
        public bool HasNormalProperty(string propertyName)
        {
            foreach (object descriptor in normalProperties)
            {
                if ((descriptor as PropertyDescriptor).Name == propertyName)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion Property Test (and check)

        #region ICustomTypeDescriptor Methods
        /// <summary>
        /// Unimplemented: This type returns an empty attribute collection
        /// </summary>
        /// 
        /// <returns>
        /// An empty attribute collection.
        /// </returns>
        public AttributeCollection GetAttributes()
        {
            return new AttributeCollection(null);
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public string GetClassName()
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public string GetComponentName()
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public TypeConverter GetConverter()
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns null
        /// </summary>
        /// 
        /// <returns>
        /// This object returns null.
        /// </returns>
        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        /// <summary>
        /// Unimplemented: This type returns an empty event collection
        /// </summary>
        /// 
        /// <returns>
        /// An empty event descriptor collection.
        /// </returns>
        public EventDescriptorCollection GetEvents()
        {
            return new EventDescriptorCollection(null);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(null);
        }

        /// <summary>
        /// Returns the computed collection of all properties
        /// </summary>
        /// 
        /// <returns>
        /// Returns the PropertyDescriptorCollection. 
        /// </returns>
        public PropertyDescriptorCollection GetProperties()
        {
            if (propertiesTable == null)
            {
                RefreshPropertiesTable();
            }
            return propertiesTable;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }
        #endregion ICustomTypeDescriptor Methods

        #region Plain Object Methods

        /// <summary>
        /// Remove all dynamic class properties
        /// </summary>
        internal static void ClearDynamicClassProperties()
        {
            classPropertyDictionary.Clear();
        }


        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion Plain Object Methods

        #region Class internals : Private methods
        /// <summary>
        /// Rebuilds the complete property table from the normal properties and the dynamic
        /// properties, copying in the class properties of the attached type and its base
        /// types that are not yet present on this instance.
        /// </summary>
        /// 
        private void RefreshPropertiesTable()
        {
            for (Type testType = attachedType; testType != null; testType = testType.BaseType)
            {
                Dictionary<string, DynamicPropertyEntry> dict = null;
                /// Add the class properties in the base class that don't
                /// get overridden by the derrived class
                if (classPropertyDictionary.TryGetValue(testType, out dict) == true)
                {
                    foreach (var tmp in dict.Values)
                    {
                        if (this.HasDynamicProperty(tmp.PropertyName) == false)
                        {
                            internalDictionary[tmp.PropertyName] = new DynamicPropertyEntry(tmp);
                        }
                    }
                }
            }
            int rowIndex = 0;
            var propertiesArray = new PropertyDescriptor[this.NormalPropertyCount + this.DynamicPropertyCount];

            foreach (object descriptor in normalProperties)
            {
                propertiesArray[rowIndex] = (descriptor as PropertyDescriptor);
                ++rowIndex;
            }
            foreach (DynamicPropertyEntry value in internalDictionary.Values)
            {
                /// Always make the latest array placing the dynamic items last
                propertiesArray[rowIndex] = new DynamicPropertyDescriptor(value.PropertyName, value.PropertyType, value.PropertyValue);
                ++rowIndex;
            }
            propertiesTable = new PropertyDescriptorCollection(propertiesArray);
        }
        #endregion Class internals : Private methods

    }

    /// <summary>
    /// This class implements a particular instance of a property, the name type and value 
    /// of which represented a property of a given DynamicProperties class instance.
    /// </summary>
    ///
    /// <remarks>
    /// Instances of this type are built by the DynamicProperties class automatically.
    /// </remarks>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        #region Class attributes
        /// <summary>
        /// The type of this dynamic property that is set by its constructor.
        /// </summary> 
        Type propertyType;

        /// <summary>
        /// The default value of this property that was specified when the property was created
        /// on the DynamicProperties instance to which the property is attached..
        /// </summary> 
        object defaultValue;
        #endregion Class attributes

        #region constructor(s) and related methods
        /// <summary>
        /// The constructor that establishes all attributes of this instance.
        /// The base class only requires that the name of this property be established
        /// at this time.  The type and default value are stored in the appropriate
        /// instance fields.
        /// </summary>
        /// 
        /// <param name="key">
        /// The name of this property also used to access its value
        /// </param>
        /// 
        /// <param name="theType">
        /// The type of the property as stored in the DynamicProperties object's
        /// internal structure.
        /// </param>
        /// 
        /// <param name="defValue">
        /// The value the property will have if the value is not specifically set
        /// by the user.
        /// </param>
        public DynamicPropertyDescriptor(string key, Type theType, object defValue)
            : base(key, null)
        {
            propertyType = theType;
            defaultValue = defValue;
        }
        #endregion

        #region Property methods : Getter setter and such
        /// <summary>
        /// The component type is always DynamicProperties.
        /// </summary>
        public override Type ComponentType
        {
            get { return typeof(DynamicProperties); }
        }

        /// <summary>
        /// Dynamic properties are never read only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// This property type is the engineering information of this
        /// class
        /// </summary>
        public override Type PropertyType
        {
            get { return propertyType; }
        }

        /// <summary>
        /// Dynamic properties can always be reset to their default value.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Return the value of the dynamic property
        /// Cast the component to an instance of DynamicProperties
        /// and use the indexer to read the value.
        /// </summary> 
        /// 
        /// <param name="component">
        /// The dynamic properties instance to which this property belongs
        /// </param>
        public override object GetValue(object component)
        {
            DynamicProperties propertyClass = component as DynamicProperties;

            if (propertyClass != null)
            {
                return propertyClass[this.Name];
            }
            return null;
        }

        /// <summary>
        /// Set the dynamic property to its default value
        /// </summary>
        /// 
        /// <param name="component">
        /// The dynamic properties instance to which this property belongs
        /// </param>
        public override void ResetValue(object component)
        {
            DynamicProperties propertyClass = component as DynamicProperties;
            if (propertyClass != null)
            {
                propertyClass[this.Name] = defaultValue;
            }
        }

        /// <summary>
        /// Set this property to the indictaed object
        /// </summary>
        /// 
        /// <param name="component">
        /// The instance of dynamic properties to take the property
        /// </param>
        /// 
        /// <param name="value">
        /// The value to store in the DynamicProperties instance
        /// </param>
        public override void SetValue(object component, object value)
        {
            DynamicProperties propClass = component as DynamicProperties;
            if (propClass != null)
            {
                propClass[this.Name] = value;
            }
        }

        /// <summary>
        /// Dynamic property values are never serialized.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
        #endregion Property methods
    }

    /// <summary>
    /// This class must manage the creation and access of a dynamic property which is essentially
    /// a name, a type and a value.  While we could listerally implement this class as three fields
    /// carrying the type name and value, in this case, we do some amount of data checking and
    /// cooperation with the overall type system by using the base class type object as opposed to
    /// a general .NET object for the type field.
    /// </summary> 
    ///
    /// <remarks>
    /// Instances of this type are built by the DynamicProperties class automatically.
    /// This class is only accessible to the DynamicProperties and is therefore declared
    /// internal.
    /// </remarks>
    internal class DynamicPropertyEntry
    {
        #region Class fields and attributes
        internal DynamicPropertyEntry(string propName, Type propType, object defValue)
        {
            PropertyName = propName;
            PropertyValue = defValue;
            PropertyType = propType;
            DefaultValue = defValue;
        }

        internal DynamicPropertyEntry(DynamicPropertyEntry otherEntry)
        {
            PropertyName = otherEntry.PropertyName;
            PropertyType = otherEntry.PropertyType;
            DefaultValue = otherEntry.DefaultValue;
            PropertyValue = DefaultValue;
        }

        internal string PropertyName { get; private set; }

        internal object PropertyValue { get; set; }

        internal Type PropertyType { get; private set; }

        internal object DefaultValue { get; private set; }
        #endregion Class fields and attributes

        #region LegalAssignment Method and DNI: GetTypeString
        /// <summary>
        /// Not all properties will be value types that can convert to and from streams of
        /// bytes as can the .NET derived primitive types.
        /// Just like in real life, some properties will have to be used as is since no
        /// byte level interpretive stream exists for them
        /// </summary>
        internal bool LegalAssignment(object newValue)
        {
            bool result;
            Type valueType;

            bool isValueType = this.PropertyType.IsValueType;

            /// A null value cannot be assigned to a value type
            if (newValue == null && isValueType == true)
            {
                result = false;	// Assignment fails
            }
            else if (this.PropertyType == typeof(String))
            {
                result = true;	// ToString allowed on anything.
            }
            else if (newValue == null)
            {
                result = true;  // null is legal for reference types
            }
            else
            {
                bool isString = (newValue is string);
                valueType = newValue.GetType();

                if (this.PropertyType.IsAssignableFrom(valueType) == true)
                {
                    result = true;
                }
                else if (isValueType == true && isString == true)
                {
                    result = true;	// string is converted when assigned
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <remarks>
        /// Converts the assigned value to the property type, using the object's
        /// String representation for string properties and Convert.ChangeType when the
        /// value is not already an instance of the property type.
        /// </remarks>
        internal bool AssignValue(object newValue)
        {
            if (PropertyType == typeof(String))
            {
                PropertyValue = newValue == null ? null : newValue.ToString();
            }
            else if (newValue == null || PropertyType.IsInstanceOfType(newValue))
            {
                PropertyValue = newValue;
            }
            else
            {
                PropertyValue = Convert.ChangeType(newValue, PropertyType);
            }
            return true;
        }

        #endregion Methods
    }
}
