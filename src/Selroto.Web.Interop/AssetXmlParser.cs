using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Utilities.Logging;
using Selroto.Web.OpenSearch;

namespace Selroto.Web.Interop
{
    public class AssetXmlParser : IAssetXmlParser
    {
        /// <summary>
        /// Parse an XML string of an asset into an IAssetSearchItem that can be used by client apps
        /// </summary>
        /// <param name="assetXml">The asset XML to parse</param>
        /// <returns>An interop searchable item</returns>
        public IAssetSearchItem ParseAssetXml(string assetXml)
        {
            try
            {
                using (var sr = new StringReader(assetXml))
                {
                    using (var reader = new XmlTextReader(sr) { XmlResolver = null })
                    {
                        return AssetSearchGuestModule.GetAssetSearchItem(new AssetItem(SyndicationItem.Load(reader)) { AssetXml = assetXml });
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(Logger.ExceptionToMessage(exception));
                throw;
            }
        }
    }
}
