/*
 * Marks five string settings of a completable model with text bindings to named child sub-paths.
 * For example, the primary collection comes from element_collection and the fallback from
 * fallback_collection.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Directory.Model
{
    public interface IElementCollectionModelParent : ICompletable
    {
        [BindText(SubPath = "profile_path")]
        string ProfilePath { get; set; }

        [BindText(SubPath = "element_collection")]
        string CollectionPath { get; set; }

        [BindText(SubPath = "fallback_collection")]
        string FallbackCollectionPath { get; set; }

        [BindText(SubPath = "directory")]
        string ShowName { get; set; }

        [BindText(SubPath = "element_id_attribute/id")]
        string ElementIdentifier { get; set; }
    }
}
