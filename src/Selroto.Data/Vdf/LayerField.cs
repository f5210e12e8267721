/*
 * Models a layer choice as the list of alternatives read from a field's choice element, and tracks
 * which one is selected. Selecting an alternative raises a property-change notification and copies
 * its value into the base field's Value. Applying a payload selects the alternative whose value
 * matches the payload text. If no alternative matches, it falls back to an alternative with an
 * empty value. GetFieldValue reports the selected value, or an empty string when nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// As seen from Mosaic, LayerField is a special model composite case that represents a layer choice (with hint paths)
    /// </summary>
    public class LayerField : BaseField
    {
        /// <summary>
        /// Alternatives are kept in the order they appear in the model document.
        /// </summary>
        private readonly List<ChoiceAlternative> alternatives = new List<ChoiceAlternative>();
        List<string> allHintPaths = new List<string>();
        private ChoiceAlternative selectedAlternative;

        /// <summary>
        /// The element must have a choice child in the viz namespace, or reading its alternatives
        /// dereferences null and throws.
        /// </summary>
        public LayerField(XElement element): base(element)
        {
            XElement choiceElement = element.Element(VdfConstants.VizNs + "choice");

            foreach (XElement alernativeElement in choiceElement.Elements(VdfConstants.VizNs + "alternative"))
            {
                AddAlternative(alernativeElement);
            }
        }

        public List<ChoiceAlternative> Alternatives
        {
            get
            {
                return alternatives;
            }
        }

        public ChoiceAlternative SelectedAlternative
        {
            get
            {
                return this.selectedAlternative;
            }
            set
            {
                // Reassigning the current alternative does nothing, so it sends no repeat
                // notification and makes no repeat Value write.
                if (value != selectedAlternative)
                {
                    this.selectedAlternative = value;
                    NotifyPropertyChanged("SelectedAlternative");
                    // Clearing the selection writes an empty string, not null, into Value.
                    this.Value = (value != null) ? selectedAlternative.Value : string.Empty;
                }
            }
        }

        /// <summary>
        /// Matches against the whole text content of the payload element. Example: with
        /// alternatives "bg1" and "bg2", text "bg2" selects the second. Text "bg9" matches neither,
        /// so an alternative valued "" is chosen if one exists, otherwise the previous selection
        /// stays.
        /// </summary>
        public override void ApplyPayload(XElement payloadFieldElement)
        {
            string valueOfPayloadField = payloadFieldElement.Value;
            if (!SetSelectedAlternativeByValue(valueOfPayloadField))
            {
                SetSelectedAlternativeByValue(String.Empty);
            }
        }
        protected override object GetFieldValue()
        {
            return (SelectedAlternative != null) ? SelectedAlternative.Value : String.Empty;
        }

  
        /// <summary>
        /// Selects a ChoiceAlternative based on the value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SetSelectedAlternativeByValue(string value)
        {
            // When values repeat, the first match in list order wins.
            foreach (ChoiceAlternative alternative in Alternatives)
            {
                if (alternative.Value == value)
                {
                    this.SelectedAlternative = alternative;
                    return true;
                }            
            }

            return false;
        }

        /// <summary>
        /// Both the label attribute and the value child must exist, or the dereference throws.
        /// </summary>
        private void AddAlternative(XElement alternativeElement)
        {
            ChoiceAlternative choiceAlternative = new ChoiceAlternative();
            choiceAlternative.Name = alternativeElement.Attribute("label").Value;
            choiceAlternative.Value = alternativeElement.Element(VdfConstants.VizNs + "value").Value;
            
            alternatives.Add(choiceAlternative);
        }
    }
}
