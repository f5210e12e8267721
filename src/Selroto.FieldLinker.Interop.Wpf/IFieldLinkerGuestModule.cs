/*
 * COM-visible contract for the guest module: it adds a replaceable logic object and a modal dialog
 * that reports whether the result was confirmed and saved.
 */
using System.Runtime.InteropServices;
using Selroto.Interop.Wpf;

namespace Selroto.FieldLinker.Interop.Wpf
{
	[Guid("BDC0886B-78DF-4D22-B4F4-3B9DF87C426E")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFieldLinkerGuestModule : IGuestModule
	{
		IFieldLinkerGuestModuleLogic Logic { get; set; }

		bool ShowDialogForTemplateAndField(string templatePath, string fieldName);
	}
}
