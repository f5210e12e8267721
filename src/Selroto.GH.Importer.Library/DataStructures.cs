/*
 * Plain value holders: one records a change to a resource by id, resource type and change type,
 * the other groups four related long ids.
 */
namespace Selroto.GH.Importer.Library
{
    internal struct ChangelogItem
    {
        public long ResourceId;
        public string ResourceType;
        public string ChangeType;
        /// <summary>
        /// Assigns the three arguments in order; a default instance leaves both strings null.
        /// </summary>
        public ChangelogItem(long rId, string rType, string cType)
        {
            ResourceId = rId;
            ResourceType = rType;
            ChangeType = cType;
        }
    }

    internal struct VariantControlScenesIds
    {
        public long TemplateId;
        public long ConceptId;
        public long VariantId;
        public long ControlSceneId;
    }
}
