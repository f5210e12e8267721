using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Selroto.Vdf;
using Selroto.Vdf.Serializing;

namespace Selroto.Mse.Rest
{
    public static class MseSettings
    {
        /// <summary>
        /// Changes the preview server URL. Use null to reset it and let it default back to the preview server on the local host.
        /// </summary>
        /// <param name="serviceDocumentUrl">MSE service document URL</param>
        /// <param name="previewServerUrl">Preview server URL, null allowed</param>
        public static Task SetPreviewServerUrl(Uri serviceDocumentUrl, Uri previewServerUrl)
        {
            // Need to do this with all the ContinueWith because this is a library, and it cannot await the task (even if it is doable with the correct compiler settings - that would be a breaking change for if this were to be used from external projects)
            return GetSettingsLink(serviceDocumentUrl).ContinueWith(
                task => SetPreviewServerUrlFromSettingsUrl(task.Result, previewServerUrl))
                .Unwrap();
        }

        /// <summary>
        /// Gets the link to the settings URL from a service document URL
        /// </summary>
        /// <param name="serviceDocumentUrl">MSE service document URL</param>
        /// <returns>The URL link to the settings feed</returns>
        internal static Task<Uri> GetSettingsLink(Uri serviceDocumentUrl)
        {
            var webrequest = WebRequest.Create(serviceDocumentUrl);

            // FromAsync adapts the Begin/End response pair into a task, and parsing runs in the
            // continuation.
            return Task.Factory.FromAsync(webrequest.BeginGetResponse, webrequest.EndGetResponse, null)
                .ContinueWith(task => GetSettingsLink(ResponseToServiceDocument(task.Result), serviceDocumentUrl));
        }

        /// <summary>
        /// Gets the setting payload from the specified service document URL
        /// </summary>
        /// <param name="serviceDocumentUrl">MSE service document URL</param>
        /// <param name="settingName">Name of the setting</param>
        /// <returns>Deserialized VDF content from VDF atom xml feed</returns>
        internal static Task<Payload> GetSettingFromServiceDocument(Uri serviceDocumentUrl, string settingName)
        {
            return GetSettingsLink(serviceDocumentUrl)
                .ContinueWith(task => GetSettingFromSettingsFeed(task.Result, settingName))
                .Unwrap();
        }

        /// <summary>
        /// Sets the setting payload from the specified service document URL
        /// </summary>
        /// <param name="serviceDocumentUrl">MSE service document URL</param>
        /// <param name="settingName">Name of the setting</param>
        /// <param name="payload">Data to be serialized into VDF xml feed</param>
        /// <returns>The task handle</returns>
        internal static Task SetSettingFromServiceDocument(Uri serviceDocumentUrl, string settingName, Payload payload)
        {            
            return GetSettingsLink(serviceDocumentUrl)
                .ContinueWith(task => SetSettingFromSettingsFeed(task.Result, settingName, payload))
                .Unwrap();
        }

        /// <summary>
        /// Ensures the preview server fields, so that they can be set on the request.
        /// </summary>
        /// <param name="payload">Payload.</param>
        internal static void EnsurePreviewServerFields(Payload payload)
        {         
            var previewServerDefinition = payload.Fields.FirstOrDefault(fieldDef => fieldDef.Name == "preview-server");
            // A missing "preview-server" field is created empty so that the host field can be
            // nested under it.
            if (previewServerDefinition == null) {
                previewServerDefinition = new ScalarField("preview-server");
                payload.Fields.Add(previewServerDefinition);
            }
            var hostDefinition = previewServerDefinition.Fields.FirstOrDefault(fieldDef => fieldDef.Name == "host");
            // An existing host field is kept as it is, so calling this again adds nothing.
            if (hostDefinition != null) {
                return;
            }
            hostDefinition = new ScalarField("host");
            previewServerDefinition.Fields.Add(hostDefinition);
        }

        private static Task SetPreviewServerUrlFromSettingsUrl(Uri settingsUrl, Uri previewServerUrl)
        {
            return GetSettingFromSettingsFeed(settingsUrl, "preview-server")
                .ContinueWith(task =>
                {
                    // A feed without the setting's item or payload gives null; the setting then
                    // starts from an empty payload.
                    var payload = task.Result ?? new Payload();

                    // A null URL stores a null host, which resets the server to the preview
                    // renderer on the local host.
                    var previewServerValue = previewServerUrl != null ? previewServerUrl.ToString() : null;

                    // This must run before SetFieldValue so that the "preview-server/host" path
                    // exists even when the server's payload lacks the field or its parent.
                    EnsurePreviewServerFields(payload);                                                                                        
                    payload.SetFieldValue("preview-server/host", previewServerValue);

                    return SetSettingFromSettingsFeed(settingsUrl, "preview-server", payload);
                })
                .Unwrap();
        }

