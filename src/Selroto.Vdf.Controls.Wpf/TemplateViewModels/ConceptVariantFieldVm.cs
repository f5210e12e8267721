/*
 * Presents the concept-variant template field as ConceptSelection objects built from the choice's
 * alternatives. The selected concept and variant are written into the "concept" and "variant"
 * sub-fields of SourceField. Construction selects the first concept and its first variant, so an
 * empty list of alternatives, or a first concept with no variants, makes First throw. A variant
 * change reaches the source field only for the currently selected concept.
 */
using System.Collections.Generic;
using System.Linq;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.TemplateViewModels
{
    public class ConceptVariantFieldVm : FieldVm
    {
        private ConceptSelection selectedConcept;

        public ConceptVariantFieldVm(FieldVmContext context) : base(context)
        {
            var field = context.Field;
            GenerateConceptSelection();
        }

        public List<ConceptSelection> Concepts { get; private set; }

        /// <summary>
        /// The concept-variant field of a template: the bound field named
        /// "-concept-variant-choice" whose choice lists the concepts, each with a sub-choice of
        /// variants.
        /// </summary>
        public static bool Check(Field field)
        {
            return field.Name == "-concept-variant-choice"
                && field.Definition != null
                && field.Definition.TypeDef.Choice != null
                && field.Definition.TypeDef.Choice.Alternatives != null;
        }

        public ConceptSelection SelectedConcept
        {
            get { return selectedConcept; }
            set 
            {
                // The field values are written before the SelectedConcept notification, so
                // listeners already see the new values.
                selectedConcept = value;
                SetConceptFieldValue(value);
                FirePropertyChanged("SelectedConcept");
            }
        }

        /// <summary>
        /// When "concept" is not a ScalarField nothing is written, not even the variant. A null
        /// concept clears both sub-fields to empty strings, and a concept without a selected
        /// variant clears only "variant".
        /// </summary>
        private void SetConceptFieldValue(ConceptSelection value)
        {
            var conceptFieldComposite = SourceField["concept"];
            var conceptField = conceptFieldComposite as ScalarField;

            if (conceptField == null)
                return;

            conceptField.Value = value == null ? string.Empty : value.Value;

            var variantField = SourceField["variant"] as ScalarField;
            if (variantField != null)
                variantField.Value = value == null || value.SelectedVariant == null ? string.Empty : value.SelectedVariant.Value;

            // Propagate new concept value to ensure UI can validate correctly
            FirePropertyChanged("Value");
            FirePropertyChanged("IsValid");
        }

        private void GenerateConceptSelection()
        {
            Concepts = new List<ConceptSelection>();

            foreach (var alternative in FieldDef.TypeDef.Choice.Alternatives)
            {
                var concept = new ConceptSelection(alternative);
                concept.SelectedVariantChanged += SelectedVariantChangedForConcept;
                Concepts.Add(concept);
            }

            // The setter writes the variant from whatever the first concept holds at this point.
            // The next line then chooses its first variant, which SelectedVariantChangedForConcept
            // handles.
            SelectedConcept = Concepts.First();
            SelectedConcept.SelectedVariant = SelectedConcept.Variants.First();
        }

        /// <summary>
        /// Ignores events from concepts that are not selected, so they cannot overwrite the
        /// variant. A null selected variant also leaves the earlier value in place.
        /// </summary>
        private void SelectedVariantChangedForConcept(object sender, System.EventArgs e)
        {
            if (SelectedConcept == null)
                return;

            if (sender != SelectedConcept || SelectedConcept.SelectedVariant == null)
                return;

            var variantFieldComposite = SourceField["variant"];
            var variantField = variantFieldComposite as ScalarField;

            if (variantField != null)
                variantField.Value = SelectedConcept.SelectedVariant.Value;

            // Propagate new variant value to update UI to reflect valid variants
            FirePropertyChanged("Value");
            FirePropertyChanged("IsValid"); 
        }
    }
}
