using System.Linq;
using System.Xml.Linq;

namespace Selroto.Data.Vdf
{
    /// <summary>
    /// As seen from Mosaic, ImageField is a special model composite case that represents an image element
    /// </summary>
    public class ImageField : BaseField
    {
        /// <summary>
        /// Constructs an ImageField from an xml element of a model document
        /// </summary>
        /// <param name="element"></param>
        public ImageField(XElement element): base(element)
        {
        }
    }
}
