/*
 * Builds a WPF DataGrid editor for a list field and the view model that keeps its rows in step
 * with the underlying ListField. When the control's DataContext becomes a ListFieldVm, the control
 * subscribes to the RowAdded and RowRemoved events and creates one column per field definition of
 * the row model. It picks each column's kind from the definition's choice or XSD type, then binds
 * ItemsSource to Rows. Every column reads its cell through the indexed path "Fields[i]", so column
 * order must match the order of FieldDefinitions. ListFieldVm applies each add and remove to both
 * its observable Rows and listField.Rows, and raises "Value" notifications so the owner sees
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Selroto.Browsing.Feeds.Controls.Wpf;
using Selroto.Utilities.Wpf;
using Selroto.Vdf.Controls.Wpf.Behaviors;
using Selroto.Vdf.Controls.Wpf.Converter;
using Selroto.Vdf.Controls.Wpf.Extensions;
using Selroto.Vdf.Controls.Wpf.FeedBrowser;
using Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit;
using Selroto.Vdf.Controls.Wpf.Helpers;
using Selroto.Vdf.Controls.Wpf.Themes;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.List
{
	/// <summary>
	/// Interaction logic for ListFieldUserControl.xaml
	/// </summary>
	public partial class ListFieldUserControl
	{
		public ListFieldUserControl()
		{
			InitializeComponent();
			// Columns are built only once a ListFieldVm arrives as DataContext, not here.
			DataContextChanged += OnDataContextChanged;
			MainDataGrid.CellEditEnding += OnMainDataGridCellEditEnding;
		}

		/// <summary>
		/// Shows the whole field view model at the index, not its Value, through a
		/// ContentPresenter, so the visual comes from whatever template WPF finds for the content's
		/// type; for example, columnIndex 2 binds "Fields[2]".
		/// </summary>
		private static DataTemplate GetDefaultDataTemplate(int columnIndex)
		{
			var binding = new Binding(string.Format(CultureInfo.InvariantCulture, "Fields[{0}]", columnIndex));
			var factory = new FrameworkElementFactory(typeof(ContentPresenter));
			factory.SetBinding(ContentControl.ContentProperty, binding);
			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// Editing template for feed-backed choices: a compact feed browser whose DataContext is
		/// the field view model at the index, updated on every property change.
		/// </summary>
		private static DataTemplate GetChoiceEditingCellTemplate(int columnIndex)
		{
			var factory = new FrameworkElementFactory(typeof(FeedBrowser.VdfCompactBrowser));
			factory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
			factory.SetValue(HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
			factory.SetValue(CompactFeedBrowser.FewItemsThresholdProperty, 0);
			var binding = new Binding(string.Format("Fields[{0}]", columnIndex));
			binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			factory.SetBinding(DataContextProperty, binding);
			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// PriorityBinding uses the first binding that yields a value, falling through when a path
		/// cannot be resolved: first the live feed browser selection title, then the stored
		/// SelectedEntryTitle, then the raw Value.
		/// </summary>
		private static DataTemplate GetChoiceDisplayCellTemplate(int columnIndex)
		{
			var factory = new FrameworkElementFactory(typeof(TextBlock));
			var priorityBinding = new PriorityBinding();
			priorityBinding.Bindings.Add(new Binding(string.Format("Fields[{0}].FeedBrowserVm.SelectedEntry.Title", columnIndex)));
			priorityBinding.Bindings.Add(new Binding(string.Format("Fields[{0}].SelectedEntryTitle", columnIndex)));
			priorityBinding.Bindings.Add(new Binding(string.Format("Fields[{0}].Value", columnIndex)));
			factory.SetBinding(TextBlock.TextProperty, priorityBinding);
			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// Read-only display of Value for date columns; the value is shown as the binding converts
		/// it, with no extra formatting.
		/// </summary>
		private static DataTemplate GetColumnCellTemplate(int columnIndex)
		{
			var factory = new FrameworkElementFactory(typeof(TextBlock));
			factory.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

			var binding = new Binding(string.Format("Fields[{0}].Value", columnIndex));
			binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			factory.SetBinding(TextBlock.TextProperty, binding);

			return new DataTemplate { VisualTree = factory };
		}

		/// <summary>
		/// Assigning Auto to a column whose width is already Auto would not change the property.
		/// The intermediate 0 forces the column to auto-size again to the edited content.
		/// </summary>
		private void OnMainDataGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (e.Column == null) return;
			e.Column.Width = 0;
			e.Column.Width = DataGridLength.Auto;
		}

		/// <summary>
		/// No TypeDef, a choice with neither alternatives nor a feed, and any unrecognised XSD type
		/// all end as a text column. For example, XsdType "boolean" yields a check box bound to
		/// Fields[i].Value.
		/// </summary>
		private DataGridColumn CreateDataGridColumn(FieldDef columnDef, int columnIndex, bool contentWrapping)
		{
			if (columnDef.TypeDef != null)
			{
				// Shared by the combo, check box and numeric columns; the text and template
				// columns build their own bindings.
				var binding = new Binding(string.Format("Fields[{0}].Value", columnIndex));
				binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
				if (columnDef.TypeDef.Choice != null)
				{
					// A choice with neither alternatives nor a feed falls back to a text column.
					DataGridColumn returnValue = null;
					if (columnDef.TypeDef.Choice.Alternatives != null)
					{
						// The stored Value is the chosen alternative's Value, while the cell shows
						// its DisplayAttributes.Label.
						var gridCombo = new DataGridComboBoxColumn
						{
							ItemsSource = columnDef.TypeDef.Choice.Alternatives,
							SelectedValueBinding = binding,
							SelectedValuePath = "Value",
							DisplayMemberPath = "DisplayAttributes.Label",
							Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
						};
						// The custom element style applies only when both the column and the grid
						// are editable; otherwise the combo keeps its default look.
						if (columnDef.Editable && !MainDataGrid.IsReadOnly)
						{
							var style = DataGridColumnDefaultStyleProvider.GetComboBoxColumnStyle(MainDataGrid);
							if (style != null)
							{
								gridCombo.ElementStyle = style;
							}
						}
						returnValue = gridCombo;
					}
					else if (columnDef.FeedUri != null)
					{
						// Sorting and the clipboard use the selected feed entry's title rather
						// than the stored Value.
						var selectedEntryTitleBinding = string.Format("Fields[{0}].FeedBrowserVm.SelectedEntry.Title", columnIndex);
						returnValue = new DataGridTemplateColumn
						{
							CellTemplate = GetChoiceDisplayCellTemplate(columnIndex),
							CellEditingTemplate = GetChoiceEditingCellTemplate(columnIndex),
							Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
							SortMemberPath = selectedEntryTitleBinding,
							ClipboardContentBinding = new Binding(selectedEntryTitleBinding)
						};
					}
					return returnValue ?? GetDataGridTextColumn(columnIndex, columnDef, contentWrapping);
				}
				if (columnDef.TypeDef.XsdType != null)
				{
					string xsdType = columnDef.TypeDef.XsdType;
					// string.Equals here is ordinal and case-sensitive, so "Boolean" would not
					// match and would fall through to a text column.
					if (xsdType.Equals("boolean"))
					{
						return new DataGridCheckBoxColumn
						{
							Binding = binding,
							Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
						};
					}
					if (xsdType.Equals("integer") || xsdType.Equals("decimal"))
					{
						// Numeric columns bypass GetDataGridTextColumn, so they get none of its
						// spell-check, language or wrapping editing setters.
						return new DataGridTextColumn
						{
							Binding = binding,
							Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
						};
					}
					if (xsdType.Equals("dateTime") || xsdType.Equals("date"))
					{
						// A template column has no binding to sort by, so SortMemberPath names the
						// Value path explicitly.
						return new DataGridTemplateColumn
						{
							CellTemplate = GetColumnCellTemplate(columnIndex),
							CellEditingTemplate = GetDefaultDataTemplate(columnIndex),
							Width = new DataGridLength(1, DataGridLengthUnitType.Auto),
							SortMemberPath = string.Format("Fields[{0}].Value", columnIndex)
						};
					}
				}
			}
			return GetDataGridTextColumn(columnIndex, columnDef, contentWrapping);
		}

		/// <summary>
		/// The editing TextBox style is based on the grid's text column style, or on a borderless,
		/// zero-padding style when the grid supplies none. Each setter binds per cell: spell
		/// checking follows IsValidLanguage, the language comes through NullLanguageConverter, and
		/// wrapping and AcceptsReturn are derived from the whole field view model.
		/// </summary>
		private DataGridTextColumn GetDataGridTextColumn(int columnIndex, FieldDef columnDef, bool contentWrapping)
		{
			var textStyle = DataGridColumnDefaultStyleProvider.GetTextColumnStyle(MainDataGrid);
			if (textStyle == null)
			{
				textStyle = new Style(typeof(TextBox));
				textStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
				textStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(0, 0, 0, 0)));
			}

			var binding = new Binding(string.Format("Fields[{0}].Value", columnIndex))
			{ 
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			// Binds the TextBox's own DefaultUpdateSourceTrigger attached value one way, so the
			// setter below copies it into TextBoxService.UpdateSourceTriggerProperty on the same
			// element.
			var updateSourceTriggerBinding = new Binding
			{
				Path = new PropertyPath(TextBoxService.DefaultUpdateSourceTriggerProperty),
				Mode = BindingMode.OneWay,
				RelativeSource = new RelativeSource(RelativeSourceMode.Self)
			};
			var textBoxIsValidLanguageBinding = new Binding(string.Format("Fields[{0}].IsValidLanguage", columnIndex))
			{
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};

			var textBoxSpellcheckLanguageBinding = new Binding(string.Format("Fields[{0}].Language", columnIndex))
			{
				Converter = new NullLanguageConverter(),
				ConverterCulture = CultureInfo.CurrentCulture,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};

			// Both converters receive the field view model at the index, not its Value.
			var textWrappingBinding = new Binding(string.Format("Fields[{0}]", columnIndex))
			{
				Converter = new FieldVmToTextWrappingConverter()
			};

			var acceptsReturnBinding = new Binding(string.Format("Fields[{0}]", columnIndex))
			{
				Converter = new FieldVmToAcceptsReturnConverter()
			};

			var editingStyle = new Style
			{
				BasedOn = textStyle,
				TargetType = typeof (TextBox)
			};
			editingStyle.Setters.Add(new Setter(TextBoxService.UpdateSourceTriggerProperty, updateSourceTriggerBinding));
			editingStyle.Setters.Add(new Setter(SpellCheck.IsEnabledProperty, textBoxIsValidLanguageBinding));
			editingStyle.Setters.Add(new Setter(LanguageProperty, textBoxSpellcheckLanguageBinding));
			editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, textWrappingBinding));
			editingStyle.Setters.Add(new Setter(TextBox.AcceptsReturnProperty, acceptsReturnBinding));
			// Only read-only columns in a wrapping list wrap. Star width with a minimum gives them
			// a bounded width to wrap against, while the other columns keep the default width.
			if (contentWrapping && !columnDef.Editable)
			{
				var elementStyle = new Style { TargetType = typeof (TextBlock) };
				elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
				return new DataGridTextColumn
				{
					Binding = binding,
					EditingElementStyle = editingStyle,
					ElementStyle = elementStyle,
					Width = new DataGridLength(1, DataGridLengthUnitType.Star),
					MinWidth = VdfEditorConstants.FieldControlMinWidth
				};
			}
			return new DataGridTextColumn {Binding = binding, EditingElementStyle = editingStyle};
		}

		/// <summary>
		/// Assumes the added row is the last one, which holds for rows appended by AddNewRow. It
		/// selects and focuses the row's first cell and tries to start editing. If editing cannot
		/// begin, it focuses the first Control inside the cell, and uses FocusChild only when that
		/// control exists but refuses focus.
		/// </summary>
		private void FocusCellOnAdd(object s, EventArgs e)
		{
			var dataGridRows = MainDataGrid.ItemsSource as ObservableCollection<PayloadEditorViewModel>;
			if (dataGridRows == null) return;
			var cell = MainDataGrid.GetCell(dataGridRows.Count - 1, 0);
			if (cell == null) return;
			cell.IsSelected = true;
			cell.Focus();
			if (!MainDataGrid.BeginEdit())
			{
				var control = VisualChildHelper.GetVisualChild<Control>(cell);
				if (control != null && !control.Focus())
				{
					VisualChildHelper.FocusChild(cell);
				}
			}
		}

		/// <summary>
		/// Unhooks the old view model first, so a replaced context can no longer move focus in this
		/// control. If the new context is not a ListFieldVm, the existing columns and ItemsSource
		/// are left as they are.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldContext = e.OldValue as ListFieldVm;
			if (oldContext != null)
			{
				oldContext.RowAdded -= FocusCellOnAdd;
				oldContext.RowRemoved -= FocusOnAddButton;
			}
			var newContext = e.NewValue as ListFieldVm;
			if (newContext == null) return;
			newContext.RowAdded += FocusCellOnAdd;
			newContext.RowRemoved += FocusOnAddButton;
			PopulateColumns(newContext);
		}

		/// <summary>
		/// Columns are cleared and rebuilt, so calling this again never duplicates them, including
		/// the delete column added afterwards. ItemsSource is set only after all columns exist.
		/// </summary>
		private void PopulateColumns(ListFieldVm listFieldVm)
		{
			MainDataGrid.Columns.Clear();
			int i = 0;
			var dataGridCommonHeaderStyle = TryFindResource("AllColumnHeaderStyle") as Style;
			foreach (FieldDef subDef in listFieldVm.FieldDef.TypeDef.RowModel.FieldDefinitions)
			{
				DataGridColumn dgc = CreateDataGridColumn(subDef, i, listFieldVm.ContentWrapping);

				dgc.IsReadOnly = !subDef.Editable;
				dgc.Header = subDef.GetHeader();
				if (dataGridCommonHeaderStyle != null)
				{
					dgc.HeaderStyle = dataGridCommonHeaderStyle;
				}
				MainDataGrid.Columns.Add(dgc);

				// The index advances for hidden definitions too; they get a collapsed column,
				// which keeps column i aligned with Fields[i].
				i++;
				if (subDef.Visibility == FieldVisibility.Hidden)
				{
					dgc.Visibility = Visibility.Collapsed;
				}
			}

			// Called after the data columns are added and before the delete column, so the
			// right-most style lands on the last data column.
			ApplyColumnHeaderStyles();

			MainDataGrid.ItemsSource = listFieldVm.Rows;
		}

		/// <summary>
		/// The last data column's header style replaces the common one set in PopulateColumns. A
		/// "deleteColumn" resource, when found, is then appended after every data column.
		/// </summary>
		private void ApplyColumnHeaderStyles()
		{
			if (MainDataGrid.Columns.Count > 0)
			{
				var rightMostColumnHeaderStyle = TryFindResource("RightMostColumnHeaderStyle") as Style;
				if (rightMostColumnHeaderStyle != null)
				{
					MainDataGrid.Columns[MainDataGrid.Columns.Count - 1].HeaderStyle = rightMostColumnHeaderStyle;
				}
			}
			var deleteColumn = TryFindResource("deleteColumn") as DataGridTemplateColumn;
			if (deleteColumn != null)
			{
				MainDataGrid.Columns.Add(deleteColumn);
			}
		}

		/// <summary>
		/// After a row is removed, focus moves to the Add button, or to this control when the
		/// button cannot take focus.
		/// </summary>
		private void FocusOnAddButton(object sender, EventArgs e)
		{
			if (!AddButton.Focus())
			{
				Focus();
			}
		}
	}

	/// <summary>
	/// Wraps a ListField whose rows appear as PayloadEditorViewModel items. Rows and listField.Rows
	/// are kept paired entry for entry through AddNewRow, InsertNewRowAt and RemoveRow.
	/// </summary>
	internal class ListFieldVm : FieldVm, IAddFeedEntry
	{
		private readonly ListField listField;
		private readonly ObservableCollection<PayloadEditorViewModel> rows = new ObservableCollection<PayloadEditorViewModel>();

		public ListFieldVm(FieldVmContext context)
			: base(context)
		{
			var field = context.Field;
			var editorResources = context.Resources;
			listField = (ListField) field;
			foreach (var row in listField.Rows)
			{
				rows.Add(new PayloadEditorViewModel(row, editorResources, null, context.EditorSettings));
			}

			// Hooks each initial row's signals, and CollectionChanged only after filling, so
			// building the initial rows raises no "Rows" notifications.
			foreach (var row in rows)
			{
				SubscribeEvents(row);
			}

			rows.CollectionChanged += OnCollectionChanged;

			// Both commands can always execute.
			AddCommand = new DelegateCommand<Object>(ExecuteAddCommand, o => (true));
			DeleteCommand = new DelegateCommand<PayloadEditorViewModel>(ExecuteDeleteCommand, o => (true));
		}

		public event EventHandler<EntryAddEventArgs> RequestEntryAdd;

		public ObservableCollection<PayloadEditorViewModel> Rows
		{
			get
			{
				return rows;
			}
		}

		internal event EventHandler RowAdded;
		internal event EventHandler RowRemoved;

		public System.Windows.Input.ICommand AddCommand { get; private set; }
		public System.Windows.Input.ICommand DeleteCommand { get; private set; }

		/// <summary>
		/// Hidden when no row field definition is visible, even if the base says visible; for
		/// example, a list whose columns are all Hidden is not shown.
		/// </summary>
		public override bool Visible
		{
			get
			{
				return FieldDef.TypeDef.RowModel.FieldDefinitions.Any(def => def.Visibility == FieldVisibility.Visible) && base.Visible;
			}
		}

		/// <summary>
		/// For "Rows", returns whatever message the base indexer gives for "Value", so a problem
		/// with the list value surfaces on the Rows binding; every other name gets an empty string.
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case "Rows":
						return base["Value"];
					default:
						return string.Empty;
				}
			}
		}

		public static bool Check(Field field)
		{
			return field.Definition != null && field is ListField;
		}

		/// <summary>
		/// ObservableCollection.Clear raises a Reset, not a Remove, so OnCollectionChanged removes
		/// no model rows. listField.Rows must therefore be cleared explicitly. Each incoming row is
		/// then rebuilt through AddNewRow, which creates a fresh model row, and filled by
		/// RefreshPayload.
		/// </summary>
		public override void Refresh(Field field)
		{
			if (!Check(field)) return;
			var scalarField = field as ListField;
			if (scalarField != null)
			{
				Rows.Clear();
				listField.Rows.Clear();
				foreach (var row in scalarField.Rows)
				{
					var newRow = AddNewRow();
					newRow.RefreshPayload(row);
				}
			}
		}

		/// <summary>
		/// The model row is created by listField.AddRow before the view model is appended, so it
		/// already exists when CollectionChanged fires.
		/// </summary>
		internal PayloadEditorViewModel AddNewRow()
		{
			var row = CreatePayloadEditorVm();
			rows.Add(row);
			FirePropertyChanged("Value");
			return row;
		}

		/// <summary>
		/// The view-model row goes to the given index, while its model row comes from
		/// listField.AddRow like any new row.
		/// </summary>
		internal void InsertNewRowAt(int index)
		{
			rows.Insert(index, CreatePayloadEditorVm());
			FirePropertyChanged("Value");
		}

		/// <summary>
		/// Removing the payload from listField first matters: rows.Remove re-enters through
		/// OnCollectionChanged, finds the payload gone and returns false, so notifications and
		/// RowRemoved are not raised twice. It returns false when the payload is not in the list.
		/// </summary>
		internal bool RemoveRow(PayloadEditorViewModel payloadEditorVm)
		{
			if (listField.Rows.Contains(payloadEditorVm.Payload))
			{
				listField.Rows.Remove(payloadEditorVm.Payload);
				rows.Remove(payloadEditorVm);
				return true;
			}
			return false;
		}

		private PayloadEditorViewModel CreatePayloadEditorVm()
		{
			var payloadEditorViewModel = new PayloadEditorViewModel(listField.AddRow(), Resources, null, Settings);
			SubscribeEvents(payloadEditorViewModel);
			return payloadEditorViewModel;
		}

		/// <summary>
		/// Handles removals made directly on Rows: it removes the matching model row and raises
		/// RowRemoved. Only the first removed item is handled. For removals started by RemoveRow,
		/// the model row is already gone, so nothing fires here except "Rows", which is raised for
		/// every change.
		/// </summary>
		private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove
				&& e.OldItems.Count > 0)
			{
				var payloadEditorViewModel = e.OldItems[0] as PayloadEditorViewModel;
				if (payloadEditorViewModel != null && RemoveRow(payloadEditorViewModel))
				{
					FirePropertyChanged("Value");
					if (RowRemoved != null)
					{
						RowRemoved(this, EventArgs.Empty);
					}
				}
			}
			FirePropertyChanged("Rows");
		}

		/// <summary>
		/// RowAdded lets the control focus the new last row.
		/// </summary>
		private void ExecuteAddCommand(Object o)
		{
			AddNewRow();
			if (RowAdded != null)
			{
				RowAdded(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Each row's field value changes are forwarded as "Value". Entry-add requests are relayed
		/// only when the settings allow new entries.
		/// </summary>
		private void SubscribeEvents(PayloadEditorViewModel payloadEditorVm)
		{
			payloadEditorVm.FieldValueChangeSignal.Subscribe(SignalPropertyChange);
			if (Settings.CanAddNewEntry)
			{
				payloadEditorVm.RequestEntryAddSignal.Subscribe(RequestAddFeedEntryEvent);
			}
		}

		private void RequestAddFeedEntryEvent(EntryAddEventArgs e)
		{
			if(RequestEntryAdd != null)
			{
				RequestEntryAdd(this, e);
			}
		}

		/// <summary>
		/// A row whose payload is not in the list is ignored silently.
		/// </summary>
		private void ExecuteDeleteCommand(PayloadEditorViewModel payloadEditorVm)
		{
			if (RemoveRow(payloadEditorVm))
			{
				FirePropertyChanged("Value");
				if (RowRemoved != null)
				{
					RowRemoved(this, EventArgs.Empty);
				}
			}
		}

		private void SignalPropertyChange(Unit unit)
		{
			FirePropertyChanged("Value");
		}
	}
}
