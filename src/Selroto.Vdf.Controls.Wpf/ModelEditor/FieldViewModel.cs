using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Selroto.Vdf.Controls.CollectionPicker.Wpf;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.ModelEditor
{
    /// <summary>
    /// One row of the field linker: a field (or sub-field) of the definition, or a field found
    /// only in the feed's payload, with the feed select mode chosen for it.
    /// </summary>
    public class FieldViewModel : DependencyObject
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(FeedSelectModeViewModel), typeof(FieldViewModel), new PropertyMetadata(null, null, CoerceSelectedItem));
        public static readonly DependencyProperty IsMatchProperty = DependencyProperty.Register("IsMatch", typeof(bool), typeof(FieldViewModel), new PropertyMetadata(false));
        public static readonly DependencyProperty ExampleValueProperty = DependencyProperty.Register("ExampleValue", typeof(string), typeof(FieldViewModel), new PropertyMetadata(null));
        public static readonly DependencyPropertyKey NameProperty = DependencyProperty.RegisterReadOnly("Name", typeof(string), typeof(FieldViewModel), new PropertyMetadata(null));

        /// <summary>
        /// A row for a defined field; the mode it selects is the one its type stores, looked up in
        /// <paramref name="availableModes"/> (a mode not listed there selects "None").
        /// </summary>
        public FieldViewModel(FieldDef fieldDef, ObservableCollection<FeedSelectModeViewModel> availableModes)
        {
            AvailableModes = availableModes;
            ChangeName(fieldDef.Name);
            var stored = fieldDef.TypeDef.FeedSelectMode == FeedSelectMode.Link && string.IsNullOrEmpty(fieldDef.TypeDef.FeedSelectLinkRel)
                ? null
                : new FeedSelectModeViewModel(fieldDef.TypeDef.FeedSelectMode, fieldDef.TypeDef.FeedSelectLinkRel);
            SelectedItem = stored == null || availableModes == null ? stored : availableModes.FirstOrDefault(m => m.Equals(stored));
        }

        /// <summary>
        /// A row for a field that only the feed's payload has, with a value taken from the feed.
        /// </summary>
        public FieldViewModel(string name, bool isOnlyInPayload, ObservableCollection<FeedSelectModeViewModel> availableModes, string exampleValue)
        {
            AvailableModes = availableModes;
            ChangeName(name);
            IsOnlyInPayload = isOnlyInPayload;
            ExampleValue = exampleValue;
            SelectedItem = null;
        }

        /// <summary>
        /// The modes the row can choose from; shared by every row of one linker.
        /// </summary>
        public ObservableCollection<FeedSelectModeViewModel> AvailableModes { get; private set; }

        /// <summary>
        /// The field's name, or its dotted path below the linked field.
        /// </summary>
        public string Name
        {
            get { return (string) GetValue(NameProperty.DependencyProperty); }
        }

        /// <summary>
        /// The chosen mode; setting null selects "None" (<see cref="FeedSelectMode.NotSpecified"/>).
        /// </summary>
        public FeedSelectModeViewModel SelectedItem
        {
            get { return (FeedSelectModeViewModel) GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Whether the feed's payload has a field of this name.
        /// </summary>
        public bool IsMatch
        {
            get { return (bool) GetValue(IsMatchProperty); }
            set { SetValue(IsMatchProperty, value); }
        }

        /// <summary>
        /// Whether only the feed's payload has this field, not the definition.
        /// </summary>
        public bool IsOnlyInPayload { get; private set; }

        /// <summary>
        /// The value of the field in the feed's first payload.
        /// </summary>
        public string ExampleValue
        {
            get { return (string) GetValue(ExampleValueProperty); }
            set { SetValue(ExampleValueProperty, value); }
        }

        /// <summary>
        /// Changes the shown name only; the row still stands for the same field.
        /// </summary>
        public void ChangeName(string name)
        {
            SetValue(NameProperty, name);
        }

        private static object CoerceSelectedItem(DependencyObject d, object baseValue)
        {
            if (baseValue != null)
                return baseValue;
            var row = (FieldViewModel) d;
            var none = new FeedSelectModeViewModel(FeedSelectMode.NotSpecified);
            return row.AvailableModes == null ? none : row.AvailableModes.FirstOrDefault(m => m.Equals(none)) ?? none;
        }
    }
}
