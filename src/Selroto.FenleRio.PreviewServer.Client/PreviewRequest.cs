/*
 * Describes what to ask the preview server for (a payload, optional snapshot settings and an
 * optional scene) and turns it into the query string of the request address. The fluent With
 * methods each set one part, clear the competing form of that part and reset its cached escaped
 * value. The private QueryParameter properties compute each escaped value lazily on first use and
 * keep it until the next change. BuildQueryString then joins them through the template and refuses
 * a request with no payload.
 */
using System;
using Selroto.Vdf;
using Selroto.XmlWrappers;

namespace Selroto.FenleRio.PreviewServer.Client
{
    public class PreviewRequest
    {
        /// <summary>
        /// s carries the snapshot settings, sc the scene and p the payload, filled in that order by
        /// BuildQueryString.
        /// </summary>
        private const string RequestUriQueryStringTemplate = "s={0}&sc={1}&p={2}";
        /// <summary>
        /// Escaped XML of a default SnapshotRequest, built once on first need and shared by all
        /// instances.
        /// </summary>
        private static string defaultSnapshotRequestQueryParameter;

        private Payload payload;
        private Uri payloadUri;
        private SnapshotRequest snapshotDetails;
        private Uri snapshotDetailsUri;
        private string scene;

        /// <summary>
        /// Cached query values that are already escaped; null means not computed yet, and an empty
        /// string means the part is absent.
        /// </summary>
        private string queryParameterPayload;
        private string queryParameterSnapshotRequest;
        private string queryParameterScene;

        public PreviewRequest()
        {
        }

        public Payload Payload
        {
            get { return payload; }
        }

        public Uri PayloadUri
        {
            get { return payloadUri; }
        }

        public SnapshotRequest SnapshotDetails
        {
            get { return snapshotDetails; }
        }

        public Uri SnapshotDetailsUri
        {
            get { return snapshotDetailsUri; }
        }

        public string Scene
        {
            get { return scene; }
            set
            {
                scene = value;
                queryParameterScene = null;
            }
        }

        internal string PayloadUriStringToBeUsedWithCaution { get; set; }

        private static string DefaultSnapshotRequestQueryParameter
        {
            get
            {
                if (defaultSnapshotRequestQueryParameter == null)
                {
                    defaultSnapshotRequestQueryParameter = Uri.EscapeDataString((new SnapshotRequest()).ToXml());
                }
                return defaultSnapshotRequestQueryParameter;
            }
        }

        /// <summary>
        /// Precedence is Payload, then PayloadUri, then the raw string; if none is set the value is
        /// an empty string, which BuildQueryString treats as a missing payload.
        /// </summary>
        private string QueryParameterPayload
        {
            get
            {
                if (queryParameterPayload == null)
                {
                    if (Payload != null)
                    {
                        queryParameterPayload = Uri.EscapeDataString(Payload.ToString());
                    }
                    else if (PayloadUri != null)
                    {
                        queryParameterPayload = Uri.EscapeDataString(PayloadUri.ToString());
                    }
                    else if (!string.IsNullOrEmpty(PayloadUriStringToBeUsedWithCaution))
                    {
                        queryParameterPayload = Uri.EscapeDataString(PayloadUriStringToBeUsedWithCaution);
                    }
                    else
                    {
                        queryParameterPayload = string.Empty;
                    }
                }
                return queryParameterPayload;
            }
        }

        /// <summary>
        /// With neither snapshot form set, the shared default snapshot XML is used, so the s
        /// parameter is never empty.
        /// </summary>
        private string QueryParameterSnapshotRequest
        {
            get
            {
                if (queryParameterSnapshotRequest == null)
                {
                    if (SnapshotDetails != null)
                    {
                        queryParameterSnapshotRequest = Uri.EscapeDataString(SnapshotDetails.ToXml());
                    }
                    else if (SnapshotDetailsUri != null)
                    {
                        queryParameterSnapshotRequest = Uri.EscapeDataString(SnapshotDetailsUri.ToString());
                    }
                    else
                    {
                        queryParameterSnapshotRequest = DefaultSnapshotRequestQueryParameter;
                    }
                }
                return queryParameterSnapshotRequest;
            }
        }

        /// <summary>
        /// A null scene gives an empty sc value; for example, scene "a b" escapes to "a%20b",
        /// giving sc=a%20b.
        /// </summary>
        private string QueryParameterScene
        {
            get
            {
                if (queryParameterScene == null)
                {
                    if (scene != null)
                    {
                        queryParameterScene = Uri.EscapeDataString(scene);
                    }
                    else
                    {
                        queryParameterScene = string.Empty;
                    }
                }
                return queryParameterScene;
            }
        }

        /// <summary>
        /// Replacing the payload clears PayloadUri and the cached p value; the raw string is left
        /// as it is, but Payload outranks it.
        /// </summary>
        public PreviewRequest WithPayload(Payload payload)
        {
            this.payload = payload;
            payloadUri = null;
            queryParameterPayload = null;
            return this;
        }

        public PreviewRequest WithPayload(Uri payloadUri)
        {
            this.payloadUri = payloadUri;
            payload = null;
            queryParameterPayload = null;
            return this;
        }

        /// <summary>
        /// Each snapshot setter clears the other form and the cached s value, so the next query
        /// string reflects the change.
        /// </summary>
        public PreviewRequest WithSnapshotDetails(SnapshotRequest request)
        {
            snapshotDetails = request;
            snapshotDetailsUri = null;
            queryParameterSnapshotRequest = null;
            return this;
        }

        public PreviewRequest WithSnapshotDetails(Uri uri)
        {
            snapshotDetails = null;
            snapshotDetailsUri = uri;
            queryParameterSnapshotRequest = null;
            return this;
        }

        public PreviewRequest WithScene(string scene)
        {
            // The Scene setter clears the cached scene value, so a later scene change reaches the
            // next query string.
            Scene = scene;
            return this;
        }

        /// <summary>
        /// Clears Payload and PayloadUri, since either of them would take precedence over this
        /// string. Public for callers that hand on a payload address as they hold it, unparsed.
        /// </summary>
        public PreviewRequest WithPayload(string payloadUriString)
        {
            PayloadUriStringToBeUsedWithCaution = payloadUriString;
            payload = null;
            payloadUri = null;
            queryParameterPayload = null;
            return this;
        }

        /// <summary>
        /// Reads each QueryParameter property, so the caches fill here; an empty escaped payload
        /// means none of the three payload forms was set.
        /// </summary>
        internal string BuildQueryString()
        {
            if (QueryParameterPayload == string.Empty)
            {
                throw new InvalidOperationException("Payload is not specified.");
            }
            return string.Format(RequestUriQueryStringTemplate, QueryParameterSnapshotRequest, QueryParameterScene, QueryParameterPayload);
        }
    }
}
