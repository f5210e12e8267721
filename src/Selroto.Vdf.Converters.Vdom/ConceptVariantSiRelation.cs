using System.Collections.Generic;

namespace Selroto.Vdf.Converters.Vdom
{
    /// <summary>
    /// Configuration of a concept variant relationship, optionally with a list of scene infoss.
    /// </summary>
    public class ConceptVariantSiRelation
    {
        /// <summary>
        /// The list is created once and only exposed through a getter, so callers add to this same
        /// instance and it is never null.
        /// </summary>
        private readonly List<SceneInfo> sceneInfos = new List<SceneInfo>();

        /// <summary>
        /// Constructs a new instance of this type.
        /// </summary>
        /// <param name="conceptName">Name of the concept.</param>
        /// <param name="conceptValue">Value of the concept.</param>
        /// <param name="variantName">Name of the variant.</param>
        /// <param name="variantValue">Value of the variant.</param>
        public ConceptVariantSiRelation(string conceptName, string conceptValue, string variantName, string variantValue)
        {
            // Values are stored as given; no null or empty checks are made, and later lookups
            // compare ConceptName and VariantName with Equals, which throws on null.
            ConceptName = conceptName;
            VariantName = variantName;
            ConceptValue = conceptValue;
            VariantValue = variantValue;
        }

        /// <summary>
        /// Gets or sets the name of the concept.
        /// </summary>
        /// <value>The name of the concept.</value>
        public string ConceptName { get; set; }

        /// <summary>
        /// Gets or sets the value of the concept.
        /// </summary>
        /// <value>The value of the concept.</value>
        public string ConceptValue { get; set; }

        /// <summary>
        /// Gets or sets the name of the variant.
        /// </summary>
        /// <value>The name of the variant.</value>
        public string VariantName { get; set; }

        /// <summary>
        /// Gets or sets the value of the variant.
        /// </summary>
        /// <value>The value of the variant.</value>
        public string VariantValue { get; set; }

        /// <summary>
        /// Gets the scene infos haveing the concept variant combination.
        /// </summary>
        /// <value>The scene infos.</value>
        public List<SceneInfo> SceneInfos { get { return sceneInfos; } }

        /// <summary>
        /// Adds the specified scene info to the list of scene infos
        /// having this concept variant combination applied.
        /// </summary>
        /// <param name="si">The scene info.</param>
        public void Add(SceneInfo si)
        {
            // Duplicates are kept; the union step in ModelConverter later keeps only the first
            // field per name across all scene infos.
            sceneInfos.Add(si);
        }
    }
}
