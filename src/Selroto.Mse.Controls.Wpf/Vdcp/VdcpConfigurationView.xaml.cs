/*
 * Code-behind for the VDCP configuration view. It lets the user move resolved composite entities
 * between a primary target box, a fallback target box and a candidate list, by dragging or
 * double-clicking, and forwards each move to commands on the VdcpConfigurationViewModel found in
 * DataContext. Each box's CompositeEntityPresenter carries a Tag, and a drag packs the entity
 * under a data format built from the source's tag, so the drop handler can tell where it came from
 * and which target to clear. Mouse down records a start point and captures the mouse, mouse move
 * starts the drag past the system drag distance, and mouse up releases capture. It also opens the
 * selection, creation and confirmation dialogs, and re-queries command state when IsComplete may
 * have changed.
 */
namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Navigation;
	using Selroto.Mse.Directory;
	using DelegateCommand = Selroto.Utilities.Wpf.DelegateCommand<Selroto.Mse.Directory.ElementCollectionTargetKind>;

	public partial class VdcpConfigurationView : INotifyPropertyChanged
	{
		/// <summary>
		/// These values must match the Tag strings set on the presenters, since tags are compared
		/// to them and also turned into drag formats.
		/// </summary>
		const string PrimaryTag = "primary";
		const string FallbackTag = "fallback";
		const string CandidateTag = "candidate";

		/// <summary>
		/// These must equal DragFormatNameFromTag for the same tag, spelling included, or drops
		/// misread where the entity came from.
		/// </summary>
		const string PrimaryTargetDragFormat = "vdcp-confguration-" + PrimaryTag + "-composite-entity";
		const string FallbackTargetDragFormat = "vdcp-confguration-" + FallbackTag + "-composite-entity";
		const string TargetCandidateDragFormat = "vdcp-confguration-" + CandidateTag + "-composite-entity";

		readonly DelegateCommand selectPlaylistCommand;
		readonly DelegateCommand selectTrioShowCommand;

		/// <summary>
		/// Set only by a single-click press, and cleared on release or once a drag starts, so each
		/// press starts at most one drag.
		/// </summary>
		bool leftMouseButtonDownOnTargetOrCandidateBox;
		Point dragStartPoint;

		public VdcpConfigurationView()
		{
			InitializeComponent();

			// Both commands read ViewModel when they run, not at construction, so they follow
			// later DataContext changes; they can run only while CanChangeConfiguration is true.
			selectPlaylistCommand = new DelegateCommand(
				targetKind => ExecuteSelectSomethingCommand(targetKind, ViewModel.PlaylistDirectory),
				_ => ViewModel.CanChangeConfiguration
			);

			selectTrioShowCommand = new DelegateCommand(
				targetKind => ExecuteSelectSomethingCommand(targetKind, ViewModel.ShowDirectory),
				_ => ViewModel.CanChangeConfiguration
			);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		bool isHandlerSelectionOpen;

		public bool IsHandlerSelectionOpen
		{
			get { return isHandlerSelectionOpen; }
			set
			{
				if (isHandlerSelectionOpen == value)
				{
					return;
				}

				isHandlerSelectionOpen = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("IsHandlerSelectionOpen"));
				}
			}
		}

		public ICommand SelectPlaylistCommand
		{
			get { return selectPlaylistCommand; }
		}

		public ICommand SelectTrioShowCommand
		{
			get { return selectTrioShowCommand; }
		}

		/// <summary>
		/// Null whenever DataContext is not a VdcpConfigurationViewModel.
		/// </summary>
		VdcpConfigurationViewModel ViewModel
		{
			get { return DataContext as VdcpConfigurationViewModel; }
		}

		/// <summary>
		/// Checks the start element itself first, then walks up VisualTreeHelper parents, and
		/// returns null if no element of the type is found up to the root.
		/// </summary>
		static DependencyObject FindAncestorOfType<TAncestorType>(DependencyObject current)
				where TAncestorType : DependencyObject
		{
			do
			{
				if (current is TAncestorType)
				{
					return current;
				}

				current = VisualTreeHelper.GetParent(current);
			}
			while (current != null);

			return null;
		}

		/// <summary>
		/// Runs the command only if CanExecute allows it for the same parameter, and reports
		/// whether it ran.
		/// </summary>
		static bool TryExecuteCommand(ICommand command, object commandParameter = null)
		{
			if (!command.CanExecute(commandParameter))
			{
				return false;
			}

			command.Execute(commandParameter);
			return true;
		}

		void OnTargetOrCandidateBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!ViewModel.CanChangeConfiguration)
			{
				// Don't need to handle it, because this interface isn't supposed to be window-dragable.
				return;
			}

			// A second click of a double-click arrives with ClickCount 2 and is routed to the
			// double-click handler instead of starting a drag.
			if (e.ClickCount == 1)
			{
				leftMouseButtonDownOnTargetOrCandidateBox = true;
				dragStartPoint = e.GetPosition(null);

				// Element capture keeps the move and up events coming to this box even after the
				// pointer leaves it.
				Mouse.Capture(sender as IInputElement, CaptureMode.Element);
			}
			else if (e.ClickCount == 2)
			{
				OnTargetOrCandidateBoxDoubleClick(sender, e);
			}

			// Always handled, to make it impossible to drag the modal dialog window.
			e.Handled = true;
		}

		void OnTargetOrCandidateBoxPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Only the release of a single click ends a pending press.
			if (e.ClickCount != 1)
			{
				return;
			}

			leftMouseButtonDownOnTargetOrCandidateBox = false;

			if (Mouse.Captured == sender)
			{
				Mouse.Capture(sender as IInputElement, CaptureMode.None);
			}

			e.Handled = true;
		}

		void OnTargetOrCandidateBoxPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (!leftMouseButtonDownOnTargetOrCandidateBox)
			{
				return;
			}

			var newDragStartPoint = e.GetPosition(null);
			Vector dragDelta = dragStartPoint - newDragStartPoint;

			// A drag starts only once either axis passes the system minimum. For example, a 2 px
			// horizontal and 1 px vertical move stays below a 4 px minimum and returns, and a 5 px
			// horizontal move starts the drag.
			if (Math.Abs(dragDelta.X) < SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(dragDelta.Y) < SystemParameters.MinimumVerticalDragDistance)
			{
				return;
			}

			leftMouseButtonDownOnTargetOrCandidateBox = false;

			if (Mouse.Captured == sender)
			{
				Mouse.Capture(sender as IInputElement, CaptureMode.None);
			}

			var compositeEntityPresenter = FindAncestorOfType<CompositeEntityPresenter>(e.OriginalSource as DependencyObject)
					as CompositeEntityPresenter;
			if (compositeEntityPresenter == null)
			{
				return;
			}

			var compositeEntity = compositeEntityPresenter.DataContext as ResolvedCompositeEntity;
			if (compositeEntity == null)
			{
				return;
			}

			// The source tag picks the data format, so a drag from the primary box is packed as
			// the primary format.
			var tag = compositeEntityPresenter.Tag as string;
			var data = new DataObject(DragFormatNameFromTag(tag), compositeEntity);
			DragDrop.DoDragDrop(compositeEntityPresenter, data, DragDropEffects.Move);
		}

		void OnCompositeEntityAcceptingDragEnterOrOver(object sender, DragEventArgs e)
		{
			var tag = (sender as FrameworkElement).Tag as string;
			// The same check runs on every enter and over event, so the cursor and the highlight
			// follow the current position.
			bool isDragAllowed = IsDragAllowed(tag, e.Data);

			e.Effects = isDragAllowed
					? DragDropEffects.Move
					: DragDropEffects.None;

			var senderComposite = sender as CompositeEntityPresenter;
			if (senderComposite != null)
			{
				senderComposite.IsAcceptedDragOver = isDragAllowed;
			}
		}

		void OnCompositeEntityAcceptingDragLeave(object sender, DragEventArgs e)
		{
			var senderComposite = sender as CompositeEntityPresenter;
			if (senderComposite != null)
			{
				// Clears the highlight so that a presenter does not stay marked once the drag
				// moves away.
				senderComposite.IsAcceptedDragOver = false;
			}
		}

		void OnCompositeEntityAcceptingDragDrop(object sender, DragEventArgs e)
		{
			var tag = (sender as FrameworkElement).Tag as string;
			if (!IsDragAllowed(tag, e.Data))
			{
				return;
			}

			// Need to remove the composite from the original target, if it came from one of those boxes.
			ICommand commandToClearOriginalTarget = null;
			if (e.Data.GetDataPresent(PrimaryTargetDragFormat))
			{
				commandToClearOriginalTarget = ViewModel.ClearPrimaryTargetCommand;
			}
			else if (e.Data.GetDataPresent(FallbackTargetDragFormat))
			{
				commandToClearOriginalTarget = ViewModel.ClearFallbackTargetCommand;
			}

			if (commandToClearOriginalTarget != null)
			{
				TryExecuteCommand(commandToClearOriginalTarget);
			}

			// If this is a composite entity target,
			// it should now be added as a target.
			if (tag != CandidateTag)
			{
				var sourceComposite = ExtractCompositeEntityFromDraggedDataObject(e.Data);

				// Every tag other than primary, null included, sets the fallback target. A drop on
				// the candidate box only clears the source target.
				var commandToSet = (tag == PrimaryTag)
						? ViewModel.SetPrimaryTargetCommand
						: ViewModel.SetFallbackTargetCommand;

				TryExecuteCommand(commandToSet, sourceComposite);
			}

			// Asks WPF to re-evaluate CanExecute, since the targets have changed.
			CommandManager.InvalidateRequerySuggested();
		}

		bool IsDragAllowed(string dropTargetTag, IDataObject dataObject)
		{
			// Data without any of the three formats, such as from other drag sources, is rejected.
			if (!dataObject.GetDataPresent(PrimaryTargetDragFormat)
					&& !dataObject.GetDataPresent(FallbackTargetDragFormat)
					&& !dataObject.GetDataPresent(TargetCandidateDragFormat))
			{
				return false;
			}

			// If we are not allowed to drop something where we are.
			if (dataObject.GetDataPresent(DragFormatNameFromTag(dropTargetTag)))
			{
				return false;
			}

			return true;
		}

		ResolvedCompositeEntity ExtractCompositeEntityFromDraggedDataObject(IDataObject dataObject)
		{
			// Takes the first format present in primary, fallback and candidate order, and gives
			// null if the payload is not a ResolvedCompositeEntity.
			return (
				dataObject.GetData(PrimaryTargetDragFormat)
				?? dataObject.GetData(FallbackTargetDragFormat)
				?? dataObject.GetData(TargetCandidateDragFormat)
			) as ResolvedCompositeEntity;
		}

		string DragFormatNameFromTag(string tag)
		{
			return "vdcp-confguration-" + tag + "-composite-entity";
		}

		void OnTargetOrCandidateBoxDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}

			var compositeEntityPresenter = FindAncestorOfType<CompositeEntityPresenter>(e.OriginalSource as DependencyObject)
					as CompositeEntityPresenter;
			if (compositeEntityPresenter == null)
			{
				return;
			}

			var compositeEntity = compositeEntityPresenter.DataContext as ResolvedCompositeEntity;
			var tag = compositeEntityPresenter.Tag as string;
			// Double-clicking a target box removes its entity, while double-clicking a candidate
			// makes it the primary target. Any other tag does nothing.
			switch (tag)
			{
				case PrimaryTag:
					TryExecuteCommand(ViewModel.ClearPrimaryTargetCommand);
					break;

				case FallbackTag:
					TryExecuteCommand(ViewModel.ClearFallbackTargetCommand);
					break;

				case CandidateTag:
					TryExecuteCommand(ViewModel.SetPrimaryTargetCommand, compositeEntity);
					break;
			}
		}

		void ExecuteSelectSomethingCommand(ElementCollectionTargetKind targetKind, PlaylistDirectory directory)
		{
			var dialog = new Directory.PlaylistOrShowSelectionDialog
			{
				DataContext = directory
			};

			// Nothing changes unless the dialog closes with a true result.
			if (dialog.ShowDialog() != true)
			{
				return;
			}

			var compositeEntity = new ResolvedCompositeEntity(dialog.SelectedDirectoryItem.Model);
			// The target kind from the command parameter picks which set-target command receives
			// the selected item.
			TryExecuteCommand(ViewModel.GetSetTargetCommand(targetKind), compositeEntity);
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldViewModel = e.OldValue as VdcpConfigurationViewModel;
			if (oldViewModel != null)
			{
				// Detaching the old view model stops it from invoking this view after DataContext
				// changes.
				oldViewModel.PropertyChanged -= OnIsCompleteMaybeChangedSomewhere;
				oldViewModel.TargetCandidates.PropertyChanged -= OnIsCompleteMaybeChangedSomewhere;

				oldViewModel.AbandoningDisabledHandler -= OnAbandoningDisabledHandler;
			}

			var viewModel = e.NewValue as VdcpConfigurationViewModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += OnIsCompleteMaybeChangedSomewhere;
				viewModel.TargetCandidates.PropertyChanged += OnIsCompleteMaybeChangedSomewhere;

				viewModel.AbandoningDisabledHandler += OnAbandoningDisabledHandler;
			}
		}

		void OnIsCompleteMaybeChangedSomewhere(object sender, PropertyChangedEventArgs e)
		{
			// A null or empty property name means that all properties changed, so it is treated
			// like an IsComplete change.
			if (e.PropertyName != "IsComplete"
					&& !string.IsNullOrEmpty(e.PropertyName))
			{
				return;
			}

			CommandManager.InvalidateRequerySuggested();
		}

		void OnOpenHandlerSelection(object sender, RequestNavigateEventArgs e)
		{
			IsHandlerSelectionOpen = true;
		}

		void OnHandlerSelected(object sender, System.EventArgs e)
		{
			IsHandlerSelectionOpen = false;
		}

		void OnCreateNewHandler(object sender, RequestNavigateEventArgs e)
		{
			var dialog = new CreateVdcpHandlerDialog();
			if (dialog.ShowDialog() != true)
			{
				return;
			}

			TryExecuteCommand(ViewModel.CreateHandlerCommand, dialog.EnteredHandlerName);
		}

		void OnDeleteHandler(object sender, RequestNavigateEventArgs e)
		{
			// The dialog defaults to Cancel, and only OK goes on to delete the current handler.
			var result = MessageBox.Show(string.Format(
				"This will remove the VDCP handler \"{0}\" from the Media Sequencer.",
				ViewModel.Handler.Name
			), "Please confirm", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

			if (result != MessageBoxResult.OK)
			{
				return;
			}

			TryExecuteCommand(ViewModel.DeleteHandlerCommand, ViewModel.Handler);
		}

		void OnAbandoningDisabledHandler(object sender, AbandoningDisabledHandlerEventArgs e)
		{
			var result = MessageBox.Show(
				"You have disabled the VDCP handler. A disabled handler is not functional, "
				+ "and any changes you've made to the configuration of it will not take effect "
				+ "until it is started. Do you want to start it now?", "Please confirm",
				MessageBoxButton.YesNoCancel
			);

			// Yes re-enables the handler and allows leaving, No allows leaving with the handler
			// still disabled, and Cancel blocks it.
			if (result == MessageBoxResult.Yes)
			{
				ViewModel.Handler.Enabled = true;
			}

			e.IsAllowed = result != MessageBoxResult.Cancel;
		}
	}
}
