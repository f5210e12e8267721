using System;
using System.ComponentModel;

namespace Selroto.Utilities.General
{
    public static class ReflectionHelper<WantedType>
    {        
        /// <summary>
        /// Get some property value by name
        /// </summary>
        /// <param name="obj">Object to explore</param>
        /// <param name="name">Name of the property</param>
        public static WantedType GetPropertyValue(object obj, string name)
        {
            // TypeDescriptor returns component-model properties, including ones added by type
            // descriptors, and not just reflected ones.
            var properties = TypeDescriptor.GetProperties(obj);
            // The name lookup is case-sensitive.
            var prop = properties.Find(name, false);

            if (prop == null)
            {
                return default(WantedType);
            }

            var wantedType = typeof(WantedType);

            // Matches the exact type or a subclass only. An interface WantedType, or a value that
            // would only convert, is not matched and gives the default.
            if(prop.PropertyType == wantedType || prop.PropertyType.IsSubclassOf(wantedType)) {
                return (WantedType) prop.GetValue(obj);
            }

            return default(WantedType);
        }

        /// <summary>
        /// Checks whether the object has some property by name.
        /// </summary>
        /// <param name="obj">Object to explore</param>
        /// <param name="name">Name of the property</param>        
        public static bool HasPropertyValue(object obj, string name)
        {            
            var prop = TypeDescriptor.GetProperties(obj).Find(name, false);

            if (prop == null)
            {
                return false;
            }

            var wantedType = typeof(WantedType);

            return prop.PropertyType == wantedType || prop.PropertyType.IsSubclassOf(wantedType);
        }  
    }
}
