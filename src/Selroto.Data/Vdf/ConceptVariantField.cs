using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// Represents the combination of concept- and variant choices, as seen from Mosaic.
    /// </summary>
    public class ConceptVariantField : BaseField
    {
        /// <summary>
        /// Stays null until a payload selects a concept or a caller sets it, so readers must allow
        /// for no selection.
        /// </summary>
        private ConceptSelection selectedConcept;
        private List<ConceptSelection> concepts = new List<ConceptSelection>();

        /// <summary>
        /// Constructs a ConceptVariantField from an XML element from a model document
        /// </summary>
        /// <param name="element"></param>
        public ConceptVariantField(XElement element)
            : base(element)
        {
            // The model element must hold a choice child; without it the loop below dereferences
            // null and construction throws.
            XElement choiceElement = element.Element(VdfConstants.VizNs + "choice");
            foreach (XElement alernativeElement in choiceElement.Elements(VdfConstants.VizNs + "alternative"))
            {
                AddConceptFromModel(alernativeElement);
            }


        }
        /// <summary>
        /// The set of selectable concepts
        /// </summary>    
        public List<ConceptSelection> Concepts
        {
            get
            {
                return concepts;
            }
        }
        /// <summary>
        /// The currently selected concept 
        /// </summary>
        public ConceptSelection SelectedConcept
        {
            get
            {
                return this.selectedConcept;
            }
            // Raises both notifications even when the same concept is assigned again.
            set
            {
                this.selectedConcept = value;
                NotifyPropertyChanged("SelectedConcept");
                NotifyFieldValueChanged();
            }
        }

        /// <summary>
        /// Deflates the set concept and varant as XElements and adds them to the parent element
        /// </summary>
        /// <param name="parent"></param>
        public override void AddPayload(XElement parent)
        {
            // Writes a nested field holding two child fields named "concept" and "variant", the
            // shape ApplyPayload reads back.
            XNamespace vizNs = VdfConstants.VizNs;

            XElement fieldElement = new XElement(vizNs + "field", new XAttribute("name", Name));
            parent.Add(fieldElement);

            string conceptVal = string.Empty;
            string variantVal = string.Empty;
            // With no concept selected both values are written as empty strings, so the payload
            // always carries both child fields.
            if (this.SelectedConcept != null)
            {
                conceptVal = this.SelectedConcept.Value;
                variantVal = this.SelectedConcept.SelectedVariant == null ? string.Empty : this.SelectedConcept.SelectedVariant.Value;
            }
            fieldElement.Add(new XElement(vizNs + "field",
                                new XAttribute("name", "concept"),
                                    new XElement(vizNs + "value",
                                        conceptVal)));          
            fieldElement.Add(new XElement(vizNs + "field",
                                new XAttribute("name", "variant"),
                                    new XElement(vizNs + "value",
                                        variantVal)));
        }

        /// <summary>
        /// Applies payload from a field element
        /// </summary>
        /// <param name="payloadFieldElement"></param>
        public override void ApplyPayload(XElement payloadFieldElement)
        {
            string conceptValue;
            // First throws when no child field is named "concept", and a matching field without a
            // value child throws too; either case falls back to an empty string.
            try
            {
                conceptValue =
                    (from c in payloadFieldElement.Elements(VdfConstants.VizNs + "field")
                     where c.Attribute("name") != null && c.Attribute("name").Value == "concept"
                     select c.Element(VdfConstants.VizNs + "value").Value).First();
            }
            catch (Exception) //this happens if there is no field element with concept value
            {
                conceptValue = string.Empty;
            }
            
            string variantValue;
            try
            {
                 variantValue =
                    (from c in payloadFieldElement.Elements(VdfConstants.VizNs + "field")
                     where c.Attribute("name") != null && c.Attribute("name").Value == "variant"
                     select c.Element(VdfConstants.VizNs + "value").Value).First();
            }
            catch (Exception) //this happens if there is no field element with variant value
            {
                variantValue = string.Empty;
            }

            //set the concept and variant to the one in the payload
            SetConceptVariantByVal(conceptValue, variantValue);
        }
        /// <summary>
        /// Selects a concept and variant by specifying the string values
        /// </summary>
        /// <param name="conceptVal"></param>
        /// <param name="variantVal"></param>
        private void SetConceptVariantByVal(string conceptVal, string variantVal)
        {
            // The first concept with a matching value wins, so duplicate concept values hide the
            // later ones.
            ConceptSelection selectedConcept = (this.concepts.FirstOrDefault(x=> x.Value == conceptVal));
            if (selectedConcept != null)            
            {
                VariantSelection variant = selectedConcept.Variants.FirstOrDefault(v => v.Value == variantVal);
                // The concept is only selected when its variant also matches, so a valid concept
                // with an unknown variant is ignored entirely.
                if (variant != null)
                {
                    // The variant is set before the concept, so the change notification fires
                    // once both are in place.
                    selectedConcept.SelectedVariant = variant;
                    this.SelectedConcept = selectedConcept;
                }
            }
        }

        /// <summary>
        /// A missing label throws, and a missing value or nested choice element throws when
        /// dereferenced, so every concept alternative in the model must carry all three.
        /// </summary>
        private void AddConceptFromModel(XElement conceptElement)
        {
            ConceptSelection cs = new ConceptSelection();
            if (conceptElement.Attribute("label") != null)
            {
                cs.Name = conceptElement.Attribute("label").Value;
            }
            else
            {
				throw new Exception("Concept alternative does not contain a label");
            }
            cs.Value = conceptElement.Element(VdfConstants.VizNs + "value").Value;

            XElement variantsElement = conceptElement.Element(VdfConstants.VizNs + "choice");
            foreach (XElement variant in variantsElement.Elements(VdfConstants.VizNs + "alternative"))
            {
                AddConceptVariant(cs, variant);
            }
            concepts.Add(cs);
        }

        /// <summary>
        /// Both a label attribute and a value child are required; a missing one throws when
        /// dereferenced.
        /// </summary>
        private void AddConceptVariant(ConceptSelection concept, XElement variant)
        {
            VariantSelection vs = new VariantSelection();
            vs.Name = variant.Attribute("label").Value;
            vs.Value = variant.Element(VdfConstants.VizNs + "value").Value;

            concept.Variants.Add(vs);
        }
    }
}
