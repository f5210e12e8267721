/*
 * A WPF control that turns a string FeedUri into a feed load on its view model, and republishes
 * that view model's entry-selection events as routed events that carry SyndicationItems. Setting
 * FeedUri runs OnFeedUriChanged, which parses an absolute URI, gets the view model through
 * ViewModel, sets the view model's FeedUri and calls Refresh. The DataContextChanged handler keeps
 * the control subscribed to whichever FeedBrowserViewModel is the current DataContext. A
 * programmatic selection change raises SelectedSyndicationItemChanged, while user selection and
 * deselection both raise SelectedSyndicationItemChangedByUser.
 */
#region using

using System;
using System.Windows;
using Selroto.Browsing.Controls.Wpf;
using System.ComponentModel;
using Selroto.Browsing.Feeds.Interfaces;
using Selroto.Browsing.Feeds.Models;

#endregion

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    /// <summary>
    /// A UI component for showing a browsing interface for a list of feed entries.
    /// </summary>
    public class FeedBrowser : Browser
    {
        #region Dependency Property registration

        /// <summary>
        /// Registers our dependency property
        /// </summary>
        public static readonly DependencyProperty FeedUriProperty = DependencyProperty.Register("FeedUri", typeof(string), typeof(FeedBrowser), new UIPropertyMetadata(string.Empty, OnFeedUriChanged));

        #endregion

        #region Constructor

        public FeedBrowser()
        {
            // Subscribing here, before any DataContext is assigned, matters because the ViewModel
            // getter assigns DataContext itself; without this, a view model created that way would
            // never have its events forwarded as routed events.
            DataContextChanged += FeedBrowser_DataContextChanged;
        }

        #endregion

        #region Routed Events
        
        /// <summary>
        /// Registers the SelectedSyndicationItemChanged event we raise when the selected item changes.
        /// </summary>
        public static readonly RoutedEvent SelectedSyndicationItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedSyndicationItemChanged", RoutingStrategy.Bubble, typeof(SyndicationItemRoutedEventHandler), typeof(FeedBrowser));
        /// <summary>
        /// This event is separate from SelectedSyndicationItemChanged and is raised for both
        /// EntrySelectedByUser and DeselectEntry from the view model.
        /// </summary>
        public static readonly RoutedEvent SelectedSyndicationItemChangedByUserEvent = EventManager.RegisterRoutedEvent("SelectedSyndicationItemChangedByUser", RoutingStrategy.Bubble, typeof(SyndicationItemRoutedEventHandler), typeof(FeedBrowser));
        public event SyndicationItemRoutedEventHandler SelectedSyndicationItemChanged
        {
            add { AddHandler(SelectedSyndicationItemChangedEvent, value); }
            remove { RemoveHandler(SelectedSyndicationItemChangedEvent, value); }
        }
        public event SyndicationItemRoutedEventHandler SelectedSyndicationItemChangedByUser
        {
            add { AddHandler(SelectedSyndicationItemChangedByUserEvent, value); }
            remove { RemoveHandler(SelectedSyndicationItemChangedByUserEvent, value); }
        }
        #endregion
        #region Nested type: SyndicationItemRoutedEventHandler

        /// <summary>
        /// A custom delegate for raising the SelectedSyndicationItemChanged event.
        /// </summary>
        public delegate void SyndicationItemRoutedEventHandler(object sender, PropertyChangedRoutedEventArgs<System.ServiceModel.Syndication.SyndicationItem> args);
        #endregion

        #region Properties

        public FeedBrowserViewModel ViewModel
        {
            get
            {
                // Any DataContext that is not a FeedBrowserViewModel, including null or a value
                // inherited from a parent element, is replaced with a new view model set locally
                // on this control, which raises DataContextChanged and so wires up its events.
                if (!(DataContext is FeedBrowserViewModel))
                {
                    DataContext = new FeedBrowserViewModel();
                }

                return DataContext as FeedBrowserViewModel;
            }
        }

        /// <summary>
        /// The feeduri  we use to acquire a FeedFolder
        /// </summary>
        public string FeedUri
        {
            get { return (string)GetValue(FeedUriProperty); }
            set { SetValue(FeedUriProperty, value); }
        }
        #endregion

        #region Private static methods

        /// <summary>
        /// This is called when the FeedUri Dependency property is changed.
        /// </summary>
        private static void OnFeedUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var feedBrowser = (FeedBrowser)d;

            // In the designer no feed is loaded, so design surfaces don't trigger Refresh.
            if (DesignerProperties.GetIsInDesignMode(feedBrowser))
            {
                return;
            }

            var path = (string)args.NewValue;
            Uri feedUri;

            // Relative or empty paths fail here; for example, "feeds/news.xml" is not absolute and
            // ends in the else branch. The default value string.Empty also takes that branch.
            if (Uri.TryCreate(path, UriKind.Absolute, out feedUri))
            {
                // Any exception from setting FeedUri or from Refresh is recorded in the selected
                // folder's LastError; when no folder is selected, it is dropped without trace.
                try
                {
                    var viewModel = feedBrowser.ViewModel;
                    viewModel.FeedUri = feedUri;
                    viewModel.Refresh();
                }
                catch (Exception ex)
                {
                    if (feedBrowser.ViewModel.SelectedFolder != null)
                    {
                        feedBrowser.ViewModel.SelectedFolder.LastError = "Exception when loading uri (" + path + "): " + ex.Message;
                    }
                }
            }
            else if (feedBrowser.ViewModel.SelectedFolder != null)
            {
                // An invalid URI is reported only if a folder is selected; otherwise the change
                // has no visible effect.
                feedBrowser.ViewModel.SelectedFolder.LastError = "Invalid URI: " + path;
            }
        }

        #endregion
        #region Private methods

        private void FeedBrowser_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a FeedBrowserViewModel is neither subscribed to nor
            // unsubscribed from.
            var newValue = e.NewValue as FeedBrowserViewModel;
            if (newValue != null)
            {
                newValue.SelectedEntryChanged += FeedBrowserViewModel_SelectedEntryChanged;
                newValue.EntrySelectedByUser += FeedBrowserViewModel_EntrySelectedByUser;
                newValue.DeselectEntry += FeedBrowserViewModel_DeselectEntry;
            }

            // Unsubscribing the old view model stops a replaced view model from raising events on
            // this control.
            var oldValue = e.OldValue as FeedBrowserViewModel;
            if (oldValue != null)
            {
                oldValue.SelectedEntryChanged -= FeedBrowserViewModel_SelectedEntryChanged;
                oldValue.EntrySelectedByUser -= FeedBrowserViewModel_EntrySelectedByUser;
                oldValue.DeselectEntry -= FeedBrowserViewModel_DeselectEntry;
            }              
        }

        private void RaiseItemChangedByUserEvent(Selroto.Browsing.Wpf.Interfaces.PropertyChangedEventArgs<Selroto.Browsing.Wpf.Interfaces.IEntryViewModel> e )
        {
            // A null entry view model, or one whose Model is not a FeedEntry, maps to a null
            // SyndicationItem in the raised args.
            var newFeedEntry = e.NewValue == null ? null : e.NewValue.Model as FeedEntry;
            var oldFeedEntry = e.OldValue == null ? null : e.OldValue.Model as FeedEntry;
            System.ServiceModel.Syndication.SyndicationItem newValue = null;
            System.ServiceModel.Syndication.SyndicationItem oldValue = null;

            if (newFeedEntry != null)
            {
                newValue = newFeedEntry.Item;
            }

            if (oldFeedEntry != null)
            {
                oldValue = oldFeedEntry.Item;
            }

            // The event is raised with this control as source and bubbles up the element tree.
            RaiseEvent(new PropertyChangedRoutedEventArgs<System.ServiceModel.Syndication.SyndicationItem>(SelectedSyndicationItemChangedByUserEvent, this, oldValue, newValue));
        }

        /// <summary>
        /// A deselection goes through the same old/new mapping as a user selection, so handlers of
        /// the ByUser event see both.
        /// </summary>
        private void FeedBrowserViewModel_DeselectEntry(object sender, Selroto.Browsing.Wpf.Interfaces.PropertyChangedEventArgs<Selroto.Browsing.Wpf.Interfaces.IEntryViewModel> e)
        {
            RaiseItemChangedByUserEvent(e);
        }

        private void FeedBrowserViewModel_EntrySelectedByUser(object sender, Selroto.Browsing.Wpf.Interfaces.PropertyChangedEventArgs<Selroto.Browsing.Wpf.Interfaces.IEntryViewModel> e)
        {
            RaiseItemChangedByUserEvent(e);
        }

        private void FeedBrowserViewModel_SelectedEntryChanged(object sender, Selroto.Browsing.Wpf.Interfaces.PropertyChangedEventArgs<Selroto.Browsing.Wpf.Interfaces.IEntryViewModel> e)
        {
            // The mapping is the same as in RaiseItemChangedByUserEvent; only the routed event
            // raised differs.
            var newFeedEntry = e.NewValue == null ? null : e.NewValue.Model as FeedEntry;
            var oldFeedEntry = e.OldValue == null ? null : e.OldValue.Model as FeedEntry;
            System.ServiceModel.Syndication.SyndicationItem newValue = null;
            System.ServiceModel.Syndication.SyndicationItem oldValue = null;

            if (newFeedEntry != null)
            {
                newValue = newFeedEntry.Item;
            }

            if (oldFeedEntry != null)
            {
                oldValue = oldFeedEntry.Item;
            }

            RaiseEvent(new PropertyChangedRoutedEventArgs<System.ServiceModel.Syndication.SyndicationItem>(SelectedSyndicationItemChangedEvent, this, oldValue, newValue));
        }

        #endregion
    }
}
