/*
 * Declares two enums: primary versus fallback collection target, and collection path versus
 * type-and-name pivot information.
 */
using Selroto.Mse.Directory.Model;

namespace Selroto.Mse.Directory
{
    public enum ElementCollectionTargetKind
    {
        Primary,
        Fallback
    }

    public enum CompositeEntityPivotInformationKind
    {
        CollectionPath,
        CollectionTypeAndName
    }
}
