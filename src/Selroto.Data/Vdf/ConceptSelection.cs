/*
 * Holds a named concept together with its list of variants and the currently selected one; only
 * changes to SelectedVariant raise PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Selroto.Data.Vdf
{
    public class ConceptSelection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Value { get; set; }

        private VariantSelection selectedVariant;
        public VariantSelection SelectedVariant
        {
            get { return selectedVariant; }
            set
            {
                selectedVariant = value;
                // Raised on every set, even when the same variant is assigned again;
                // CallerMemberName supplies "SelectedVariant".
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Callers fill and change this one list in place; edits to it raise no notification.
        /// </summary>
        public List<VariantSelection> Variants
        {
            get { return variants; }
        }

        #region implementation

        List<VariantSelection> variants = new List<VariantSelection>();

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
