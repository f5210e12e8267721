/*
 * Holds a string-to-string map of enabled trace flags plus a completion flag that notifies
 * listeners when it is set.
 */
using System;
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Utilities;

namespace Selroto.Mse.Config.Model
{
    internal class TraceSettingsBindings : ICompletable, INotifyPropertyChanged
    {
        private bool isComplete;

        public TraceSettingsBindings()
        {
            // Created once here, and the private setter keeps every binding on this same instance.
            this.EnabledFlags = new ObservableDictionary<string, string>();
        }

        #region ICompletable

        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                this.isComplete = value;
                // Raises the event on every assignment, even when the value is unchanged.
                this.OnPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies "IsComplete" when this is called from that setter.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            // Skips raising the event when no handler is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        [BindChildren]
        public ObservableDictionary<string, string> EnabledFlags { get; private set; }
    }
}
