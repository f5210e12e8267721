/*
 * Holds one monitored host's show, state, profile and last-read path as properties bound to XML
 * attributes and text, raising change notices through Set. Writing the public LastReadPath also
 * stamps LastReadUpdatedTimestamp with the current UTC time. The bound text instead goes through
 * LastReadPathInternal, which leaves the stamp as read.
 */
using System;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using System.Globalization;

namespace Selroto.Trio.Core.TrioMonitor
{
    #region xml binding - do not change these names and structures
    public class TrioMonitorModel : NotifyPropertyChangedBase, ICompletable
    {
        [BindName]
        public string HostName { get; set; }
        
        private string show;
        [BindAttribute("show")]
        public string ShowDescription
        {
            get { return show; }
            set { Set(ref show, value); }
        }

        private string state;
        [BindAttribute("state")]
        public string State
        {
            get { return state; }
            set { Set(ref state, value); }
        }

        public string LastReadPath
        {
            get { return LastReadPathInternal; }
            set
            {
                LastReadPathInternal = value;
                // The round-trip "o" format with invariant culture keeps the stamp parseable no
                // matter what the machine's locale is.
                LastReadUpdatedTimestamp = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            }
        }

        private string lastReadUpdatedTimestamp;
        [BindAttribute("updated", SubPath = "read/path")]
        public string LastReadUpdatedTimestamp
        {
            get { return lastReadUpdatedTimestamp; }
            set { Set(ref lastReadUpdatedTimestamp, value); }
        }

        private string lastReadPath;
        [BindText(SubPath = "read/path")]
        internal string LastReadPathInternal
        {
            get { return lastReadPath; }
            set
            {
                Set(ref lastReadPath, value);
                // The public LastReadPath reads this same field, so it needs its own notice or
                // listeners bound to it would keep showing the old path.
                FirePropertyChanged("LastReadPath");
            }
        }

        private string profile;
        [BindAttribute("profile")]
        public string Profile
        {
            get { return profile; }
            set { Set(ref profile, value); }
        }

        private bool isComplete;
        /// <summary>
        /// Not XML-bound; this is the completion flag required by ICompletable.
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
            set { Set(ref isComplete, value); }
        }
    }
    #endregion
}
