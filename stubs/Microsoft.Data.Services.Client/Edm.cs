// Stand-in for EdmLib (Microsoft.Data.Edm) and the request message of ODataLib
// (Microsoft.Data.OData): the model read from an EDMX document and the message a client request
// is built in.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Data.Edm
{
    /// <summary>
    /// A service data model.
    /// </summary>
    public interface IEdmModel
    {
    }

    /// <summary>
    /// The model of an EDMX document.
    /// </summary>
    internal sealed class EdmxModel : IEdmModel
    {
    }
}

namespace Microsoft.Data.Edm.Csdl
{
    public static class EdmxReader
    {
        /// <summary>
        /// Reads an EDMX document; anything else throws XmlException.
        /// </summary>
        public static IEdmModel Parse(XmlReader reader)
        {
            var doc = XDocument.Load(reader);
            if (doc.Root == null || doc.Root.Name.LocalName != "Edmx")
            {
                throw new XmlException("The document is not an EDMX document: " + (doc.Root == null ? "" : doc.Root.Name.ToString()));
            }
            return new EdmxModel();
        }
    }
}

namespace Microsoft.Data.OData
{
    /// <summary>
    /// A request about to be sent to the service.
    /// </summary>
    public interface IODataRequestMessage
    {
        IEnumerable<KeyValuePair<string, string>> Headers { get; }
        Uri Url { get; set; }
        string Method { get; set; }
        void SetHeader(string headerName, string headerValue);
    }
}
