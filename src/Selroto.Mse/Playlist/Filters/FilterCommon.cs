/*
 * Provides the pieces for testing playlist entries against filters. Comparison turns a
 * ComparisonType into a string predicate, using text matching for the string kinds and numeric
 * comparison for the ordering kinds. FilterCondition is a tree node that combines child
 * IPlaylistFilter instances with And, Or or Not and relays any child property change upward as one
 * "FilterChanged" notification. DelegateFilter runs a callback on each execution and passes the
 * match status through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Filters
{
	public static class Comparison
	{
		public static Func<string, string, bool> CompareFunction(ComparisonType aType, bool sensitive)
		{
			// The comparison is culture-aware and ignores case unless sensitive is true. Only the
			// text kinds use it; the numeric kinds ignore sensitivity.
			var sComp = StringComparison.CurrentCultureIgnoreCase;
			if (sensitive)
				sComp = StringComparison.CurrentCulture;

			switch (aType)
			{
				case ComparisonType.StartsWith: return (s1, s2) => s1.StartsWith(s2, sComp);
				case ComparisonType.EndsWith: return (s1, s2) => s1.EndsWith(s2, sComp);
				case ComparisonType.Contains: return (s1, s2) => s1.IndexOf(s2, sComp) >= 0;
				case ComparisonType.Equals: return (s1, s2) => s1.Equals(s2, sComp);
				case ComparisonType.GreaterThan: return (s1, s2) => NumericCompare(s1, s2) > 0;
				case ComparisonType.GreaterThanOrEqual: return (s1, s2) => NumericCompare(s1, s2) >= 0; ;
				case ComparisonType.LessThan: return (s1, s2) => NumericCompare(s1, s2) < 0;
				case ComparisonType.LessThanOrEqual: return (s1, s2) => NumericCompare(s1, s2) <= 0;
				// An unrecognised comparison type yields a predicate that accepts every pair.
				default: return (s1, s2) => true;
			}
		}

		/// <summary>
		/// Returns the sign of input relative to check after parsing both as numbers, e.g. "3,5" vs
		/// "10" gives 3.5 vs 10, so -1. If only one side parses, the number sorts lower: "abc" vs
		/// "5" gives 1. Two unparsable values compare equal.
		/// </summary>
		public static int NumericCompare(string input, string check)
		{
			if (input.Length == 0 && check.Length == 0)
				return 0;

			var i = 0.0;
			var c = 0.0;
			// Replacing commas lets "3,5" and "3.5" parse alike under the invariant culture.
			bool ip = Double.TryParse(input.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out i);
			bool cp = Double.TryParse(check.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out c);

			if (ip || cp)
			{
				if (!ip)
					return 1;
				if (!cp)
					return -1;

				return i.CompareTo(c);
			}
			return 0;
		}
	}

	public class FilterCondition : NotifyPropertyChangedBase, IPlaylistFilter
	{
		private ConditionType type;
		private string refPath = String.Empty;

		public FilterCondition()
		{
			Filters = new ObservableCollection<IPlaylistFilter>();
			Filters.CollectionChanged += Filters_CollectionChanged;
		}

		public FilterCondition(ConditionType type, params IPlaylistFilter[] filters)
			: this()
		{
			Type = type;
			foreach (IPlaylistFilter filter in filters)
				Filters.Add(filter);
		}

		public ConditionType Type
		{
			get { return type; }
			set
			{
				// TypeString is derived from type, so its change is raised only when Set reports
				// that Type actually changed.
				if (Set(ref type, value, () => Type))
					FirePropertyChanged(() => TypeString);
			}
		}

		public int Priority { get; set; }

		[BindChildren(ElementFactory = typeof(FilterFactory))]
		public ObservableCollection<IPlaylistFilter> Filters { get; set; }

		[Bind("type")]
		public string TypeString
		{
			get { return type.ToString().ToLower(); }
			set
			{
				try
				{
					// Parsing ignores case. An unknown value is logged, and Type keeps its
					// previous value.
					Type = (ConditionType)Enum.Parse(typeof(ConditionType), value, true);
				}
				catch
				{
					AppLog.Warning("Tried to set FilterCondition.TypeString to unknown value: " + value);
				}
			}
		}

		[Bind("tag")]
		public string ConditionTag { get; set; }

		[BindTagName]
		public string Tag
		{
			get { return "condition"; }
			set { }
		}

		// toolbox thingies:
		public static FilterCondition BuildCondition(ConditionType cType, string property, IDictionary<string, bool> dict)
		{
			// Adds one Equals expression per key whose value is true, e.g. {"pilot": true,
			// "video": false} with Or gives the single check property == "pilot". If no value is
			// true, the condition is empty, which matches under And and Not and fails under Or.
			var cond = new FilterCondition(cType);

			foreach (var item in dict)
			{
				if (item.Value)
					cond.Filters.Add(new FieldExpression(property, ComparisonType.Equals, item.Key));
			}
			return cond;
		}

		public bool Matches(PlaylistEntry entry)
		{
			// A null entry is decided by the type alone: And and Not accept it, and Or rejects it.
			if (null == entry)
			{
				switch (type)
				{
					case ConditionType.And: return true;
					case ConditionType.Not: return true;
					case ConditionType.Or: return false;
					default: return false;
				}
			}

			switch (type)
			{
				case ConditionType.And: return Filters.All(filter => filter.Matches(entry));
				// Not means that none of the children match.
				case ConditionType.Not: return Filters.All(filter => !filter.Matches(entry));
				case ConditionType.Or: return Filters.Any(filter => filter.Matches(entry));
				default:
					AppLog.Warning("FilterCondition.ShouldInclude doesn't handle condition: " + type);
					// An unhandled condition type is logged and lets the entry through.
					return true;
			}
		}

		public bool ExecuteFilter(PlaylistEntry entry)
		{
			// The condition's own verdict is computed once and passed to every child as its match
			// status.
			return ExecuteFilter(entry, Matches(entry));
		}

		public bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
		{
			bool matches = false;
			// Every child runs even after one returns true, so all of them see the entry. The
			// result is true if any child returned true.
			foreach (var filter in Filters)
			{
				if (filter.ExecuteFilter(entry, matchStatus))
					matches = true;
			}
			return matches;
		}

		public bool DependsOnProperty(string propertyName)
		{
			return Filters.Any(c => c.DependsOnProperty(propertyName));
		}

		public void RemoveFilter(IPlaylistFilter filter)
		{
			// try by Equals
			if (Filters.Remove(filter))
				return;

			// Fallback when the expression is not a direct child: removes the first child
			// condition whose ConditionTag equals the expression's Property.
			if (filter is FieldExpression)
			{
				var fe = filter as FieldExpression;
				string p = fe.Property;
				foreach (var f in Filters)
				{
					if (!(f is FilterCondition))
						continue;
					var fc = f as FilterCondition;
					if (fc.ConditionTag == p)
					{
						Filters.Remove(f);
						// Returning right after the removal stops the loop from enumerating a
						// collection that was just modified, which would throw.
						return;
					}
				}
			}
		}

		public object Clone()
		{
			var newFilter = new FilterCondition(Type)
			{
				ConditionTag = ConditionTag,
				refPath = refPath,
				Tag = Tag,
				TypeString = TypeString
			};

			foreach (var child in Filters)
			{
				// Each child is copied through its own Clone, so the copy's tree holds its own
				// filter objects.
				newFilter.Filters.Add(child.Clone() as IPlaylistFilter);
			}

			return newFilter;
		}

		// event handling:
		//-----------------
		void Filter_PropertyChanged(object sender, PropertyChangedEventArgs info)
		{
			// Any property change on a child is reported as one generic "FilterChanged", which a
			// parent condition subscribed to this one relays further up.
			FirePropertyChanged("FilterChanged");
		}

		void Filters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems)
						(item as IPlaylistFilter).PropertyChanged += Filter_PropertyChanged;
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems)
						(item as IPlaylistFilter).PropertyChanged -= Filter_PropertyChanged;
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					foreach (var item in e.OldItems)
						(item as IPlaylistFilter).PropertyChanged -= Filter_PropertyChanged;
					foreach (var item in e.NewItems)
						(item as IPlaylistFilter).PropertyChanged += Filter_PropertyChanged;
					break;
				default:
					// Reset and Move reach this branch, so clearing or moving items in Filters
					// throws.
					throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);
			}
			FirePropertyChanged("FilterChanged");
		}
	}

	public class DelegateFilter : GenericPlaylistFilter
	{
		private readonly Func<DelegateFilter, PlaylistEntry, bool, bool> filterAction;

		public DelegateFilter(Func<DelegateFilter, PlaylistEntry, bool, bool> action)
		{
			filterAction = action;
		}

		public override object Clone()
		{
			var newFilter = new DelegateFilter(filterAction);
			CloneInternals(newFilter);
			return newFilter;
		}

		protected override bool OnFilterAction(PlaylistEntry entry, bool matchStatus)
		{
			// The callback's result is not used, and the incoming matchStatus is returned
			// unchanged.
			if (null != filterAction)
				filterAction(this, entry, matchStatus);
			return matchStatus;
		}
	}
}
