/*
 * Shows at most a fixed number of warnings from an observable list and condenses the rest into
 * summary text. A filter on the collection's default view hides every item at or past the limit.
 * As a side effect of filtering, it also refreshes RemainingWarnings and RemainingWarningOrTip.
 * When the source list changes, notifications are raised for the two visibility flags, the summary
 * is cleared if nothing exceeds the limit, and the view is refreshed, which runs the filter again.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Data;
using System;
using Selroto.Browsing.Feeds.Controls.Wpf;
using Selroto.Vdf.Controls.Wpf.Extensions;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser
{
    public class VdfCompactBrowserViewModel : Selroto.Collections.NotifyPropertyChangedBase
    {
        private const string RemainingWarningsMsgFormat = "Place the cursor here to see the remaining {0} warnings.";
        private readonly int maxVisibleWarningsCount;
        private readonly ObservableCollection<string> warningsSource;
        private string remainingWarningOrTip;
        private string remainingWarnings;
        
        public VdfCompactBrowserViewModel(
            FeedBrowserViewModel feedBrowserVmArg,
            ObservableCollection<string> warningsSrcArg, int maxVisibleWarningsCountArg = 2)
        {
            FeedBrowserVm = feedBrowserVmArg;

            warningsSource = warningsSrcArg;

            maxVisibleWarningsCount = maxVisibleWarningsCountArg;

            // GetDefaultView returns the view WPF shares for this collection, so the filter also
            // applies to other bindings that use the default view.
            WarningsView = CollectionViewSource.GetDefaultView(warningsSrcArg);
            WarningsView.Filter = LimitToMaxVisibleWarnings;

            warningsSource.CollectionChanged += OnWarningsCollectionChanged;
        }
        
        public FeedBrowserViewModel FeedBrowserVm { get; private set; }
        public ICollectionView WarningsView { get; private set; }
        /// <summary>
        /// Both flags are true exactly when the list holds more warnings than the limit.
        /// </summary>
        public bool CanShowRemainingWarningOrTip { get { return ExceedsMaxWarningBy() > 0; } }
        public bool CanShowRemainingWarnings { get { return ExceedsMaxWarningBy() >= 1; } }

        public string RemainingWarnings
        {
            get { return remainingWarnings; }
            set { Set(ref remainingWarnings, value); }
        }

        public string RemainingWarningOrTip
        {
            get { return remainingWarningOrTip; }
            set { Set(ref remainingWarningOrTip, value); }
        }

        private void OnWarningsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            FirePropertyChanged("CanShowRemainingWarningOrTip");
            FirePropertyChanged("CanShowRemainingWarnings");

            // An emptied list runs the filter on no items, so the summary has to be cleared here
            // rather than by the filter.
            if (!CanShowRemainingWarningOrTip)
            {
                ClearRemainingWarnings();
            }

            WarningsView.Refresh();
        }

        /// <summary>
        /// Once the list exceeds the limit, only items beyond the limit are hidden and the summary
        /// covers them. With a limit of 2, two warnings are both shown, and three hide the third.
        /// </summary>
        private bool LimitToMaxVisibleWarnings(object o)
        {
            var current = o as string;

            if (current == null)
            {
                // Items that are not strings are hidden.
                return false;
            }

            if (CanShowRemainingWarningOrTip)
            {
                // Runs once per item during filtering. With exactly one extra warning, the last
                // warning in the list ends up in both properties.
                UpdateRemainingWarningsAndTip(warningsSource.Last());
                return warningsSource.IndexOf(current) < maxVisibleWarningsCount;
            }

            ClearRemainingWarnings();
            return true;
        }

        private void UpdateRemainingWarningsAndTip(string current)
        {
            var remainingWarningsCount = ExceedsMaxWarningBy();

            if (remainingWarningsCount == 1)
            {
                RemainingWarnings = current;
                RemainingWarningOrTip = current;
            }
            else
            {
                // Example: with a limit of 2 and five warnings, the count is 3, RemainingWarnings
                // holds warnings three to five, and the tip reads "Place the cursor here to see
                // the remaining 3 warnings."
                RemainingWarnings = GenerateRemainingWarnings();
                RemainingWarningOrTip = String.Format(RemainingWarningsMsgFormat, remainingWarningsCount);
            }
        }

        private int ExceedsMaxWarningBy()
        {
            // Clamped at zero, so a list shorter than the limit gives 0 rather than a negative
            // count.
            return Math.Max(warningsSource.Count - maxVisibleWarningsCount, 0);
        }

        private string GenerateRemainingWarnings()
        {
            return string.Concat(warningsSource.Skip(maxVisibleWarningsCount).Select(AppendNewLineExceptLast));
        }

        /// <summary>
        /// Every skipped item except the last goes through AppendNewLine. With three remaining,
        /// indexes 0 and 1 get it and index 2 does not, since 2 + 1 &gt;= 3.
        /// </summary>
        private string AppendNewLineExceptLast(string value, int index)
        {
            var remainingWarningsCount = warningsSource.Count - maxVisibleWarningsCount;

            if (index + 1 >= remainingWarningsCount)
                return value;

            return value.AppendNewLine();
        }

        private void ClearRemainingWarnings()
        {
            RemainingWarnings = null;
        }
    }
}
