using System.Linq;
using System.Xml.Linq;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// As seen from Mosaic, TextField is a model composite case that represents a text element
    /// </summary>
    public class TextField : BaseField
    {
        /// <summary>
        /// Constructs a TextField from an xml element of a model document
        /// </summary>
        /// <param name="element"></param>
        public TextField(XElement element)
            : base(element)
        {
        }

    }
}
