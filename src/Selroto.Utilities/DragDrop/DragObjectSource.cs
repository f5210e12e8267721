/*
 * Records whether a drag source is readonly and round-trips that flag through a self-closing
 * source element; subclasses can add attributes by overriding SerialiseSourceAttributes.
 */
using System.Text;
using System.Xml;

namespace Selroto.Utilities.DragDrop
{
    public class DragObjectSource
    {
        public DragObjectSource()
        {
            IsReadonly = false;
        }

        public virtual bool IsReadonly { get; set; }

        public virtual void SerialiseToXml(StringBuilder sb)
        {
            sb.Append("<source ");
            SerialiseSourceAttributes(sb);
            sb.Append("/>");
        }

        public virtual void SerialiseSourceAttributes(StringBuilder sb)
        {
            sb.Append(" readonly=\"");
            sb.Append(IsReadonly.ToString().ToLower());
            sb.Append("\" ");
        }

        public virtual void ParseXmlData(XmlNode xn)
        {
            var rdonlyAttribute = xn.Attributes.GetNamedItem("readonly");
            if (rdonlyAttribute != null)
            {
                // Only the exact text true sets the flag, which matches the ToLower output written
                // above; a missing attribute keeps the current value.
                IsReadonly = rdonlyAttribute.Value == "true";
            }
        }
    }
}
