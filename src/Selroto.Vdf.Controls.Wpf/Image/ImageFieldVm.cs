/*
 * View model for an image field whose Value holds either a plain image path or a VizGh image path,
 * either of which may be wrapped in an atom entry. Update unwraps Value and then takes one of two
 * routes: a VizGh image is loaded into the embedded feed browser and the bitmap preview is
 * cleared, while any other path is exposed through ImagePath and turned into a bitmap preview.
 * When the user picks an entry in the feed browser, its path is written back to Value. Any Value
 * change reported through PropertyChanged runs Update again. The compact browser view model wraps
 * the same feed browser view model together with the field's warnings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Selroto.Browsing.Feeds.Controls.Wpf;
using Selroto.Browsing.Feeds.GraphicHub;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Vdf.Controls.Wpf.FeedBrowser;
using Selroto.Vdf.Extensions;

namespace Selroto.Vdf.Controls.Wpf.Image
{
    public class ImageFieldVm : FieldVm
    {
        private readonly VizGhFeedBrowserManager vizGhFeedBrowserManager = new VizGhFeedBrowserManager();
        private BitmapImage previewImage;
        private string imagePath;

        public ImageFieldVm(FieldVmContext context) : this(context, null) { }

        public ImageFieldVm(FieldVmContext context, IBitmapImageCreator imageCreator) : base(context)
        {
            // Resources may be null, and then no media source URI is passed to the manager.
            vizGhFeedBrowserManager.Initialize(Resources, "IMAGE", Resources != null ? Resources.MediaSourceUri : null);
            vizGhFeedBrowserManager.VizGhBrowserVm.EntrySelectedByUser += VizGhBrowserVmOnEntrySelectedByUser;
            // A null creator falls back to the default PreviewImageCreator, which is what the
            // one-argument constructor always gets.
            PreviewImageCreator = imageCreator ?? new PreviewImageCreator();
            Update();
            // This handler is attached after the first Update, so Value writes made during
            // construction do not rerun Update.
            PropertyChanged += OnPropertyChanged;
            // This is created last, after the feed browser has been loaded with any initial VizGh
            // path.
            CompactBrowserVm = new VdfCompactBrowserViewModel(FeedBrowserVm, Warnings, CompactBrowserOption.Default);
        }

        public VizGhBrowserViewModel FeedBrowserVm { get { return vizGhFeedBrowserManager.VizGhBrowserVm; } }

        public VdfCompactBrowserViewModel CompactBrowserVm { get; private set; }

        public BitmapImage PreviewImage
        {
            get { return previewImage; }
            private set { Set(ref previewImage, value); }
        }

        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                Set(ref imagePath, value);
                // The image type is judged from the current Value, not the new path. If the field
                // already holds an asset XML image, the entered path is wrapped back into an atom
                // entry.
                Value = (ImageTypeHelper.GetImageType(Value, FieldDef) == ImageType.AssetXmlImage) ? value.WrapInAtomEntry("application/vnd.selroto.viz.image") : value;
            }
        }

        public IBitmapImageCreator PreviewImageCreator { get; private set; }

        /// <summary>
        /// This has no backing field, so Update raises its change notification by hand.
        /// </summary>
        public bool IsVizGhImage { get { return ImageTypeHelper.IsVizGhImageType(Value, FieldDef); } }

        /// <summary>
        /// A field without a definition is never treated as an image field; otherwise only the two
        /// media types below qualify.
        /// </summary>
        public static bool Check(Field field)
        {
            return field.Definition != null && IsImageMediaType(field.Definition.TypeDef.MediaType);
        }

        private static bool IsImageMediaType(string mediaType)
        {
            return mediaType == "application/vnd.selroto.viz.image" ||
                   mediaType == "application/atom+xml;type=entry;media=image";
        }

        private void Update()
        {
            if (Value == null) { return; }
            // Atom-wrapped values are unwrapped so that both branches below work on the bare path.
            // This local shadows the field, which is set only through ImagePath in the else
            // branch.
            var imagePath = (ImageTypeHelper.GetImageType(Value, FieldDef) == ImageType.AssetXmlImage) ? Value.ExtractAtomContentValue("application/vnd.selroto.viz.image") : Value;
           
            if (ImageTypeHelper.IsVizGhImageType(Value, FieldDef))
            {
                vizGhFeedBrowserManager.Load(imagePath);
                FirePropertyChanged("FeedBrowserVm");
                PreviewImage = null;
            }
            else
            {
                // The ImagePath setter also writes Value, rewrapping the path when Value is an
                // asset XML image.
                ImagePath = imagePath;
                PreviewImage = PreviewImageCreator.Create(imagePath);
            }

            FirePropertyChanged("IsVizGhImage");
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Value")
            {
                Update();
            }
        }

        private void VizGhBrowserVmOnEntrySelectedByUser(object sender, PropertyChangedEventArgs<IEntryViewModel> propertyChangedEventArgs)
        {
            if (FeedBrowserVm == null)
            {
                return;
            }
            var graphicHubPath = FeedBrowserVm.GetGraphicHubPathFromSelectedEntry();
            // Wrapping here follows the field definition's media type, whereas ImagePath decides
            // from the current Value.
            Value = (FieldDef.TypeDef.MediaType == "application/atom+xml;type=entry;media=image")
                ? graphicHubPath.WrapInAtomEntry("application/vnd.selroto.viz.image")
                : graphicHubPath;
        }
    }
}
