/*
 * Declares one creation method per boundary type, so the host obtains empty entity lists, blobs,
 * date ranges, configuration readers and extended connections without naming any implementing
 * class. Each method returns an interface only. Nothing here fixes whether a call gives a new or a
 * shared instance.
 */
using Selroto.Pilot.Database.Entities;

namespace Selroto.Pilot.Database.Boundary
{
    /// <summary>
    /// The factory the host creates through COM: connections, configuration, blobs, date ranges and
    /// the entity lists.
    /// </summary>
    public interface IDatabaseBoundaryFactory
    {
        void AssertFieldOffset(string entityTypeName, string fieldName, int offset);
        IBlob CreateBlob();
        ICategoryList CreateCategoryList();
        IConceptList CreateConceptList();
        IConceptVariantSceneInfoList CreateConceptVariantSceneInfoList();
        IControlSceneInfoList CreateControlSceneInfoList();
        IDataElementList CreateDataElementList();
        IDateRange CreateDateRange();
        /// <summary>
        /// Builds a further connection from an already created main connection, with settings read
        /// through the supplied IApplicationConfiguration.
        /// </summary>
        IDatabaseConnection CreateExtendedConnection(IDatabaseConnection main, IApplicationConfiguration config);
        IGeneratedTemplateList CreateGeneratedTemplatesList();
        IHostAuthenticationList CreateHostAuthenticationList();
        IIdentifiedTextList CreateIdentifiedTextList();
        /// <summary>
        /// Returns a configuration reader for the local machine registry under baseKey; its
        /// GetString then looks up settings by section and key.
        /// </summary>
        IApplicationConfiguration CreateLocalMachineRegistryConfiguration(string baseKey);
        IOutputChannelList CreateOutputChannelList();
        IPlaylistList CreatePlaylistList();
        IScriptUnitList CreateScriptUnitList();
        ISearchProviderList CreateSearchProviderList();
        IStringList CreateStringList();
        IStringPairList CreateStringPairList();
        ITableInfoList CreateTableInfoList();
        ITemplateInfoList CreateTemplateList();
        IUpdateActionList CreateUpdateActionList();
        IVariantInfoList CreateVariantList();
        ITagList ITagList();
    }
}
