using System.Runtime.InteropServices;

namespace Selroto.FieldLinker.Interop.Wpf
{
	/// <summary>
	/// The unmanaged host implements this to be told when the dirty state changes.
	/// </summary>
	[Guid("F4375724-62DE-4095-AE17-0ABD001C20B5")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFieldLinkerCallback
	{
		// Define the methods that the unmanaged code will call.
		void IsDirtyChanged(bool value);
	}
}
