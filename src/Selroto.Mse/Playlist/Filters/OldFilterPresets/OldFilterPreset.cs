/*
 * One legacy preset: Name binds from the element, and its filter_settings text is parsed into an
 * OldFilter, whose IsPilotFilter is set when the text mentions "pilot".
 */
namespace Selroto.Mse.Playlist.Filters.OldFilterPresets
{
	using MseClient.ListenerTree;
	using MseClient.XmlBindings;
	using System.Text;

	class OldFilterPreset
	{
		private ElementDispatcher dispatcher;
		private OldFilter oldFilter = new OldFilter();

		[BindName]
		public string Name { get; set; }

        [BindText(SubPath = "filter_settings")]
        public string XmlString
        {
            set
            {
                // Null marks the preset as a basic filter; this is the only case that clears
                // IsPilotFilter once it has been set.
                if (value == null)
                {
                    oldFilter.IsPilotFilter = false;
                    return;
                }

                // The dispatcher is created once and reused, so repeated values fill the same
                // OldFilter.
                if (dispatcher == null)
                    dispatcher = new ElementDispatcher(oldFilter);

                dispatcher.FillElement(Encoding.UTF8.GetBytes(value));

                if (value.Contains("pilot"))
                {
                    oldFilter.IsPilotFilter = true;
                }
            }
        }

		public OldFilter OldFilter
		{
			get { return this.oldFilter; }
		}
	}
}
