/*
 * Holds four editor settings as plain values: three service addresses and a preview rate. Each
 * address setter parses its input with System.Uri and stores the normalised absolute form. On a
 * malformed string it throws a new UriFormatException that names the value and keeps the parser's
 * exception as InnerException, and the previous value is left unchanged. The rate is stored
 * unchecked. Until set, addresses read as empty strings and the rate as zero.
 */
using System;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    public class VideoEditorConfig : IVideoEditorConfig
    {
        private string pilotDataServerUri = string.Empty;
        private int previewFramesPerSecond;
        private string timelineUpdateServiceUri = string.Empty;
        private string previewServerUri = string.Empty;

        public string GetPilotDataServerUri()
        {
            return pilotDataServerUri;
        }

        public void SetPilotDataServerUri(string dataServerUri)
        {
            if (dataServerUri == null)
            {
                throw new ArgumentNullException(nameof(dataServerUri));
            }

            // new Uri(string) accepts only absolute addresses, so a relative string such as a bare
            // path also ends up in this catch.
            Uri inputUri;
            try
            {
                inputUri = new Uri(dataServerUri);
            }
            catch (UriFormatException ex)
            {
                throw new UriFormatException(
                    $"The pilot data server uri ({dataServerUri}) is malformed.", ex);
            }

            pilotDataServerUri = inputUri.AbsoluteUri;
        }

        public int GetPreviewFramesPerSecond()
        {
            return previewFramesPerSecond;
        }

        public void SetPreviewFramesPerSecond(int framesPerSecond)
        {
            // Any value is stored as given, including zero or a negative number.
            previewFramesPerSecond = framesPerSecond;
        }

        ///<summary>Note that the returned URI string is NOT guaranteed to include a trailing backslash!</summary>
        public string GetTimelineUpdateServiceUri()
        {
            return timelineUpdateServiceUri;
        }

        ///<summary>Note that the input URI string does not need to include a trailing backslash!</summary>
        public void SetTimelineUpdateServiceUri(string tusUri)
        {
            // Unlike the other two addresses, null or empty is accepted and clears the setting
            // instead of throwing.
            if (string.IsNullOrEmpty(tusUri))
            {
                timelineUpdateServiceUri = string.Empty;
                return;
            }

            Uri inputUri;
            try
            {
                inputUri = new Uri(tusUri);
            }
            catch (UriFormatException ex)
            {
                throw new UriFormatException($"The timeline update service uri ({tusUri}) is malformed. " +
                 "Please fill in the configuration parameter 'timeline_update_service' in the Data Server " +
                 "with the correct uri, and restart the application.", ex);
            }

            // The stored form is normalised the same way as the pilot address, so it can differ
            // textually from the input.
            timelineUpdateServiceUri = inputUri.AbsoluteUri;
        }

        public string GetPreviewServerUri()
        {
            return previewServerUri;
        }

        public void SetPreviewServerUri(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Uri inputUri;
            try
            {
                inputUri = new Uri(uri);
            }
            catch (UriFormatException ex)
            {
                throw new UriFormatException($"The Preview Server URL ({uri}) is malformed. " +
                 "Please fill in the configuration parameter 'preview_server_uri' in the Data Server " +
                 "with the correct URL, and restart the application.", ex);
            }

            previewServerUri = inputUri.AbsoluteUri;
        }
    }
}
