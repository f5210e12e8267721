using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Selroto.Collections;
using Selroto.Mse.Playlist.Filters;
using Selroto.Mse.Utils;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel
{
    /// <summary>
    /// View model of one stored playlist filter: its description, whether it is the default filter
    /// of this host, and its conditions as editable fields. Conditions that belong to one field
    /// carry the field's property name as their tag.
    /// </summary>
    public class GenericFilterViewModel : NotifyPropertyChangedBase, IViewModel<IPlaylistFilter>
    {
        /// <summary>
        /// The entry that stands for no filter at all.
        /// </summary>
        public static readonly GenericFilterViewModel Empty = new GenericFilterViewModel(null, new VisibilityFilter("(No filter)"));

        private readonly GenericPlaylistFilter playlistFilter;
        private FilterManagerViewModel filterManager;
        private ConditionType conditionType = ConditionType.And;
        private string defaultFilterAtStart;

        /// <summary>
        /// Wraps a stored filter; the manager is attached when the filter joins its list.
        /// </summary>
        public GenericFilterViewModel(IPlaylistFilter filter)
            : this(null, (GenericPlaylistFilter)filter)
        {
        }

        public GenericFilterViewModel(FilterManagerViewModel filterManager, GenericPlaylistFilter filter)
        {
            playlistFilter = filter;
            FilterManager = filterManager;
            if (filter.Conditions.Count > 0)
            {
                conditionType = filter.Conditions[0].Type;
            }
            Fields = new ObservableCollection<FieldViewModel>(
                FieldExpressions(filter.Conditions).Select(field => new FieldViewModel(this, field)));
            CancelAndCloseCommand = new RelayCommand(_ => Cancel());
            AddFieldCommand = new RelayCommand(_ => AddField(), _ => FieldDefinitions.Any());
            RemoveFieldCommand = new RelayCommand(p => RemoveField(p as FieldViewModel), p => p is FieldViewModel);
        }

        /// <summary>
        /// The filter itself.
        /// </summary>
        public GenericPlaylistFilter PlaylistFilter
        {
            get { return playlistFilter; }
        }

        IPlaylistFilter IViewModel<IPlaylistFilter>.Model
        {
            get { return playlistFilter; }
        }

        /// <summary>
        /// The manager whose list holds the filter; null while it is in none.
        /// </summary>
        public FilterManagerViewModel FilterManager
        {
            get { return filterManager; }
            set
            {
                filterManager = value;
                defaultFilterAtStart = value == null ? null : value.DefaultFilter;
                FirePropertyChanged("FilterManager");
                FirePropertyChanged("FieldDefinitions");
                FirePropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// The name shown for the filter. Renaming the default filter moves the default along
        /// when <see cref="ForceUpdateIsDefault"/> is set.
        /// </summary>
        public string Description
        {
            get { return playlistFilter.Description; }
            set
            {
                if (playlistFilter.Description == value)
                {
                    return;
                }
                bool wasDefault = IsDefault;
                playlistFilter.Description = value;
                if (wasDefault && ForceUpdateIsDefault)
                {
                    filterManager.DefaultFilter = value;
                    ForceUpdateIsDefault = false;
                }
                FirePropertyChanged("Description");
                FirePropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// Set to have the next change of <see cref="IsDefault"/> or of the description of the
        /// default filter written to the manager.
        /// </summary>
        public bool ForceUpdateIsDefault { get; set; }

        /// <summary>
        /// Whether this is the default filter of the host.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return filterManager != null && !string.IsNullOrEmpty(Description) && filterManager.DefaultFilter == Description;
            }
            set
            {
                if (filterManager == null || (value == IsDefault && !ForceUpdateIsDefault))
                {
                    return;
                }
                if (value)
                {
                    filterManager.DefaultFilter = Description;
                }
                else if (IsDefault)
                {
                    filterManager.DefaultFilter = string.Empty;
                }
                ForceUpdateIsDefault = false;
                FirePropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// How the top-level condition joins the fields: all (And) or any (Or) of them.
        /// </summary>
        public ConditionType ConditionType
        {
            get { return conditionType; }
            set
            {
                if (Set(ref conditionType, value, "ConditionType") && playlistFilter.Conditions.Count > 0)
                {
                    playlistFilter.Conditions[0].Type = value;
                }
            }
        }

        /// <summary>
        /// The fields a condition can test; none while the filter is in no manager.
        /// </summary>
        public IEnumerable<FieldDefinition> FieldDefinitions
        {
            get
            {
                return filterManager == null
                    ? Enumerable.Empty<FieldDefinition>()
                    : filterManager.DefinitionManager.Definitions;
            }
        }

        /// <summary>
        /// The conditions of the filter, one for each field tested.
        /// </summary>
        public ObservableCollection<FieldViewModel> Fields { get; private set; }

        public ICommand AddFieldCommand { get; private set; }

        public ICommand RemoveFieldCommand { get; private set; }

        /// <summary>
        /// Undoes a change of the default filter made while the dialog was open.
        /// </summary>
        public ICommand CancelAndCloseCommand { get; private set; }

        /// <summary>
        /// True for no view model and for <see cref="Empty"/>.
        /// </summary>
        public static bool IsNullOrEmpty(GenericFilterViewModel filter)
        {
            return filter == null || filter == Empty;
        }

        /// <summary>
        /// Finds the condition tagged with <paramref name="tag"/> at any depth of the filter, or
        /// null.
        /// </summary>
        public FilterCondition FindCondition(string tag, GenericPlaylistFilter filter)
        {
            return FindCondition(tag, filter.Conditions);
        }

        /// <summary>
        /// Puts <paramref name="condition"/> in the place of the condition with the same tag, at any
        /// depth. Returns false when there is none.
        /// </summary>
        public bool ReplaceCondition(FilterCondition condition, ObservableCollection<FilterCondition> conditions)
        {
            for (int i = 0; i < conditions.Count; i++)
            {
                if (conditions[i].ConditionTag == condition.ConditionTag)
                {
                    // The filter's own list does not take a replace, so the old one goes out first.
                    conditions.RemoveAt(i);
                    conditions.Insert(i, condition);
                    return true;
                }
                if (ReplaceCondition(condition, conditions[i].Filters))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the condition tagged with <paramref name="tag"/> wherever it is in the filter.
        /// </summary>
        public void RemoveCondition(string tag, GenericPlaylistFilter filter)
        {
            var condition = FindCondition(tag, filter);
            if (condition == null)
            {
                return;
            }
            if (!filter.Conditions.Remove(condition))
            {
                foreach (var parent in AllConditions(filter.Conditions).Where(c => c.Filters.Contains(condition)).ToList())
                {
                    parent.Filters.Remove(condition);
                }
            }
        }

        private static bool ReplaceCondition(FilterCondition condition, ObservableCollection<IPlaylistFilter> filters)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                var child = filters[i] as FilterCondition;
                if (child == null)
                {
                    continue;
                }
                if (child.ConditionTag == condition.ConditionTag)
                {
                    filters[i] = condition;
                    return true;
                }
                if (ReplaceCondition(condition, child.Filters))
                {
                    return true;
                }
            }
            return false;
        }

        private static FilterCondition FindCondition(string tag, IEnumerable<FilterCondition> conditions)
        {
            return AllConditions(conditions).FirstOrDefault(c => c.ConditionTag == tag);
        }

        private static IEnumerable<FilterCondition> AllConditions(IEnumerable<FilterCondition> conditions)
        {
            foreach (var condition in conditions)
            {
                yield return condition;
                foreach (var child in AllConditions(condition.Filters.OfType<FilterCondition>()))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The field expressions directly below the top-level conditions; the tagged conditions of
        /// multi-choice fields are read by their fields.
        /// </summary>
        private static IEnumerable<FieldExpression> FieldExpressions(IEnumerable<FilterCondition> conditions)
        {
            return conditions.SelectMany(c => c.Filters.OfType<FieldExpression>());
        }

        private void AddField()
        {
            if (playlistFilter.Conditions.Count == 0)
            {
                playlistFilter.Conditions.Add(new FilterCondition(ConditionType));
            }
            var field = new FieldExpression { Property = FieldDefinitions.First().Name };
            playlistFilter.Conditions[0].Filters.Add(field);
            Fields.Add(new FieldViewModel(this, field));
        }

        private void RemoveField(FieldViewModel field)
        {
            RemoveCondition(field.Field.Property, playlistFilter);
            foreach (var condition in AllConditions(playlistFilter.Conditions).Where(c => c.Filters.Contains(field.Field)).ToList())
            {
                condition.Filters.Remove(field.Field);
            }
            Fields.Remove(field);
        }

        private void Cancel()
        {
            if (filterManager != null && filterManager.DefaultFilter != defaultFilterAtStart)
            {
                filterManager.DefaultFilter = defaultFilterAtStart;
            }
        }
    }
}
