/*
 * Shared base for playlist filters made of a list of FilterCondition objects, bound from a
 * "filter" XML element. Matches requires every condition to match, so a filter with no conditions
 * matches all entries. ExecuteFilter runs each condition's own ExecuteFilter and then hands the
 * result to the subclass through OnFilterAction. Each condition added to Conditions is subscribed
 * to, so any property change on a condition raises "FilterChanged" to trigger re-filtering.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Collections.ObjectModel;
	using System.Linq;

	using Selroto.Collections;
	using MseClient.Common;
	using MseClient.XmlBindings;
	using System;

	/// <summary>
	/// VisibilityFilter and SectionPresentationFilter
	/// </summary>
	public abstract class GenericPlaylistFilter : NotifyPropertyChangedBase, IPlaylistFilter
	{
		#region Private fields
		private string description = "Untitled filter";
		private bool filterOnGroup;
		private string name;
		private bool hideEmptyGroups;
		#endregion

		#region Constructors
		protected GenericPlaylistFilter()
		{
			Priority = 0;
			Conditions = new ObservableCollection<FilterCondition>();
			Conditions.CollectionChanged += Conditions_CollectionChanged;
		}

		/// <summary>
		/// Conditions are added through the collection rather than assigned, so the change handler
		/// subscribes to each one.
		/// </summary>
		protected GenericPlaylistFilter(string desc, params FilterCondition[] conds)
			: this()
		{
			this.description = desc;



			foreach (FilterCondition fc in conds)
				Conditions.Add(fc);
		}
		#endregion

		[Bind("description")]
		public string Description
		{
			get { return description; }
			set { Set(ref this.description, value); }
		}

		[Bind("priority")]
		public int Priority { get; set; }

		[Bind("filterongroup")]
		public bool FilterOnGroup
		{
			get { return this.filterOnGroup; }
			set { Set(ref this.filterOnGroup, value); }
		}

		[Bind("hideemptygroups")]
		public bool HideEmptyGroups
		{
			get { return this.hideEmptyGroups; }
			set { Set(ref this.hideEmptyGroups, value); }
		}

		[BindName]
		public string Name
		{
			get { return this.name; }
			set { Set(ref this.name, value); }
		}

		[BindChildren(ElementFactory = typeof(FilterFactory))]
		public ObservableCollection<FilterCondition> Conditions { get; set; }

		[BindTagName]
		public string Tag
		{
			get { return "filter"; }
			set { }
		}

		public virtual bool Matches(PlaylistEntry entry)
		{
			return Conditions.All(c => c.Matches(entry));
		}

		public virtual bool ExecuteFilter(PlaylistEntry entry)
		{
			return ExecuteFilter(entry, Matches(entry));
		}

		/// <summary>
		/// The result comes from the conditions' own ExecuteFilter calls, not from matchStatus;
		/// with no conditions it is true.
		/// </summary>
		public virtual bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
		{
			var result = Conditions.All(c => c.ExecuteFilter(entry));
			result = OnFilterAction(entry, result);
			return result;
		}

		public virtual bool DependsOnProperty(string propertyName)
		{
			// Any over an empty list returns false, so a filter with no conditions depends on no
			// property.
			return Conditions.Any(c => c.DependsOnProperty(propertyName));
		}

		public abstract object Clone();

		/// <summary>
		/// Conditions are cloned one by one and added through the collection, so the copy
		/// subscribes to its own conditions rather than sharing them with the original.
		/// </summary>
		protected virtual void CloneInternals(GenericPlaylistFilter gf)
		{
			gf.description = description;
			gf.FilterOnGroup = filterOnGroup;
			gf.HideEmptyGroups = hideEmptyGroups;
			gf.name = name;

			foreach (FilterCondition cond in Conditions)
				gf.Conditions.Add(cond.Clone() as FilterCondition);
		}

		private void Filter_PropertyChanged(object sender, PropertyChangedEventArgs info)
		{
			// Fire trigger for re-filtration
			FirePropertyChanged("FilterChanged");
		}

		//
		// Called by deriving classes to execute additional filter
		// actions.
		//
		protected abstract bool OnFilterAction(PlaylistEntry entry, bool matchStatus);

		private void Conditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reset leaves subscriptions as they are, and Replace or Move falls through to the
			// default case and throws ArgumentOutOfRangeException.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems)
						(item as FilterCondition).PropertyChanged += Filter_PropertyChanged;
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems)
						(item as FilterCondition).PropertyChanged -= Filter_PropertyChanged;
					break;
				case NotifyCollectionChangedAction.Reset:
					break;
				default:
					throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);
			}
		}
	}
}
