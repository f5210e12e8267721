using System.Windows;
using Selroto.Utilities.DragDrop;

namespace Selroto.Utilities.Wpf.DragDrop
{
	/// <summary>
	/// Turns dropped data the manager cannot read itself (a file drop) into a drag object.
	/// Returning null ignores the drop.
	/// </summary>
	public delegate DragObject TranslateDropEventHandler(IDataObject data);

	/// <summary>
	/// Tells whether dropped data (a file drop) is acceptable.
	/// </summary>
	public delegate bool IsValidDropEventHandler(IDataObject data);
}
