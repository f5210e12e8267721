/*
 * A label and term pair, set only by the constructor.
 */
namespace Selroto.Web.OpenSearch
{
    public class AssetTag
    {
        public AssetTag(string label, string term)
        {
            this.Label = label;
            this.Term = term;
        }

        public string Label { get; private set; }

        public string Term { get; private set; }
    }
}
