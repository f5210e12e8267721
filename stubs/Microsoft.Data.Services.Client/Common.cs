// Stand-in for System.Data.Services.Common of the WCF Data Services 5 client: the protocol
// versions and the attributes that generated entity classes carry.
using System;

namespace System.Data.Services.Common
{
    public enum DataServiceProtocolVersion
    {
        V2
    }

    /// <summary>
    /// Names the entity set a generated entity class belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntitySetAttribute : Attribute
    {
        public EntitySetAttribute(string entitySet)
        {
        }
    }

    /// <summary>
    /// Names the key properties of a generated entity class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DataServiceKeyAttribute : Attribute
    {
        public DataServiceKeyAttribute(params string[] keyNames)
        {
            KeyNames = keyNames;
        }

        public string[] KeyNames { get; private set; }
    }
}
