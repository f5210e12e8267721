/*
 * Edits a field that holds a graphics hub geometry path by pairing it with a feed browser. The
 * constructor sets up the browser with the "GEOM" tag and the editor resources, loads it from the
 * current Value, and writes the browser's path back into Value whenever the user picks an entry. A
 * compact browser shows the same browser together with the field's Warnings.
 */
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.FeedBrowser;
using Selroto.Browsing.Feeds.GraphicHub;

namespace Selroto.Vdf.Controls.Wpf.Geom
{
    public class GeomFieldVm : FieldVm
    {
        private readonly VizGhFeedBrowserManager vizGhFeedBrowserManager = new VizGhFeedBrowserManager();

        public VizGhBrowserViewModel FeedBrowserVm
        {
            get { return vizGhFeedBrowserManager.VizGhBrowserVm; }
        }

        public GeomFieldVm(FieldVmContext context)
            : base(context)
        {
            IEditorResources resources = context.Resources;
            // When resources is null, the media source URI passed is null as well.
            vizGhFeedBrowserManager.Initialize(resources, "GEOM", resources?.MediaSourceUri);            
            FirePropertyChanged(nameof(FeedBrowserVm));
            vizGhFeedBrowserManager.Load(Value);
            vizGhFeedBrowserManager.VizGhBrowserVm.EntrySelectedByUser += VizGhBrowserVmOnEntrySelectedByUser;

            CompactBrowserVm = new VdfCompactBrowserViewModel(FeedBrowserVm, Warnings);
        }

        public VdfCompactBrowserViewModel CompactBrowserVm { get; private set; }



        public static bool Check(Field field)
        {
            // Returns false when the field has no definition; otherwise the media type must match
            // exactly.
            return (field.Definition != null && field.Definition.TypeDef.MediaType == "application/vnd.selroto.viz.geom");
        }
        
        
        private void VizGhBrowserVmOnEntrySelectedByUser(object sender, Browsing.Wpf.Interfaces.PropertyChangedEventArgs<Browsing.Wpf.Interfaces.IEntryViewModel> propertyChangedEventArgs)
        {
            if (FeedBrowserVm != null)
            {
                Value = FeedBrowserVm.GetGraphicHubPathFromSelectedEntry();
            }
        }
        
    }
}
