// Stand-in for Selroto.Maps.Client.FullMapsClient, the outside maps picker control. No map engine
// runs behind it: it keeps the world server, the preview server settings and the location XML it is
// given, shows them through its template (Themes/Generic.xaml) and lets the user edit the XML.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Maps.Client
{
    /// <summary>
    /// Picker for map locations; its state is the location XML.
    /// </summary>
    public class FullMapsClient : Control
    {
        public static readonly DependencyProperty WorldServerProperty = DependencyProperty.Register(
            "WorldServer", typeof(string), typeof(FullMapsClient));

        public static readonly DependencyProperty XmlProperty = DependencyProperty.Register(
            "Xml", typeof(string), typeof(FullMapsClient),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PreviewServerProperty = DependencyProperty.Register(
            "PreviewServer", typeof(Uri), typeof(FullMapsClient));

        static FullMapsClient()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FullMapsClient), new FrameworkPropertyMetadata(typeof(FullMapsClient)));
        }

        /// <summary>
        /// Name of the map server the picker reads from.
        /// </summary>
        public string WorldServer
        {
            get { return (string)GetValue(WorldServerProperty); }
            set { SetValue(WorldServerProperty, value); }
        }

        /// <summary>
        /// The selected locations as XML.
        /// </summary>
        public string Xml
        {
            get { return (string)GetValue(XmlProperty); }
            set { SetValue(XmlProperty, value); }
        }

        /// <summary>
        /// Preview server set by <see cref="SetPreviewServer"/>; null until then.
        /// </summary>
        public Uri PreviewServer
        {
            get { return (Uri)GetValue(PreviewServerProperty); }
            private set { SetValue(PreviewServerProperty, value); }
        }

        /// <summary>
        /// Sets where map previews come from; without a map engine the payload and scene are not used.
        /// </summary>
        public void SetPreviewServer(Uri previewServer, Uri payload, string sceneName, bool isTemplate)
        {
            if (previewServer == null)
            {
                throw new ArgumentNullException("previewServer");
            }
            PreviewServer = previewServer;
        }

        /// <summary>
        /// Returns the current location XML; without a map engine no thumbnail is drawn, so the
        /// width is not used.
        /// </summary>
        public string GetXmlAndThumbnail(int thumbnailWidth)
        {
            return Xml ?? string.Empty;
        }

        /// <summary>
        /// Releases the preview server settings.
        /// </summary>
        public void Cleanup()
        {
            PreviewServer = null;
        }
    }
}
