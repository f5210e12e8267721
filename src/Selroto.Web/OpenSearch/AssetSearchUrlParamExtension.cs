/*
 * A value object that copies a param's name, namespace and optional flag (not its value) and
 * compares by those three.
 */
namespace Selroto.Web.OpenSearch
{
    public class AssetSearchUrlParamExtension : IAssetSearchUrlParamExtension
    {
        public AssetSearchUrlParamExtension(OpenSearchParam openSearchParam)
        {
            Name = openSearchParam.Name;
            Namespace = openSearchParam.Namespace;
            Optional = openSearchParam.Optional;
        }

        public string Name { get; private set; }

        public string Namespace { get; private set; }

        public bool Optional { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required here, so a subclass or another implementation is
            // never equal through this overload, even when the typed overload below would say it
            // is.
            if (obj.GetType() != typeof (AssetSearchUrlParamExtension))
            {
                return false;
            }

            return Equals((IAssetSearchUrlParamExtension) (AssetSearchUrlParamExtension) obj);
        }

        public bool Equals(IAssetSearchUrlParamExtension other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Name == other.Name && Namespace == other.Namespace && Optional == other.Optional;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields that Equals compares, with the usual
                // seed-and-multiply scheme; unchecked lets the products wrap around on overflow.
                int result = 851 + (Name != null ? Name.GetHashCode() : 0);
                result = result*37 + (Namespace != null ? Namespace.GetHashCode() : 0);
                result = result*37 + Optional.GetHashCode();
                return result;
            }
        }
    }
}
