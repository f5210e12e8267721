/*
 * Parses a payload XML document and exposes its field elements as a tree of PayloadField wrappers.
 * Each wrapper holds a live XElement, so reads and writes go straight to the document.
 * PayloadDocument accepts a string, reader, stream or existing XDocument, checks the root, then
 * builds the top-level field list. PayloadScriptWrapper offers lookup by name and by index over
 * such a list for COM-visible script callers.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using Selroto.Utilities.General;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Vdf
{
	/// <summary>
	/// This class is responsible for extracting the payload from a Selroto DataFormat document
	/// </summary>
	public class PayloadDocument
	{
		/// <summary>
		/// With the XDocument constructor this holds the caller's own instance, so field edits
		/// change that document.
		/// </summary>
		private XDocument document;
		private List<PayloadField> fields = new List<PayloadField>();

		public PayloadDocument(string payloadXml)
		{
			document = XDocument.Parse(payloadXml);
			// Each constructor must set document before calling ProcessDocument, since that step
			// validates the root and fills Fields.
			ProcessDocument();
		}
        public PayloadDocument(XmlReader payloadXmlReader)
        {
            document = XDocument.Load(payloadXmlReader);
            ProcessDocument();         
        }

        public PayloadDocument(Stream stream)
        {
            document = XDocument.Load(stream);
            ProcessDocument();
        }

		/// <summary>
		/// Constructs the payload document from an exsisting xdocument
		/// </summary>
		/// <param name="document"></param>
		public PayloadDocument(XDocument document)
		{
			this.document = document;
			ProcessDocument();
		}

		/// <summary>
		/// Returns an empty string when the root has no model attribute. Setting null removes the
		/// attribute, as SetAttributeValue does.
		/// </summary>
		public string ModelURI
		{
			get
			{
				XAttribute model = document.Root.Attribute("model");
				return model == null ? string.Empty : model.Value;
			}
			set
			{
				document.Root.SetAttributeValue("model", value);
			}
		}

		public List<PayloadField> Fields { get { return fields; } }
		public XDocument Document { get { return document; } }


		private void ProcessDocument()
		{
			// Only the local name is checked here. GenerateFields then looks the root up by its
			// viz-namespace name.
			if (document.Root.Name.LocalName != "payload")
			{
				throw new XmlException("Root element should be payload. Supplied root name is: " + document.Root.Name);
			}
		    if (document.Root.Attribute("model") != null)
		    {
                ModelURI = document.Root.Attribute("model").Value;
		    }
			

			GenerateFields();	  
		}

		private void GenerateFields()
		{
			// Clearing first keeps fields from being listed twice if this runs again.
			fields.Clear();

			// Only direct children of the root are wrapped here; each PayloadField wraps its own
			// nested fields.
			foreach (XElement field in
				from field in document.Element(VdfConstants.VizNs + "payload").Elements(VdfConstants.VizNs + "field")
				select field)
			{
				fields.Add(new PayloadField(field));
			}
		}
	}

    /// <summary>
    /// For use with Mosaic JavaScript
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class PayloadScriptWrapper
    {
        private readonly List<PayloadField> fields = new List<PayloadField>();

        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list are seen through this
        /// wrapper.
        /// </summary>
        public PayloadScriptWrapper(List<PayloadField> fields)
        {
            this.fields = fields;
        }
        /// <summary>
        /// Number of fields
        /// </summary>
        public int Count
        {
            get
            {
                return fields.Count;
            }
        }

        /// <summary>
        /// Return field with name
        /// </summary>
        /// <param name="name"></param>
        public PayloadField this[string name]
        {
            get
            {
                // A linear search returns the first field whose name matches exactly, or null when
                // none does.
                for (int i = 0; i < fields.Count; i++)
                {
                    if (fields.ElementAt(i).Name == name)
                    {
                        return fields.ElementAt(i);
                    }
                }
                return null;
            }
            // Copies only the Value of the given field into every field with that name. An empty
            // value is ignored by the PayloadField setter.
            set
            {
                foreach (PayloadField f in fields)
                {
                    if (f.Name == name)
                    {
                        f.Value = value.Value;
                    }
                }
            }
        }


        /// <summary>
        /// ElementAt on a list indexes directly and throws ArgumentOutOfRangeException for an index
        /// outside the list.
        /// </summary>
        public PayloadField FieldAt(int index)
        {
            return fields.ElementAt(index);
        }


    }

    /// <summary>
    /// For use with Mosaic JavaScript
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class PayloadField
    {
        private readonly XElement element;
        private readonly List<PayloadField> fields = new List<PayloadField>();

        /// <summary>
        /// Child wrappers are built once here, so field elements added to the XML later do not
        /// appear in Fields.
        /// </summary>
        public PayloadField(XElement element)
        {
            this.element = element;
            AddChildFields();

        }

        public string Name
        {
            get
            {
                return element.ValueOrEmptyString("name");
            }
            set
            {
                element.SetAttributeValue("name", value);
            }
        }

        public string Value
        {
            get
            {
                XElement valueElement = element.GetChild(VdfConstants.VizNs + "value", false);
                return valueElement.ValueOrEmptyString(null);
            }
            set
            {
                // An empty string is skipped rather than written, so this setter cannot clear an
                // existing value.
                if (value != string.Empty)
                {
                    element.GetChild(VdfConstants.VizNs + "value", true).SetValue(value);
                }
            }
        }

        public string Origin
        {
            get
            {
                XElement originElement = element.GetChild(VdfConstants.VizNs + "origin", false);
                return originElement.ValueOrEmptyString("href");
            }
            set
            {
                // As with Value, an empty href is never written.
                if (value != string.Empty)
                {
                    element.GetChild(VdfConstants.VizNs + "origin", true).SetAttributeValue("href", value);
                }
                
            }            
        }

        public List<PayloadField> Fields
        {
            get
            {
                return fields;
            }
        }

        /// <summary>
        /// Number of child fields
        /// </summary>
        public int Count
        {
            get
            {
                return this.Fields.Count;
            }
        }
        public PayloadField FieldAt(int index)
        {
            return this.Fields[index];
        }



        /// <summary>
        /// Each child's constructor builds its own children, so the whole field subtree is wrapped
        /// up front.
        /// </summary>
        private void AddChildFields()
        {
            foreach (XElement field in element.Elements(VdfConstants.VizNs + "field"))
            {
                fields.Add(new PayloadField(field));
            }
        }
    }
    
}
