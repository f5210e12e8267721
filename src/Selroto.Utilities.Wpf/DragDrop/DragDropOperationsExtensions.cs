/*
 * Translates between the library's DragDropOperation flags and WPF's DragDropEffects in both
 * directions, so the manager can pass its allowed effects to DoDragDrop and map the result back.
 */
using System.Windows;
using Selroto.Utilities.DragDrop;

namespace Selroto.Utilities.Wpf.DragDrop
{
	static public class DragDropOperationsExtensions
	{
		/// <summary>
		/// Template and Link have no counterpart here and both become Copy, so the mapping loses
		/// information: Move|Link gives Move|Copy, which converts back as Copy|Move.
		/// </summary>
		static public DragDropEffects ConvertDragDropEffects(this DragDropOperation operation)
		{
			DragDropEffects operationTranslator = DragDropEffects.None;

			if ((operation & DragDropOperation.Copy) == DragDropOperation.Copy)
				operationTranslator |= DragDropEffects.Copy;
			if ((operation & DragDropOperation.Move) == DragDropOperation.Move)
				operationTranslator |= DragDropEffects.Move;
			if ((operation & DragDropOperation.Template) == DragDropOperation.Template)
				operationTranslator |= DragDropEffects.Copy;
			if ((operation & DragDropOperation.Link) == DragDropOperation.Link)
				operationTranslator |= DragDropEffects.Copy;

			// fix validity (while dragging DragDropEffects.None but with some allowed 
			// operation is invalid on the other way. daft hey.)
			if ((operationTranslator & DragDropEffects.None) == 0 && operationTranslator != DragDropEffects.None)
			{
				operationTranslator ^= DragDropEffects.None;
			}

			return operationTranslator;
		}

		static public DragDropOperation ConvertDragDropOperation(this DragDropEffects effects)
		{
			var ops = DragDropOperation.None;
			if ((effects & DragDropEffects.Copy) == DragDropEffects.Copy)
				ops |= DragDropOperation.Copy;
			if ((effects & DragDropEffects.Move) == DragDropEffects.Move)
				ops |= DragDropOperation.Move;
			if ((effects & DragDropEffects.Link) == DragDropEffects.Link)
				ops |= DragDropOperation.Link;
			// When every bit of DragDropEffects.All is set, the flags gathered above are replaced
			// as a whole by DragDropOperation.All.
			if ((effects & effects & DragDropEffects.All) == DragDropEffects.All)
				ops = DragDropOperation.All;

			return ops;
		}
	}
}
