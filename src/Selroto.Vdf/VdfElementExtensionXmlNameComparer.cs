/*
 * Two extensions count as equal when their XML names, namespace included, match. Merge uses this
 * to find which extensions to replace.
 */
using System.Collections.Generic;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf
{
    public class VdfElementExtensionXmlNameComparer : IEqualityComparer<VdfElementExtension>
    {
        public bool Equals(VdfElementExtension x, VdfElementExtension y)
        {
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(VdfElementExtension obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