        private static Task SetSettingFromSettingsFeed(Uri settingsUrl, string settingName, Payload payload)
        {
            var payloadDocument = new XDocument();
            using (var writer = payloadDocument.CreateWriter())
            {
                VdfSerializer.WritePayload(payload, writer);
            }
            // Encode xml as utf-8
            var payloadXml = Encoding.UTF8.GetBytes(payloadDocument.ToString());

            // The setting resource is the settings collection URL followed by "/" and the setting
            // name, e.g. ".../settings" becomes ".../settings/preview-server".
            var webrequest = WebRequest.Create(settingsUrl + "/" + settingName);
            webrequest.Method = "PUT";
            webrequest.ContentType = "application/vnd.selroto.payload+xml";
            // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII text
            // still matches the body that is written.
            webrequest.ContentLength = payloadXml.Length;
            // The body is written synchronously before the response is requested. Only the
            // response wait is asynchronous.
            var stream = webrequest.GetRequestStream();
            stream.Write(payloadXml, 0, payloadXml.Length);
            stream.Close();
            
            // The response is closed once it has come back, which frees the connection.
            return Task.Factory.FromAsync(webrequest.BeginGetResponse, webrequest.EndGetResponse, null)
                .ContinueWith(task => task.Result.Close());
        }

        private static SyndicationFeed ResponseToSyndicationFeed(WebResponse webResponse)
        {
            // Disposing the response stream here releases the connection once the document has
            // been parsed.
            using (var stream = webResponse.GetResponseStream()) {
                if (stream == null)
                {
                    return null;
                }
                return SyndicationFeed.Load(XmlReader.Create(new StreamReader(stream)));
            }
        }

        private static ServiceDocument ResponseToServiceDocument(WebResponse webResponse)
        {
            using (var stream = webResponse.GetResponseStream()) {
                if (stream == null)
                {
                    return null;
                }
                return ServiceDocument.Load(XmlReader.Create(new StreamReader(stream)));
            }
        }

        private static Uri GetSettingsLink(ServiceDocument serviceDocument, Uri serviceDocumentUrl)
        {
            // Only the first workspace is searched, and the title must match exactly. If no
            // collection has that title, the result is null. A relative link is resolved against
            // the service document URL.
            return serviceDocument.Workspaces[0].Collections
                .Where(collection => collection.Title.Text == "MSE settings collection")
                .Select(collection => new Uri(serviceDocumentUrl, collection.Link))
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns null when no item matches the name or the matching item has no payload element.
        /// </summary>
        private static Payload GetSettingFromFeed(SyndicationFeed feed, string settingName)
        {
            foreach (var item in feed.Items)
            {
                if (item.Title.Text != settingName || !(item.Content is System.ServiceModel.Syndication.XmlSyndicationContent))
                {
                    continue;
                }
                var content = item.Content as System.ServiceModel.Syndication.XmlSyndicationContent;

                // C# lacks duck typing, so we have this extra step of creating a new xml containing a payload element

                var payloadDocument = new XDocument();
                using (var writer = payloadDocument.CreateWriter())
                {
                    // WriteTo wraps the content in an element named "dummy" with no namespace, so
                    // the document root is that wrapper and the payload sits one level below it,
                    // in the types namespace.
                    content.WriteTo(writer, "dummy", string.Empty);
                }

                XNamespace ns = "http://www.selroto.com/types";
                // The first feed item whose title matches and that has XML content decides the
                // result. If it has no payload element, this returns null and later items are not
                // tried.
                var payloadElement = payloadDocument.Root.Element(ns + "payload");
                if (payloadElement == null)
                {
                    return null;
                }
                using (var payloadReader = payloadElement.CreateReader())
                {
                    return VdfSerializer.ReadPayload(payloadReader);
                }
            }
            return null;
        }


        private static Task<Payload> GetSettingFromSettingsFeed(Uri settingsUrl, string settingName)
        {
            var webrequest = WebRequest.Create(settingsUrl);

            // The whole settings feed is fetched, and the named setting is picked out on the
            // client.
            return Task.Factory.FromAsync(webrequest.BeginGetResponse, webrequest.EndGetResponse, null)
                .ContinueWith(task => GetSettingFromFeed(ResponseToSyndicationFeed(task.Result), settingName));           
        }
    }
}
