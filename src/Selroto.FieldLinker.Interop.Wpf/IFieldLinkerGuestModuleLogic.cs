/*
 * COM-visible contract for the module's logic: loading a template field, saving, enabled and dirty
 * flags, a callback, and property-change notifications that the module uses to rebind its views.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Selroto.FieldLinker.Interop.Wpf
{
	[Guid("EF5C3ADE-AC40-4F05-9EA8-D3B361ED4774")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFieldLinkerGuestModuleLogic : INotifyPropertyChanged
	{
		IFieldLinkerCallback Callback { get; set; }

		bool IsEnabled { get; set; }
		bool IsDirty { get; set; }

		void SetSettingsRootPath(string path);
		void LoadAsync(string templatePath, string fieldName);
		bool Save();
	}
}
