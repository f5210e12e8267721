using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Selroto.Utilities.DragDrop;

namespace Selroto.Utilities.Wpf.DragDrop
{
	/// <summary>
	/// A data object over a drag object that converts it only when a format is asked for:
	/// ".net objects" gives the drag object itself (within this process), "dragdrop xml" a UTF-8
	/// stream of its XML (for other processes and the clipboard). With onlyOleData the in-process
	/// format is left out. The data is read-only.
	/// </summary>
	public class LazyDataObject : IDataObject
	{
		public const string NetObjectsFormat = ".net objects";
		public const string XmlFormat = "dragdrop xml";

		private readonly DragObject dragObject;
		private readonly bool onlyOleData;

		public LazyDataObject(DragObject dragObject, bool onlyOleData)
		{
			this.dragObject = dragObject;
			this.onlyOleData = onlyOleData;
		}

		public object GetData(string format)
		{
			return GetData(format, true);
		}

		public object GetData(Type format)
		{
			return GetData(format.FullName, true);
		}

		public object GetData(string format, bool autoConvert)
		{
			if (format == NetObjectsFormat && !onlyOleData)
				return dragObject;
			if (format == XmlFormat)
				return new MemoryStream(Encoding.UTF8.GetBytes(dragObject.ToXml()));
			return null;
		}

		public bool GetDataPresent(string format)
		{
			return GetFormats().Contains(format);
		}

		public bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.FullName);
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			return GetDataPresent(format);
		}

		public string[] GetFormats()
		{
			return onlyOleData ? new[] { XmlFormat } : new[] { NetObjectsFormat, XmlFormat };
		}

		public string[] GetFormats(bool autoConvert)
		{
			return GetFormats();
		}

		public void SetData(object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(string format, object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(Type format, object data)
		{
			throw new NotSupportedException();
		}

		public void SetData(string format, object data, bool autoConvert)
		{
			throw new NotSupportedException();
		}
	}
}
