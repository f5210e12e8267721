/*
 * Carries a saved data element with the links used to edit and save it. It reads its concept and
 * variant names from the attached payload, preferring publishing variables over the
 * concept-variant choice field.
 */
using System;
using System.Collections.Generic;
using Selroto.Vdf;

namespace Selroto.Data.Models
{
    public class DataElement : DataElementInfo
    {
        public Uri EditUri { get; set; }

        public Uri TemplateUri { get; set; }

        public Payload Payload { get; set; }

        /// <summary>
        /// Publishing variables are read only when the payload is bound. If the payload is unbound
        /// or has no "alternative_concept" key, the name falls back to the concept subfield of
        /// "-concept-variant-choice". A null Payload throws at the IsBound check.
        /// </summary>
        public string ConceptName
        {
            get
            {
                IDictionary<string, string> publishAs = null;
                if (Payload.IsBound)
                {
                    publishAs = Payload.GetPublishingVariables();
                }
                if ((publishAs == null) || !publishAs.ContainsKey("alternative_concept"))
                {
                    return Payload.GetFieldValue("-concept-variant-choice/concept");
                }

                return publishAs["alternative_concept"];

            }
        }
        public string ContinueCount { get; set; }

        public Uri SaveAsNewUri { get; set; }

        /// <summary>
        /// Uses the same lookup as ConceptName, with the "alternative_variant" key and the variant
        /// subfield.
        /// </summary>
        public string VariantName
        {
            get
            {
                IDictionary<string, string> publishAs = null;
                if (Payload.IsBound)
                {
                    publishAs = Payload.GetPublishingVariables();
                }
                if ((publishAs == null) || !publishAs.ContainsKey("alternative_variant"))
                {
                    return Payload.GetFieldValue("-concept-variant-choice/variant");
                }

                return publishAs["alternative_variant"];

            }
        }

        /// <summary>
        /// Builds an unsaved element from a template, with a payload created from the template
        /// model and the template's save link as SaveAsNewUri. EditUri, InstanceId and
        /// DataElementUri are left null.
        /// </summary>
        public static DataElement FromTemplate(Template template)
        {
            return new DataElement()
                {
                    Description = "New dataelement",
                    Payload = new Payload(template.Model),
                    TemplateUri = template.TemplateUri,
                    TemplateId = template.TemplateId,
                    TemplateName = template.Description,
                    SaveAsNewUri = template.SaveElementUri,
                    SavedDate = template.SavedDate
                };
        }
    }
}
