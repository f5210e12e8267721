using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Options related to the definition of a field.
    /// </summary>
    public class FieldDefOptions
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FieldDefOptions"/> class.
        /// </summary>
        public FieldDefOptions()
        {
            // New fields are editable unless told otherwise. The lists start empty rather than
            // null, so callers can add to them straight away.
            Editable = true;
            PublishingVariables = new List<string>();
            IndexingVariables = new List<string>();
            Extensions = new List<VdfElementExtension>();
        }


        /// <summary>
        /// Gets or sets the collection of publishing variables for the field.
        /// </summary>
        /// <value>The publishing variables.</value>
        public ICollection<string> PublishingVariables { get; set; }

        /// <summary>
        /// Gets or sets the collection of indexing variables for the field.
        /// </summary>
        /// <value>The indexing variables.</value>
        public ICollection<string> IndexingVariables { get; set; }

        /// <summary>
        /// Gets or sets the update service.
        /// </summary>
        /// <value>The update service.</value>
        public Uri UpdateService { get; set; }

        /// <summary>
        /// Gets or sets the field visibility.
        /// </summary>
        /// <value>The field visibility.</value>
        public FieldVisibility Visibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        public bool Editable { get; set; }

        /// <summary>
        /// Gets or sets the collection of extensions.
        /// </summary>
        /// <value>The collection of extensions.</value>
        public ICollection<VdfElementExtension> Extensions { get; set; }

        /// <summary>
        /// Gets or sets the language to use for display of the field.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Specify that the field is either single line text or multi line text.
        /// You should not set the <see cref="KnownForeignMarkup.XsdRestrictionExtension"/>'s 'pattern' facet to specify
        /// the field to contain line breaks, this doesn't give the expected result when using the XSD. This attribute specifies 
        /// the information using the VDF 2.1 foreign markup elements.
        /// </summary>
        /// <param name="singleline"><c>true</c> if singleline; otherwise, <c>false</c>.</param>
        public void SpecifySingleline(bool singleline)
        {
            UpdateExtensionsForIndicator(singleline, KnownForeignMarkup.SinglelineTag);
        }

        /// <summary>
        /// Specify that the field content should be displayed in only uppercase, lowercase or any combination of the characters.
        /// You should not use the <see cref="KnownForeignMarkup.XsdRestrictionExtension"/>'s 'pattern' element to specify this, this 
        /// doesn't give the expected result when using the XSD for validation. 
        /// This attribute specifies the information using the VDF 2.1 foreign markup elements.
        /// </summary>
        /// <param name="uppercase"><c>true</c> if only uppercase. Default is <c>false</c> meaning any content is allowed.</param>
        public void SpecifyUppercase(bool uppercase)
        {
            UpdateExtensionsForIndicator(uppercase, KnownForeignMarkup.UppercaseTag);
        }

        /// <summary>
        /// Keeps at most one marker element with the given tag in Extensions. Setting true adds it
        /// if missing, setting false removes it, and repeating either call changes nothing.
        /// </summary>
        private void UpdateExtensionsForIndicator(bool indicator, XName extensionTag)
        {
            var extension = Extensions.FirstOrDefault(ext => ext.Name.Equals(extensionTag));
            if (indicator)
            {
                if (extension == null)
                {
                    // The marker is an empty element with the given tag, read back through a
                    // reader into an extension.
                    Extensions.Add(new VdfElementExtension(new XElement(extensionTag).CreateReader()));
                }
            }
            else
            {
                if (extension != null)
                {
                    // Removes only the first match. Duplicates added directly to Extensions by
                    // other code stay in place.
                    Extensions.Remove(extension);
                }
            }
        }
    }
}
