/*
 * Wraps an Alternative as a bindable selection item that exposes its sub-alternatives as
 * VariantSelection entries. The constructor builds the variant list once. Value comes from the
 * alternative itself, or, when that is null, from the first sub-alternative with a "concept"
 * field. Setting SelectedVariant raises PropertyChanged first, then SelectedVariantChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.TemplateViewModels
{
    public class ConceptSelection : INotifyPropertyChanged, IDisplayable
    {
        private readonly Alternative alternative;
        private VariantSelection selectedVariant;
        public event EventHandler<EventArgs> SelectedVariantChanged;

        public ConceptSelection(Alternative alternative)
        {
            this.alternative = alternative;

            // Must run before GenerateVariants, which fills Value from a "concept" field only
            // while it is still null.
            Value = alternative.Value;

            GenerateVariants();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value { get; private set; }

        public VariantSelection SelectedVariant
        {
            get { return selectedVariant; }
            set
            {
                // There is no equality check, so assigning the same variant again still raises
                // both notifications.
                selectedVariant = value;

                NotifyPropertyChanged("SelectedVariant");
                InvokeSelectedVariantChanged();

            }
        }


        private readonly List<VariantSelection> variants = new List<VariantSelection>();

        public List<VariantSelection> Variants
        {
            get { return variants; }
        }


        private void GenerateVariants()
        {
            // With no SubChoice, Variants stays empty and Value keeps the alternative's own value.
            if (alternative.SubChoice == null) { return; }
            foreach (Alternative alt in alternative.SubChoice.Alternatives)
            {
                var v = new VariantSelection(alt);
                variants.Add(v);

                string str;
                // The first variant with "concept" wins; after that Value is non-null, so later
                // variants are only added.
                if (Value == null && alt.FieldMap.TryGetValue("concept", out str))
                {
                    this.Value = str;
                }

            }
        }



        public DisplayAttributes DisplayAttributes
        {
            get
            {
                return alternative.DisplayAttributes;
            }
        }

        private void InvokeSelectedVariantChanged()
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // handlers unsubscribe in between.
            EventHandler<EventArgs> handler = SelectedVariantChanged;
            if (handler != null) handler.Invoke(this, new EventArgs());
        }


        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


}
