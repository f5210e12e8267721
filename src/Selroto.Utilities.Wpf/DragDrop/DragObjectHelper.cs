using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Wpf.DragDrop
{
	static public class DragObjectHelper
	{
		static public DragObject FromDataObject(IDataObject obj)
		{
			if (obj == null)
				return null;

			// is this a drag beginning from our app?
			try
			{
				// An object dragged from this process comes back directly under this format.
				DragObject dataObject = obj.GetData(".net objects") as DragObject;
				if (dataObject != null)
					return dataObject;
			}
			catch (COMException)
			{
				//"Impossible de convertir un objet COM de type Com.DataObject en un type interop".
			}

			// nope ... this can also be from a straight common sense application via plain xml
			try
			{
				MemoryStream ms = obj.GetData("dragdrop xml") as MemoryStream;
				if (ms != null)
				{
					try
					{
						// Rewinds first, because the stream may already have been read.
						ms.Seek(0, SeekOrigin.Begin);
						Byte[] bytearray = new Byte[ms.Length];
						ms.Read(bytearray, 0, (int)ms.Length);
						string message = Encoding.UTF8.GetString(bytearray);

						// Text that is not a serialized drag object gives null rather than an
						// exception.
						if (DragObject.IsSerialisedDragObject(message))
							return DragObject.DragObjectFromXml(message);
					}
					catch (Exception Err)
					{
						AppLog.Exception(Err);
					}
				}
				else
					AppLog.Warning("Unable to handle the data format on the clipboard.");
			}
			catch (COMException)
			{
				//"Impossible de convertir un objet COM de type Com.DataObject en un type interop".
			}

			return null;
		}

		/// <summary>
		/// Creates a data object that will be used when dragging and dropping the given drag object
		/// </summary>
		static public IDataObject ToDataObject(this DragObject self, bool onlyOleData)
		{
			// Returns a lazy object, so conversion to the data formats is deferred until a target
			// asks for them.
			return new LazyDataObject(self, onlyOleData);
		}
	}
}
