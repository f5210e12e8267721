/*
 * Wraps the trace-settings bindings object that the MSE connection returns for a VDOM path and
 * re-raises its changes as this object's own PropertyChanged events. Of the bindings' own property
 * changes, only IsComplete is passed on. Each added, replaced or removed entry in the
 * enabled-flags collection raises PropertyChanged named after that entry's key, and a reset raises
 * one event for each key still present. SetEnabledOnTraceSource reads the flag text stored under a
 * source's name and switches that source fully on or off.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using Selroto.Mse.Config.Model;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Config
{
    /// <summary>
    /// State of the current MSE trace settings configuration.
    /// </summary>
    public class TraceSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on the <see cref="TraceSettings"/> object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly TraceSettingsBindings bindings;

        /// <summary>
        /// Sets up state object for trace configuration.
        /// </summary>
        /// <param name="mseConnection">Connection to MSE.</param>
        /// <param name="vdomPath">VDOM path holding the configuration.</param>
        public TraceSettings(MseConnection mseConnection, string vdomPath)
        {
            if (mseConnection == null)
            {
                throw new ArgumentNullException("mseConnection");
            }
            if (string.IsNullOrEmpty(vdomPath))
            {
                throw new ArgumentNullException("vdomPath");
            }

            // Both handlers are attached once, after the arguments are checked, so no events reach
            // this object if construction throws.
            bindings = mseConnection.GetOrCreateObject<TraceSettingsBindings>(vdomPath);
            bindings.PropertyChanged += BindingsOnPropertyChanged;
            bindings.EnabledFlags.CollectionChanged += EnabledFlagsOnCollectionChanged;

        }

        /// <summary>
        /// Whether the trace configuration is complete.
        /// </summary>
        public bool IsComplete
        {
            get { return bindings.IsComplete; }
        }

        /// <summary>
        /// Sets the flag for whether the specific source should have trace enabled on it.
        /// </summary>
        /// <param name="source">Source to enable or disable.</param>
        public void SetEnabledOnTraceSource(TraceSource source)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            if (string.IsNullOrEmpty(source.Name)) { throw new ArgumentException("The trace source must have a name.", "source"); }

            string enabledFlagText;
            // With no flag stored under the source's name, the switch keeps whatever level it
            // already had.
            if (!bindings.EnabledFlags.TryGetValue(source.Name, out enabledFlagText))
            {
                return;
            }

            bool isEnabled;
            // bool.TryParse ignores case, so "True" or "false" parse, while text such as "yes" or
            // "1" fails and leaves the switch unchanged.
            if (!bool.TryParse(enabledFlagText, out isEnabled))
            {
                return;
            }

            // Only two levels are ever set: "true" gives Verbose, which lets every event through,
            // and "false" gives Off.
            source.Switch.Level = isEnabled ? SourceLevels.Verbose : SourceLevels.Off;
        }

        private void BindingsOnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Every other property name coming from the bindings is dropped here.
            if (eventArgs.PropertyName.Equals(@"IsComplete"))
            {
                FirePropertyChanged(eventArgs.PropertyName);
            }
        }

        private void EnabledFlagsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach(object newItem in eventArgs.NewItems)
                    {
                        // Items are cast to string pairs, so the collection must hold
                        // KeyValuePair<string, string>; the key, a trace source name, becomes the
                        // property name in the event.
                        var item = (System.Collections.Generic.KeyValuePair<string, string>)newItem;
                        FirePropertyChanged(item.Key);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in eventArgs.OldItems)
                    {
                        var item = (System.Collections.Generic.KeyValuePair<string, string>)oldItem;
                        FirePropertyChanged(item.Key);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset carries no item lists, so the keys present after the reset are
                    // announced instead; keys the reset removed raise no event.
                    foreach (var key in bindings.EnabledFlags.Keys)
                    {
                        FirePropertyChanged(key);
                    }
                    break;
            }
        }

        private void FirePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
