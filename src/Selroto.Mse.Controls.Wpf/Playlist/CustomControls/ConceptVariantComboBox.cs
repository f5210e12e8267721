/*
 * Extends the editable combo box so that choosing the empty string makes the bound PlaylistEntry
 * re-announce its Concept and Variant properties.
 */
using System.Windows.Controls;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Playlist.CustomControls
{
    public class ConceptVariantComboBox : CustomComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The as-cast gives null for non-string items, so only a real empty string triggers
            // this.
            if (this.SelectedItem as string == string.Empty && this.DataContext is PlaylistEntry)
            {
                (this.DataContext as PlaylistEntry).FirePropertyChanged("Concept");
                (this.DataContext as PlaylistEntry).FirePropertyChanged("Variant");
            }
        }
    }
}
