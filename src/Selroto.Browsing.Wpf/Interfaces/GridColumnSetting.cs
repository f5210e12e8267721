using System.Xml.Serialization;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// A stored grid column: its header id and width.
    /// </summary>
    public class GridColumnSetting
    {
        [XmlAttribute("header")]
        public string Header { get; set; }

        [XmlAttribute("width")]
        public double Width { get; set; }
    }
}
