/*
 * Wraps a single modeling Field for COM clients, exposing its name, scalar value, origin URI and
 * definition details, and converting it to and from XML through VdfSerializer. Members act on the
 * wrapped Field object itself, and the wrapper holds no other state. Most members catch any
 * exception, write it to Trace as an error and rethrow it with its original stack, so a failure
 * reaches both the COM caller and the trace log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [Guid("40E5BDEF-CF0C-4CC3-9BED-A1EA3ECA39AD")]
    public class VdfFieldGuestModule : IVdfField
    {
        /// <summary>
        /// Rejecting null here lets every member use the field without its own null check.
        /// </summary>
        public VdfFieldGuestModule(Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field", "Field must not be null.");
            }

            this.field = field;
        }

        /// <summary>
        /// True when the field's own type definition specifies a feed select mode. Otherwise the
        /// nearest choice is found, starting at this field and climbing through Field parents, and
        /// that choice's collection source decides through ApplySubfields. A field with no
        /// definition, or with no choice that has a collection source, is not linked.
        /// </summary>
        public bool IsLinkedToFeed
        {
            get
            {
                try
                {
                    if (field.Definition != null)
                    {
                        //Feed in this field
                        if (field.Definition.TypeDef.FeedSelectMode != Modeling.FeedSelectMode.NotSpecified)
                        {
                            return true;
                        }

                        //Feed in parent choice with apply sub fields
                        var choice = field.Definition.TypeDef.Choice;
                        var parentField = field.Parent as Field;
                        // The climb stops at the first choice found, at a parent that is not a
                        // Field, or at a parent without a definition. Example: this field has no
                        // choice and its parent has one whose collection source applies subfields,
                        // so the result is true.
                        while (choice == null && parentField != null && parentField.Definition != null)
                        {
                            choice = parentField.Definition.TypeDef.Choice;
                            parentField = parentField.Parent as Field;
                        }

                        if (choice != null && choice.CollectionSource != null)
                        {
                            return choice.CollectionSource.ApplySubfields;
                        }
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Logger.ExceptionToMessage(ex));
                    throw;
                }
            }
        }

        public bool IsValueXml
        {
            // A non-scalar field is never reported as holding XML.
            get { return field is ScalarField && ((ScalarField)field).IsXml; }
        }

        public string MediaType
        {
            get
            {
                // A missing definition and a missing media type both give an empty string, so COM
                // callers never receive null.
                if (field.Definition == null)
                {
                    return string.Empty;
                }

                return field.Definition.TypeDef.MediaType ?? string.Empty;
            }
        }

        public string GetName()
        {
            try
            {
                return field.Name;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string GetValue()
        {
            try
            {
                // Only scalar fields hold a value, so asking a composite field throws
                // InvalidOperationException, which is logged and rethrown. A null value comes back
                // as an empty string.
                var scalarField = field as ScalarField;
                if (scalarField == null)
                {
                    throw new InvalidOperationException("Failed to get the value for " + field.Name + ". Scalar field required.");
                }

                return scalarField.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void SetValue(string value)
        {
            try
            {
                // Unlike GetValue, a non-scalar field is skipped here without an error.
                var scalarField = field as ScalarField;
                if (scalarField == null)
                {
                    //Don't set value on non atomic fields.
                    return;
                }

                scalarField.Value = value;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string GetOriginUri()
        {
            try
            {
                // A field with no origin yields an empty string rather than null.
                return (field.Origin != null) ? field.Origin.AbsoluteUri : string.Empty;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void SetOriginUri(string originUri)
        {
            try
            {
                // Null or empty clears the origin. Any other string must parse as an absolute URI,
                // or the Uri constructor throws UriFormatException; that exception is logged and
                // rethrown, and the origin is left unchanged.
                field.Origin = string.IsNullOrEmpty(originUri)
                    ? null
                    : new Uri(originUri);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string GetFieldDefXml()
        {
            try
            {
                if (field.Definition == null)
                {
                    return string.Empty;
                }

                // Unlike the model and payload Save methods, this writer uses default settings and
                // does not omit the XML declaration.
                var builder = new StringBuilder();
                var xmlFieldWriter = XmlWriter.Create(builder);
                VdfSerializer.WriteFieldDef(field.Definition, xmlFieldWriter);
                // Closing flushes the writer into the builder. Reading the builder before this
                // point could give incomplete XML.
                xmlFieldWriter.Close();

                return builder.Length > 0 ? builder.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string GetFeedUri()
        {
            try
            {
                // An empty string stands for either no definition or no feed URI.
                return ((field.Definition == null) || (field.Definition.FeedUri == null))
                    ? string.Empty
                    : field.Definition.FeedUri.AbsoluteUri;
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void Load(string fieldXml)
        {
            try
            {
                // Null or empty XML does nothing and leaves the field as it is.
                if (string.IsNullOrEmpty(fieldXml))
                {
                    return;
                }

                using (var reader = new StringReader(fieldXml))
                using (var xmlFieldReader = XmlReader.Create(reader))
                {
                    // The XML is merged into the existing field object instead of replacing it,
                    // which the readonly field reference requires.
                    VdfSerializer.MergeField(field, xmlFieldReader);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public string Save()
        {
            try
            {
                var builder = new StringBuilder();
                // Disposing the writer at the end of the using block flushes it before the builder
                // is read.
                using (XmlWriter xmlFieldWriter = XmlWriter.Create(builder))
                {
                    VdfSerializer.WriteField(field, xmlFieldWriter);
                }

                return builder.ToString();
            }
            catch (Exception ex)
            {
                Trace.TraceError(Logger.ExceptionToMessage(ex));
                throw;
            }
        }
        /// <summary>
        /// The wrapped field, set once in the constructor and never replaced.
        /// </summary>
        private readonly Field field;
    }
}
