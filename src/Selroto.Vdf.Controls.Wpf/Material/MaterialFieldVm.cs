/*
 * Connects a field holding a graphics hub material path to a feed browser created with the
 * "MATERIAL" tag. The constructor initializes the browser from the editor resources, loads it with
 * the field's current Value and subscribes to user selection. From then on, the graphics hub path
 * of each chosen entry replaces Value.
 */
using Selroto.Browsing.Feeds.GraphicHub;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using Selroto.Vdf.Controls.Wpf.FeedBrowser;

namespace Selroto.Vdf.Controls.Wpf.Material
{
    public class MaterialFieldVm : FieldVm
    {
        private readonly VizGhFeedBrowserManager vizGhFeedBrowserManager = new VizGhFeedBrowserManager();

        public VizGhBrowserViewModel FeedBrowserVm
        {
            get { return vizGhFeedBrowserManager.VizGhBrowserVm; }
        }

        public MaterialFieldVm(FieldVmContext context)
            : base(context)
        {
            IEditorResources resources = context.Resources;
            vizGhFeedBrowserManager.Initialize(resources, "MATERIAL", resources?.MediaSourceUri);
            // FeedBrowserVm has no backing field, so the change is announced after Initialize to
            // make bindings read it again.
            FirePropertyChanged(nameof(FeedBrowserVm));
            vizGhFeedBrowserManager.Load(Value);
            vizGhFeedBrowserManager.VizGhBrowserVm.EntrySelectedByUser += VizGhBrowserVmOnEntrySelectedByUser;

            // Uses the default limit, so two warnings stay visible and the rest are summarized.
            CompactBrowserVm = new VdfCompactBrowserViewModel(FeedBrowserVm, Warnings);
        }

        public VdfCompactBrowserViewModel CompactBrowserVm { get; private set; }


        public static bool Check(Field field)
        {
            return (field.Definition != null && field.Definition.TypeDef.MediaType == "application/vnd.selroto.viz.material");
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
