/*
 * Adds the MSE host name to the base source's XML attributes as msehost and reads it back. If the
 * attribute is absent, the current host, "localhost" by default, is kept.
 */
using System.Text;
using System.Xml;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.DragDrop
{
	public class MseDragSource : DragObjectSource
	{
		public MseDragSource()
		{
			MseHost = "localhost";
		}

		public MseDragSource(string mseHost)
		{
			MseHost = mseHost;
		}

		public string MseHost { get; set; }
		

		public override void SerialiseSourceAttributes(StringBuilder sb)
		{
			base.SerialiseSourceAttributes(sb);

			// The leading space separates this attribute from whatever the base wrote before it.
			sb.Append(" msehost=\"");
			sb.Append(MseHost);
			sb.Append("\" ");
		}

		public override void ParseXmlData(XmlNode xn)
		{
			base.ParseXmlData(xn);

			var mseHostAttribute = xn.Attributes.GetNamedItem("msehost");
			if (mseHostAttribute != null)
			{
				MseHost = mseHostAttribute.Value;
			}
		}
	}
}
