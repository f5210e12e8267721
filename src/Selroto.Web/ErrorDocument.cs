using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Selroto.Web
{
    /// <summary>
    /// XmlSerializer friendly implementation of the error XML document
    /// </summary>
    [XmlRoot(ElementName = "error", Namespace = "http://selroto.com/2012/selroto-error", IsNullable = false)]
    public class ErrorDocument
    {
        /// <summary>
        /// Matches only text with no CR or LF anywhere. Description and every ErrorDetails entry
        /// use it, so each stays on one line. An empty string matches, so emptiness is left to the
        /// Required checks.
        /// </summary>
        private const string RegExNoEndOfLineCharacters = @"^[^\n\r]*$";

        private string description;

        /// <summary>
        /// Chains to the protected constructor first so the "verr" prefix is registered. The
        /// description is stored unchecked; null or multi-line text is only reported by Validate or
        /// a validating WriteTo.
        /// </summary>
        public ErrorDocument(string description)
            : this()
        {
            this.description = description;
        }

        /// <summary>
        /// The collections are created once and exposed only through get-only properties, so the
        /// serializer and callers fill these same instances instead of replacing them.
        /// </summary>
        private Collection<string> errorDetails = new Collection<string>();

        private Collection<string> debugInformation = new Collection<string>();

        private ErrorDocumentExtensionCollection elementsExtensions = new ErrorDocumentExtensionCollection();

        private XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

        /// <summary>
        /// Maps the "verr" prefix to the error namespace. The set is passed to Serialize, so output
        /// uses this prefix rather than a generated one.
        /// </summary>
        protected ErrorDocument()
        {
            Namespaces.Add("verr", "http://selroto.com/2012/selroto-error");
        }

        /// <summary>
        /// Gets and sets the description.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(RegExNoEndOfLineCharacters, ErrorMessage = "The error description must not contain end of line character.")]
        [XmlElement(ElementName = "description", Order = 1)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets a collection of error details.
        /// </summary>
        [ChildRequired(ErrorMessage = "ErrorDetails entries must not be null or empty")]
        [ChildRegularExpression(RegExNoEndOfLineCharacters, ErrorMessage = "ErrorDetail entries must not contain end of line character.")]
        [XmlElement(ElementName = "detail", Order = 2)]
        public Collection<string> ErrorDetails
        {
            get { return errorDetails; }
        }

        /// <summary>
        /// Gets a collection of debug information.
        /// </summary>
        [ChildRequired(ErrorMessage = "DebugInformation entries must not be null or empty")]
        [XmlElement(ElementName = "debug", Order = 3)]
        public Collection<string> DebugInformation
        {
            get { return debugInformation; }
        }

        /// <summary>
        /// Gets a collection of extensions.
        /// </summary>
        [XmlAnyElement(Order = 4)]
        public ErrorDocumentExtensionCollection ElementExtensions
        {
            get { return elementsExtensions; }
        }

        /// <summary>
        /// Returns true if document is valid.
        /// </summary>
        public bool IsValid
        {
            // Runs the full validation on every read and drops the messages; call Validate to get
            // them.
            get
            {
                List<ValidationResult> results;
                return Validate(out results);
            }
        }

        /// <summary>
        /// Class for overriding XML namespace mapping.
        /// </summary>
        [XmlNamespaceDeclarations]
        protected XmlSerializerNamespaces Namespaces { get { return namespaces; } }

        /// <summary>
        /// Returns a Selroto Error document from an XmlReader.
        /// </summary>
        /// <param name="reader">XmlReader to load the document from.</param>
        /// <returns>Selroto Error document instance based on the XML in the reader.</returns>
        public static ErrorDocument Load(XmlReader reader)
        {
            // The caller's reader is used with whatever settings it has, and it is not disposed
            // here.
            var serializer = new XmlSerializer(typeof(ErrorDocument));

            // A root element other than "error" in the error namespace makes Deserialize throw
            // InvalidOperationException rather than return null.
            return serializer.Deserialize(reader) as ErrorDocument;
        }

        /// <summary>
        /// Returns a Selroto Error document from a Stream.
        /// </summary>
        /// <param name="reader">Stream to load the document from.</param>
        /// <returns>Selroto Error document instance based on the XML in the stream.</returns>
        public static ErrorDocument Load(Stream reader)
        {
            var serializer = new XmlSerializer(typeof(ErrorDocument));

            // A document containing a DOCTYPE is rejected, and nothing external is fetched.
            // CloseInput stays false, so disposing the XmlReader leaves the caller's stream open.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(reader, settings))
            {
                return serializer.Deserialize(xmlReader) as ErrorDocument;
            }
        }

        /// <summary>
        /// Returns a Selroto Error document from a TextReader.
        /// </summary>
        /// <param name="textReader">A TextReader containing the text describing the Selroto Error document.</param>
        /// <returns>Selroto Error document instance based on the XML in the reader.</returns>
        public static ErrorDocument Load(TextReader textReader)
        {
            var serializer = new XmlSerializer(typeof(ErrorDocument));

            // Same reader settings as the Stream overload; the caller's TextReader stays open
            // after the XmlReader is disposed.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(textReader, settings))
            {
                return serializer.Deserialize(xmlReader) as ErrorDocument;
            }
        }

        /// <summary>
        /// Returns a Selroto Error document from a string.
        /// </summary>
        /// <param name="text">The string describing the Selroto Error document.</param>
        /// <returns>Selroto Error document instance based on the XML in the string.</returns>
        public static ErrorDocument Parse(string text)
        {
            // An empty string is also reported as ArgumentNullException. Whitespace-only text
            // passes this check and then fails in the XML parser.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");

            return Load(new StringReader(text));
        }

        /// <summary>
        /// Adds debug information to the ErrorDocument.
        /// </summary>
        /// <param name="debug">The debug information to add.</param>
        public void AddDebugInformation(string debug)
        {
            // Added unchecked; a null or empty entry is only reported by Validate. Debug entries
            // may span several lines, unlike error details.
            debugInformation.Add(debug);
        }

        /// <summary>
        /// Adds a detail to the ErrorDocument.
        /// </summary>
        /// <param name="detail">The error detail to add.</param>
        public void AddErrorDetail(string detail)
        {
            // Added unchecked; null, empty or multi-line entries are only reported by Validate or
            // a validating WriteTo.
            errorDetails.Add(detail);
        }

        /// <summary>
        /// Adds a prefix namespace pair to ErrorDocument namespaces.
        /// </summary>
        /// <param name="prefix">Namespace prefix</param>
        /// <param name="ns">Namespace</param>
        public void AddNamespaces(string prefix, string ns)
        {
            if (string.IsNullOrEmpty(prefix))
                throw new ArgumentNullException("prefix");

            if (string.IsNullOrEmpty(ns))
                throw new ArgumentNullException("ns");

            // Every pair added here is declared on the root element when the document is
            // serialised.
            Namespaces.Add(prefix, ns);
        }

        /// <summary>
        /// Serialises without validation, so an invalid document still produces text. The output
        /// has no XML declaration.
        /// </summary>
        public override string ToString()
        {
            string serializedErrorDocument;

            var settings = new XmlWriterSettings { OmitXmlDeclaration = true };

            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    WriteTo(xmlWriter, false);

                    serializedErrorDocument = stringWriter.ToString();
                }
            }

            return serializedErrorDocument;
        }

        /// <summary>
        /// Render the document contents as XML into a XmlWriter.
        /// </summary>
        /// <param name="writer">The target writer.</param>
        /// <param name="validate">Indicating whether to validate against contract.</param>
        /// <exception cref="ArgumentNullException">If the writer parameter is null</exception>
        /// <exception cref="AggregateException">Thrown if validate is true and the contents of the document does not match the contract</exception>
        public void WriteTo(XmlWriter writer, bool validate = true)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            List<ValidationResult> validationResults;

            // Validation runs before anything is written, so a failing document leaves the writer
            // untouched. Each ValidationResult becomes one ValidationException inside the
            // AggregateException.
            if (validate && !Validate(out validationResults))
                throw new AggregateException(validationResults.Select(error => new ValidationException(error.ErrorMessage)));

            var serializer = new XmlSerializer(typeof(ErrorDocument));
            serializer.Serialize(writer, this, Namespaces);
        }

        /// <summary>
        /// validates the content of the ErrorDocument using its annotations and any extension schemata.
        /// </summary>
        /// <param name="validationResults">The results of the validation</param>
        /// <returns>true if the validation was succesful, otherwise false</returns>
        public bool Validate(out List<ValidationResult> validationResults)
        {
            var validationContext = new ValidationContext(this, null, null);
            var results = new List<ValidationResult>();

            // Passing true checks every validation attribute on the public properties, not only
            // Required.
            bool isValid = Validator.TryValidateObject(this, validationContext, results, true);
            // The && short-circuits: extensions are checked only when the properties pass, and All
            // stops at the first failing extension. Results then hold messages from that one
            // extension only.
            isValid = isValid && elementsExtensions.All(e => ValidateElementExtension(e, results));

            validationResults = results;

            return isValid;
        }

        private bool ValidateElementExtension(ErrorDocumentExtension extension, List<ValidationResult> results)
        {
            var validationContext = new ValidationContext(extension, null, null);

            return Validator.TryValidateObject(extension, validationContext, results, true);
        }

        /// <summary>
        /// On a collection, checks each entry in turn. An empty collection passes because All over
        /// no items is true. A null collection falls through to the base check and fails. Example:
        /// ["a", ""] fails and [] passes.
        /// </summary>
        private class ChildRequiredAttribute : RequiredAttribute
        {
            public override bool IsValid(object value)
            {
                // A plain string is IEnumerable<char>, which does not convert to
                // IEnumerable<object>, so it reaches the base check as one value.
                var collection = value as IEnumerable<object>;

                if (collection == null)
                    return base.IsValid(value);

                return collection.All(i => base.IsValid(i));
            }
        }

        /// <summary>
        /// Applies the pattern to each entry of a collection, so one entry with a line break fails
        /// the whole property. An empty collection passes.
        /// </summary>
        private class ChildRegularExpressionAttribute : RegularExpressionAttribute
        {
            public ChildRegularExpressionAttribute(string pattern)
                : base(pattern)
            {
            }

            public override bool IsValid(object value)
            {
                var collection = value as IEnumerable<object>;

                if (collection == null)
                    return base.IsValid(value);

                return collection.All(i => base.IsValid(i));
            }
        }
    }
}
