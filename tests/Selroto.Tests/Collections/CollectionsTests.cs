/*
 * Covers the collection helpers. These are a sorted view over an observable source that writes
 * edits back to it, an item tracker that runs start and stop actions per distinct item, an
 * observable dictionary, a property-change base class with a veto event, a wrapper that keeps view
 * models matched to models, and a flattened view over several collections. Each test drives the
 * collections and then reads back the views. The expected name strings spell out the order after
 * every step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Selroto.Collections;
using Xunit;

namespace Selroto.Tests.Collections
{
  public class CollectionsTests
  {
    private class Item
    {
      public Item(string name, int rank) { Name = name; Rank = rank; }
      public string Name { get; }
      public int Rank { get; }
    }

    /// <summary>
    /// Only Rank is compared, so equal ranks such as b and b2 tie. The expectations show they keep
    /// their insertion order.
    /// </summary>
    private static SortingCriteria<Item> ByRank(SortOrder order)
    {
      return new SortingCriteria<Item>(order, Comparer<Item>.Create((a, b) => a.Rank.CompareTo(b.Rank)));
    }

    private static string Names(IEnumerable<Item> items)
    {
      return string.Join(",", items.Select(i => i.Name));
    }

    [Fact]
    public void SortedCollectionFollowsItsSourceThroughAddReplaceMoveAndReset()
    {
      var source = new ObservableCollection<Item> { new Item("c", 3), new Item("a", 1) };
      var sorted = new SortedObservableCollection<Item>(ByRank(SortOrder.Ascending), source);
      Assert.Equal("a,c", Names(sorted));

      source.Add(new Item("b", 2));
      source.Add(new Item("b2", 2));
      Assert.Equal("a,b,b2,c", Names(sorted));

      // Replacing c (rank 3) with z (rank 0) removes c from the view and puts z first.
      source[0] = new Item("z", 0);
      Assert.Equal("z,a,b,b2", Names(sorted));

      sorted.Sorting = ByRank(SortOrder.Descending);
      // Under Descending the tied b and b2 stay in the order b, b2 rather than being reversed.
      Assert.Equal("b,b2,a,z", Names(sorted));

      // Added through the sorted view: it goes to the source and comes back sorted.
      sorted.Add(new Item("top", 9));
      Assert.Equal("top,b,b2,a,z", Names(sorted));
      // The source gets the item at its end, while the view shows it first in descending order.
      Assert.Equal("z,a,b,b2,top", Names(source));

      source.Clear();
      Assert.Empty(sorted);
    }

    [Fact]
    public void UnsortedViewMirrorsMovesAndIgnoresThemWhenSorted()
    {
      var source = new ObservableCollection<Item> { new Item("a", 2), new Item("b", 1), new Item("c", 0) };
      // NoSort mirrors the source order, including moves. Ascending places items by rank, whatever
      // the source order.
      var plain = new SortedObservableCollection<Item>(ByRank(SortOrder.NoSort), source);
      var ordered = new SortedObservableCollection<Item>(ByRank(SortOrder.Ascending), source);

      source.Move(0, 2);
      Assert.Equal("b,c,a", Names(plain));
      // After a moves from index 0 to 2, the plain view is b,c,a. The sorted view orders by rank
      // 0,1,2, giving c,b,a.
      Assert.Equal("c,b,a", Names(ordered));

      plain.Move(2, 0);
      Assert.Equal("a,b,c", Names(source));
      // Moving inside the sorted view leaves the source unchanged at a,b,c.
      ordered.Move(0, 2);
      Assert.Equal("a,b,c", Names(source));

      // Removing index 1 from the plain view removes b from the source, and so also from the
      // sorted view.
      plain.RemoveAt(1);
      Assert.Equal("a,c", Names(source));
      Assert.Equal("c,a", Names(ordered));
    }

    [Fact]
    public void ClearingTheSortedViewClearsItsSourceAndGoingUnsortedIsAnnounced()
    {
      var source = new ObservableCollection<Item> { new Item("b", 2), new Item("a", 1) };
      var plain = new SortedObservableCollection<Item>(ByRank(SortOrder.NoSort), source);
      // Clearing the view empties the source too.
      plain.Clear();
      Assert.Empty(source);
      source.Add(new Item("c", 3));
      Assert.Equal("c", Names(plain));

      source.Insert(0, new Item("d", 4));
      var sorted = new SortedObservableCollection<Item>(ByRank(SortOrder.Ascending), source);
      var actions = new List<NotifyCollectionChangedAction>();
      sorted.CollectionChanged += (s, e) => actions.Add(e.Action);
      // Switching to NoSort shows the source order d,c, and the test expects a Reset among the
      // raised actions.
      sorted.Sorting = ByRank(SortOrder.NoSort);
      Assert.Equal("d,c", Names(sorted));
      Assert.Contains(NotifyCollectionChangedAction.Reset, actions);
    }

    [Fact]
    public void TrackerStartsOncePerDistinctItemAndStopsOnItsLastCopy()
    {
      var log = new List<string>();
      var items = new ObservableCollection<string> { "a", "a" };
      var plan = new ObservableCollectionItemTrackerActionPlan<string>
      {
        OnTrackingStarted = s => log.Add("+" + s),
        OnTrackingStopped = s => log.Add("-" + s)
      };
      // Two copies of a start tracking only once.
      var tracker = new ObservableCollectionItemTracker<string>(plan, items);
      Assert.Equal(new[] { "+a" }, log);

      items.Add("b");
      // Remove takes the first a. One copy is left, so nothing stops.
      items.Remove("a");
      Assert.Equal(new[] { "+a", "+b" }, log);
      // Replacing the remaining a with an equal a logs neither a start nor a stop.
      items[0] = "a";
      Assert.Equal(new[] { "+a", "+b" }, log);
      // RemoveAt(1) removes b, its last copy, so tracking of b stops.
      items.RemoveAt(1);
      Assert.Equal(new[] { "+a", "+b", "-b" }, log);

      // Stop ends tracking for the items still present. Items added afterwards log nothing.
      tracker.Stop();
      Assert.Equal(new[] { "+a", "+b", "-b", "-a" }, log);
      items.Add("c");
      Assert.Equal(4, log.Count);
    }

    /// <summary>
    /// ResetTo fills Items directly and raises one Reset, so listeners get no per-item events.
    /// </summary>
    private class ResettableCollection : ObservableCollection<string>
    {
      public void ResetTo(params string[] content)
      {
        Items.Clear();
        foreach (var s in content)
        {
          Items.Add(s);
        }
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
    }

    [Fact]
    public void TrackerWorksOutTheDeltaOfAResetAndRejectsReentrantChanges()
    {
      var log = new List<string>();
      var items = new ResettableCollection { "a", "a", "b" };
      var plan = new ObservableCollectionItemTrackerActionPlan<string>
      {
        OnTrackingStarted = s => log.Add("+" + s),
        OnTrackingStopped = s => log.Add("-" + s)
      };
      new ObservableCollectionItemTracker<string>(plan, items);
      log.Clear();

      // Going from a,a,b to a,c, c is new, b is gone and a stays. The log shows the start before
      // the stop.
      items.ResetTo("a", "c");
      Assert.Equal(new[] { "+c", "-b" }, log);

      // The test expects a change to the collection made from inside a start action to throw
      // InvalidOperationException.
      plan.OnTrackingStarted = s => items.Add(s + s);
      Assert.Throws<InvalidOperationException>(() => items.Add("d"));
    }

    [Fact]
    public void ObservableDictionaryReportsKeyValuePairsForEachChange()
    {
      var dict = new ObservableDictionary<string, int>();
      var events = new List<NotifyCollectionChangedEventArgs>();
      dict.CollectionChanged += (s, e) => events.Add(e);

      dict.Add("a", 1);
      dict["a"] = 2;
      dict["b"] = 3;
      Assert.True(dict.Remove("a"));
      Assert.False(dict.Remove("missing"));
      dict.Clear();

      // Setting an existing key raises Replace, setting a new key raises Add, and a failed Remove
      // raises nothing.
      Assert.Equal("Add,Replace,Add,Remove,Reset", string.Join(",", events.Select(e => e.Action)));
      Assert.Equal(new KeyValuePair<string, int>("a", 1), events[0].NewItems[0]);
      Assert.Equal(new KeyValuePair<string, int>("a", 2), events[1].NewItems[0]);
      Assert.Equal(new KeyValuePair<string, int>("a", 1), events[1].OldItems[0]);
      Assert.Equal(new KeyValuePair<string, int>("a", 2), events[3].OldItems[0]);
      Assert.Empty(dict);
      dict.Add("x", 1);
      Assert.Throws<ArgumentException>(() => dict.Add("x", 2));
    }

    [Fact]
    public void ObservableDictionaryIsCreatedAndFilledThroughItsUntypedInterfaceAsTheXmlBindingsDo()
    {
      var type = typeof(ObservableDictionary<string, string>);
      Assert.NotNull(type.GetInterface("IDictionary"));
      Assert.Equal(typeof(string), type.GetGenericArguments()[1]);
      // Created by reflection with no arguments, then used only through the non-generic
      // IDictionary.
      var dict = (IDictionary)type.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
      var added = new List<object>();
      ((INotifyCollectionChanged)dict).CollectionChanged += (s, e) => added.AddRange(e.NewItems?.Cast<object>() ?? new object[0]);

      dict.Add("k", "v");
      Assert.Equal("v", dict["k"]);
      // A missing key reads as null through the untyped indexer instead of throwing.
      Assert.Null(dict["none"]);
      // The pair's Value is read by reflection because the handler only sees objects.
      Assert.Equal("v", added.Select(kv => kv.GetType().GetProperty("Value").GetValue(kv, null)).Single());
    }

    private class Page : NotifyPropertyChangedBase
    {
      private string name;
      private int count;

      public string Name
      {
        get { return name; }
        set
        {
          // Set is given a throwaway ref and the current name as the old value. name is assigned
          // only when Set returns true, which the veto test relies on.
          string unused = null;
          if (Set(ref unused, name, value, "Name")) name = value;
        }
      }

      public int Count
      {
        get { return count; }
        set { Set(ref count, value); }
      }

      public int CountByExpression
      {
        get { return count; }
        // The expression form takes the property name from the lambda, so events report
        // CountByExpression.
        set { Set(ref count, value, () => CountByExpression); }
      }
    }

    [Fact]
    public void PropertyChangesAreReportedOnceAndACoerceVetoStopsTheChange()
    {
      var page = new Page();
      var changed = new List<string>();
      object sender = null;
      page.PropertyChanged += (s, e) => { changed.Add(e.PropertyName); sender = s; };

      page.Count = 2;
      // Setting the same value again raises no event.
      page.Count = 2;
      page.CountByExpression = 3;
      Assert.Equal(new[] { "Count", "CountByExpression" }, changed);
      Assert.Same(page, sender);

      var asked = new List<CoercePropertyChangedEventArgs>();
      // The handler vetoes the value bad. Both Name attempts reach it, but only the first change
      // is reported and kept.
      page.CoercePropertyChanged += (s, a) => { asked.Add(a); return !"bad".Equals(a.NewValue); };
      page.Name = "good";
      page.Name = "bad";
      Assert.Equal("good", page.Name);
      Assert.Equal(new[] { "Count", "CountByExpression", "Name" }, changed);
      Assert.Equal(2, asked.Count);
      Assert.Equal("good", asked[1].OldValue);
      Assert.Equal("Name", asked[1].PropertyName);

      // Sender replaces the object passed as the sender of later events.
      page.Sender = "other";
      page.FirePropertyChanged("X");
      Assert.Equal("other", sender);
    }

    private class Model : NotifyPropertyChangedBase
    {
      public Model(string name) { Name = name; }
      public string Name { get; }
    }

    private class ViewModel : IViewModel<Model>
    {
      public ViewModel(Model model) { Model = model; }
      public Model Model { get; }
    }

    [Fact]
    public void CollectionWrapperKeepsViewModelsInStepWithTheModels()
    {
      var models = new ObservableCollection<Model> { new Model("a"), new Model("b") };
      var views = new ObservableCollection<ViewModel>();
      var wrapper = CollectionWrapper<ViewModel, Model>.WrapCollection(models, views);
      var log = new List<string>();
      wrapper.ItemAdded += vm => log.Add("+" + vm.Model.Name); // first the view models already there
      wrapper.ItemAboutToBeRemoved += vm => log.Add("?" + vm.Model.Name);
      wrapper.ItemRemoved += vm => log.Add("-" + vm.Model.Name);
      wrapper.ItemMoved += vm => log.Add(">" + vm.Model.Name);

      // Models go a,b, then a,c,b, then c,b,a, then b,a, then d,a. The move logs >a, removing c
      // logs ?c then -c, and the replace logs -b then +d.
      models.Insert(1, new Model("c"));
      models.Move(0, 2);
      models.RemoveAt(0);
      models[0] = new Model("d");
      Assert.Equal(new[] { "d", "a" }, views.Select(v => v.Model.Name));
      Assert.Equal(new[] { "+a", "+b", "+c", ">a", "?c", "-c", "-b", "+d" }, log);
      // FindViewModelForModel finds the view model whose Model is the given model.
      Assert.Same(views[1], views.FindViewModelForModel(models[1]));

      // After Dispose the wrapper no longer follows the models, so clearing them leaves both view
      // models.
      wrapper.Dispose();
      models.Clear();
      Assert.Equal(2, views.Count);
    }

    [Fact]
    public void FlattenedCollectionJoinsItsPartsAndFollowsThem()
    {
      var first = new ObservableCollection<string> { "a" };
      var second = new ObservableCollection<string> { "x", "y" };
      var all = new FlattenedCollection<string>(first, second);
      Assert.Equal(new[] { "a", "x", "y" }, all);

      // Each change shows at its part's offset. The first part becomes a,b. The second goes x,y,
      // then y, then w,y, then y,w. Finally A replaces a.
      first.Add("b");
      second.RemoveAt(0);
      second.Insert(0, "w");
      second.Move(0, 1);
      first[0] = "A";
      Assert.Equal(new[] { "A", "b", "y", "w" }, all);
      second.Clear();
      Assert.Equal(new[] { "A", "b" }, all);
    }
  }
}
