/*
 * Lets a DataGrid hand its own default styles to columns added later, through attached properties.
 * Setting ReplaceDefaultStyle to true on a grid subscribes to its Columns collection. Each column
 * added afterwards is checked by type, and any style that is still the WPF built-in default is
 * swapped for the style held in the matching attached property on that grid. Columns already
 * present when the flag turns true are not touched, and turning the flag back to false leaves the
 * subscription in place.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Vdf.Controls.Wpf.Themes {
    public class DataGridColumnDefaultStyleProvider {
        /// <summary>
        /// Defaults to false. The change callback acts only when the new value is true.
        /// </summary>
        public static readonly DependencyProperty ReplaceDefaultStyleProperty =
            DependencyProperty.RegisterAttached("ReplaceDefaultStyle", typeof(bool), typeof(DataGridColumnDefaultStyleProvider), new PropertyMetadata(false, OnReplaceDefaultStyle));

        public static void SetReplaceDefaultStyle(DataGrid element, bool value) {
            element.SetValue(ReplaceDefaultStyleProperty, value);
        }

        public static bool GetReplaceDefaultStyle(DataGrid element) {
            return (bool)element.GetValue(ReplaceDefaultStyleProperty);
        }

        /// <summary>
        /// Editing style for text columns. It is null by default, so on a grid where it is unset,
        /// added text columns get a null editing style in place of the built-in one.
        /// </summary>
        public static readonly DependencyProperty TextColumnStyleProperty =
            DependencyProperty.RegisterAttached("TextColumnStyle", typeof(Style), typeof(DataGridColumnDefaultStyleProvider), new PropertyMetadata(null));

        public static void SetTextColumnStyle(UIElement element, Style value) {
            // NOTE: Must be UIElement as DataGrid inherits must be set on FrameworkElement or DataGridColumn
            element.SetValue(TextColumnStyleProperty, value);
        }

        public static Style GetTextColumnStyle(UIElement element) {
            return (Style)element.GetValue(TextColumnStyleProperty);
        }

        /// <summary>
        /// Editing style for checkbox columns, kept apart from CheckBoxColumnStyle, which replaces
        /// the display ElementStyle.
        /// </summary>
        public static readonly DependencyProperty CheckBoxColumnEditStyleProperty =
            DependencyProperty.RegisterAttached("CheckBoxColumnEditStyle", typeof(Style), typeof(DataGridColumnDefaultStyleProvider), new PropertyMetadata(null));

        /// <summary>
        /// Editing style for combo box columns. Nothing here changes their display style.
        /// </summary>
        public static readonly DependencyProperty ComboBoxColumnStyleProperty =
            DependencyProperty.RegisterAttached("ComboBoxColumnStyle", typeof(Style), typeof(DataGridColumnDefaultStyleProvider), new PropertyMetadata(null));

        public static void SetComboBoxColumnStyle(UIElement element, Style value) {
            // NOTE: Must be UIElement as DataGrid inherits must be set on FrameworkElement or DataGridColumn
            element.SetValue(ComboBoxColumnStyleProperty, value);
        }

        public static Style GetComboBoxColumnStyle(UIElement element) {
            return (Style)element.GetValue(ComboBoxColumnStyleProperty);
        }

        public static void SetCheckBoxColumnEditStyle(UIElement element, Style value) {
            // NOTE: Must be UIElement as DataGrid inherits must be set on FrameworkElement or DataGridColumn
            element.SetValue(CheckBoxColumnEditStyleProperty, value);
        }

        public static Style GetCheckBoxColumnEditStyle(UIElement element) {
            return (Style)element.GetValue(CheckBoxColumnEditStyleProperty);
        }

        public static readonly DependencyProperty CheckBoxColumnStyleProperty =
            DependencyProperty.RegisterAttached("CheckBoxColumnStyle", typeof(Style), typeof(DataGridColumnDefaultStyleProvider), new PropertyMetadata(null));

        public static void SetCheckBoxColumnStyle(UIElement element, Style value) {
            // NOTE: Must be UIElement as DataGrid inherits must be set on FrameworkElement or DataGridColumn
            element.SetValue(CheckBoxColumnStyleProperty, value);
        }

        public static Style GetCheckBoxColumnStyle(UIElement element) {
            return (Style)element.GetValue(CheckBoxColumnStyleProperty);
        }

        /// <summary>
        /// Casts d directly, so attaching the flag to anything other than a DataGrid throws
        /// InvalidCastException.
        /// </summary>
        static void OnReplaceDefaultStyle(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var dataGrid = (DataGrid)d;

            // NewValue arrives boxed as object, so Equals compares the value rather than the
            // reference. A false value does nothing.
            if(Equals(e.NewValue, true)) {
                // The lambda captures dataGrid, so styles are read from the grid that owns the
                // collection. Replace, Reset and other actions are ignored, which means only newly
                // added columns are restyled.
                dataGrid.Columns.CollectionChanged += (sender, args) => {
                    if(args.Action == NotifyCollectionChangedAction.Add) {
                        foreach(var column in args.NewItems) {
                            // A non-column item becomes null here and passes through every type
                            // test in UpdateColumnStyles without any change.
                            UpdateColumnStyles(column as DataGridColumn, dataGrid);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Tries the text, checkbox and combo box column types in turn. Any other column kind, such
        /// as a template column, is left unchanged.
        /// </summary>
        static void UpdateColumnStyles(DataGridColumn column, DataGrid dataGrid) {
            var textColumn = column as DataGridTextColumn;
            if(textColumn != null) {
                // Reference comparison against the framework default, so a style the column was
                // given in XAML or code is kept.
                if(textColumn.EditingElementStyle == DataGridTextColumn.DefaultEditingElementStyle) {
                    textColumn.EditingElementStyle = GetTextColumnStyle(dataGrid);
                }
                return;
            }

            var checkBoxColumn = column as DataGridCheckBoxColumn;
            if(checkBoxColumn != null) {
                // The display and editing styles are checked separately, so one may be replaced
                // while a custom other is kept.
                if(checkBoxColumn.ElementStyle == DataGridCheckBoxColumn.DefaultElementStyle) {
                    checkBoxColumn.ElementStyle = GetCheckBoxColumnStyle(dataGrid);
                }

                if(checkBoxColumn.EditingElementStyle == DataGridCheckBoxColumn.DefaultEditingElementStyle) {
                    checkBoxColumn.EditingElementStyle = GetCheckBoxColumnEditStyle(dataGrid);
                }
                return;
            }

            var comboBoxColumn = column as DataGridComboBoxColumn;
            if(comboBoxColumn != null) {
                // For combo box columns only the editing style is considered, and ElementStyle
                // stays as it is.
                if(comboBoxColumn.EditingElementStyle == DataGridComboBoxColumn.DefaultEditingElementStyle) {
                    comboBoxColumn.EditingElementStyle = GetComboBoxColumnStyle(dataGrid);
                }
            }
        }
    }
}
