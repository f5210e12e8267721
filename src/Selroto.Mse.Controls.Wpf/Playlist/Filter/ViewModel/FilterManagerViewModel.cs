/*
 * Top-level view model for a playlist's filters, owning a FilterManager and a
 * FieldDefinitionsManager. A CollectionWrapper mirrors FilterManager.Filters into view models, and
 * a FlattenedCollection presents them after a fixed Empty entry. The selected VisibilityFilter is
 * pushed onto the playlist, with Empty meaning no filter. Load chooses definitions and the filter
 * config path by playlist type. The wrapper's events set or clear each view model's FilterManager
 * back reference and reset the selection when the selected filter is removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Filters;
using Selroto.Utilities.General;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using Commands;
    using Playlist = Selroto.Mse.Playlist.Playlist;
    using PlaylistType = Selroto.Mse.Playlist.PlaylistType;
    using GenericFilter = Selroto.Mse.Playlist.Filters.GenericPlaylistFilter;

    public class FilterManagerViewModel : NotifyPropertyChangedBase
    {
        public string DefaultFilter
        {
            get {
                return defaultFilter;
            }
            set
            {
                Set(ref defaultFilter, value, "DefaultFilter");
            }
        }

        public ICommand EditFilter { get; set; }
        public ICommand NewFilter { get; set; }
        public ICommand DeleteFilter { get; private set; }

        public FlattenedCollection<GenericFilterViewModel> Filters { get { return presentableFilters; } }

        public ObservableCollection<GenericFilterViewModel> SpecialFilters { get { return specialFilters; } }

        public GenericFilterViewModel VisibilityFilter
        {
            get {
                return visibilityFilter;
            }
            set
            {
                // Set reports a change only for a different value, so reassigning the current
                // filter leaves the playlist untouched.
                if (Set(ref visibilityFilter, value, "VisibilityFilter")) {
                    // An empty filter is passed on as no visibility filter at all.
                    if (GenericFilterViewModel.IsNullOrEmpty(value)) {
                        playlist.VisibilityFilter = null;
                    } else {
                        playlist.VisibilityFilter = (VisibilityFilter)value.PlaylistFilter;
                    }
                }
            }
        }

        public bool IsComplete { get { return filterManager.IsComplete; } }

        public FilterManager FilterManager { get { return filterManager; } }
        public FieldDefinitionsManager DefinitionManager { get { return definitionsManager; } }

        private bool showFilterOnGroup = true;
        public bool ShowFilterOnGroup
        {
            get
            {
                return showFilterOnGroup;
            }
            set
            {
                showFilterOnGroup = value;
                FirePropertyChanged("ShowFilterOnGroup");
            }
        }

        public bool PreferFilterOnGroup
        {
            get
            {
                return this.preferFilterOnGroup;
            }
            set
            {
                this.Set(ref this.preferFilterOnGroup, value, "PreferFilterOnGroup");
            }
        }

        internal GenericFilterViewModel PreviousFilter { get; set; }

        public FilterManagerViewModel(Playlist playlist)
        {
            this.playlist = playlist;
            filterManager = new FilterManager();
            filterManager.PropertyChanged += FilterManager_PropertyChanged;
            definitionsManager = new FieldDefinitionsManager();

            // Runs after playlist is assigned because the setter writes to it; starting with Empty
            // clears the playlist's visibility filter.
            VisibilityFilter = GenericFilterViewModel.Empty;

            EditFilter = new EditFilterCommand(this);
            NewFilter = new NewFilterCommand(this);
            DeleteFilter = new DeleteFilterCommand(this);
            specialFilters = new ObservableCollection<GenericFilterViewModel> { GenericFilterViewModel.Empty };
            modelFilters = new ObservableCollection<GenericFilterViewModel>();
            // modelFilters is filled only through this wrapper, which keeps it in step with
            // FilterManager.Filters.
            wrapper = new CollectionWrapper<GenericFilterViewModel, IPlaylistFilter>(FilterManager.Filters, modelFilters);
            wrapper.ItemAdded += Filters_ItemAdded;
            wrapper.ItemRemoved += Filters_ItemRemoved;
            // Presentation order is the special entries (the Empty filter) first, then the model
            // filters.
            presentableFilters = new FlattenedCollection<GenericFilterViewModel>(specialFilters, modelFilters);
        }

        public void AddFilter(GenericFilterViewModel filterVM, bool replaceFilter)
        {
            // Filters are matched by Name; with replaceFilter false or no match, the filter is
            // appended, so a same-named filter is added alongside the existing one.
            var existing = FilterManager.Filters.Position(k => ((GenericFilter)k).Name == filterVM.PlaylistFilter.Name);
            if (existing >= 0 && replaceFilter) {
                FilterManager.Filters[existing] = filterVM.PlaylistFilter;
            } else {
                FilterManager.Filters.Add(filterVM.PlaylistFilter);
            }
            FirePropertyChanged("VisibilityFilter");
        }

        public void RemoveFilter(GenericFilterViewModel filterVM)
        {
            // Clears the selection before removal; Filters_ItemRemoved also resets it if the
            // wrapper reports the removed view model.
            if (filterVM.Equals(VisibilityFilter)) {
                VisibilityFilter = GenericFilterViewModel.Empty;
            }
            FilterManager.Filters.Remove(filterVM.PlaylistFilter);
        }

        public void Load(MseConnection mse)
        {
            // Field definitions always come from the shared definitions path; the playlist type
            // then selects extra definitions and the filter path.
            definitionsManager.Load("/config/playlists/filters/definitions", mse.MseConnectionModel);
            switch (playlist.PlaylistType) {
                case PlaylistType.MasterTemplate:
                    definitionsManager.AddDefinitionsForTemplate();
                    FilterManager.Load("/config/playlists/filters/master_template", mse.MseConnectionModel);
                    break;
                case PlaylistType.TemplateInstance:
                    definitionsManager.AddDefinitionsForTemplate();
                    FilterManager.Load("/config/playlists/filters/instance_template", mse.MseConnectionModel);
                    break;
                case PlaylistType.Show:
                    definitionsManager.AddDefaultDefinitions();
                    FilterManager.Load("/config/playlists/filters/show", mse.MseConnectionModel);
                    break;
                default:
                    definitionsManager.AddDefaultDefinitions();
                    FilterManager.Load("/config/playlists/filters/available", mse.MseConnectionModel);
                    break;
            }
        }

        public void SetFilter(string filterDescription)
        {
            // The loop keeps the last match, so with duplicate descriptions the later filter wins.
            // A null or empty description that matches nothing selects Empty. An unknown non-empty
            // description is logged and leaves the selection as it was.
            GenericFilterViewModel filter = GenericFilterViewModel.Empty;
            foreach (GenericFilterViewModel f in modelFilters) {
                if (f.Description == filterDescription) {
                    filter = f;
                }
            }

            if (!string.IsNullOrEmpty(filterDescription) && filter == GenericFilterViewModel.Empty) {
                Selroto.Utilities.Logging.AppLog.Error("Trying to set a default filter. But filter is not found: " + filterDescription);
                return;
            }

            VisibilityFilter = filter;
        }

        public string GetUniqueDescription()
        {
            // Example: with "Untitled filter" and "Untitled filter(1)" taken, the loop tries index
            // 1, then 2, and returns "Untitled filter(2)".
            string desc = "Untitled filter";
            int descIndex = 1;
            while (FiltersContainsDescription(desc)) {
                desc = "Untitled filter(" + descIndex++ + ")";
            }
            return desc;
        }

        public bool FiltersContainsDescription(string desc)
        {
            // Searches the flattened list, so the Empty entry's description counts as taken too.
            return Filters.Any(f => f.Description == desc);
        }

        private readonly ObservableCollection<GenericFilterViewModel> modelFilters;
        private readonly CollectionWrapper<GenericFilterViewModel, IPlaylistFilter> wrapper;
        private readonly Playlist playlist;
        private readonly FilterManager filterManager;
        private readonly FieldDefinitionsManager definitionsManager;

        /// <summary>
        /// Drops the selection if it pointed at the removed view model, then detaches the back
        /// reference.
        /// </summary>
        private void Filters_ItemRemoved(GenericFilterViewModel viewModel)
        {
            if (visibilityFilter == viewModel) {
                VisibilityFilter = GenericFilterViewModel.Empty;
            }
            viewModel.FilterManager = null;
        }
        private void Filters_ItemAdded(GenericFilterViewModel viewModel)
        {
            viewModel.FilterManager = this;
        }

        private readonly ObservableCollection<GenericFilterViewModel> specialFilters;
        private GenericFilterViewModel visibilityFilter;
        private bool preferFilterOnGroup;
        private string defaultFilter;
        private readonly FlattenedCollection<GenericFilterViewModel> presentableFilters;

        private void FilterManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only completion is forwarded; a change back to incomplete raises nothing here.
            if (e.PropertyName == "IsComplete" && filterManager.IsComplete) {
                FirePropertyChanged("IsComplete");
            }
        }
    }
}
