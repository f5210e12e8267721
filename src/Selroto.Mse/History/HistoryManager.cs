using System.Collections.Generic;
using Selroto.Collections;

namespace Selroto.Mse.History
{
	public class HistoryManager : NotifyPropertyChangedBase
	{
		#region SINGLETON
		/**
		 * HistoryManager utilizes the singleton pattern to ensure it is available to all parts of the
		 * code without referencing it.  Simply call HistoryManager.GetInstance().Do(new MyRevertAction(params));
		 * to save a history item.
		 * 
		 * The singleton instance is declared readonly ensuring we don't ever need to synchronize it because we
		 * only need the 1 instance.
		 * */

		private static readonly HistoryManager Instance = new HistoryManager();
		private HistoryManager() { }

		public static HistoryManager GetInstance()
		{
			return Instance;
		}
		#endregion

		private readonly Stack<IHistoryAction> undoActions = new Stack<IHistoryAction>();
		private readonly Stack<IHistoryAction> redoActions = new Stack<IHistoryAction>();

		public bool CanUndo
		{
			get { return undoActions.Count > 0; }
		}

		public bool CanRedo
		{
			get { return redoActions.Count > 0; }
		}

		public string CurrentUndoAction
		{
			// With an empty stack this reads "Undo " with a trailing space.
			get { return "Undo " + (undoActions.Count > 0 ? undoActions.Peek().Label : string.Empty); }
		}

		public string CurrentRedoAction
		{
			get { return "Redo " + (redoActions.Count > 0 ? redoActions.Peek().Label : string.Empty); }
		}

		public void Undo()
		{
			if (!CanUndo)
			{
				return;
			}

			// Perform the action and move it to the redo stack
			IHistoryAction action = undoActions.Pop();
			// The action moves to the redo stack before it runs, so if Undo throws it stays on
			// redo and leaves the undo stack.
			redoActions.Push(action);
			action.Undo();
			FireRelevantPropertyChangedEvents();
		}

		public void Redo()
		{
			if (!CanRedo)
			{
				return;
			}

			// Perform the action and move it to the undo stack
			IHistoryAction action = redoActions.Pop();
			undoActions.Push(action);
			action.Do();
			FireRelevantPropertyChangedEvents();
		}

		public void Do(IHistoryAction action)
		{
			// Store the action in the undo stack so it can be undone (clears the redo stack)
			redoActions.Clear();
			undoActions.Push(action);
			// The action is pushed before it runs, so an exception in Do leaves it undoable.
			action.Do();
			FireRelevantPropertyChangedEvents();
		}

		private void FireRelevantPropertyChangedEvents()
		{
			FirePropertyChanged("CanUndo");
			FirePropertyChanged("CanRedo");
			FirePropertyChanged("CurrentUndoAction");
			FirePropertyChanged("CurrentRedoAction");
		}
	}
}
