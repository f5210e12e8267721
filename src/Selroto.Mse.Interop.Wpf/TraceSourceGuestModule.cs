/*
 * Gives the COM host a named trace source whose level is driven by VDOM trace settings. Initialize
 * must be called once, first, and creates the source switched off. SetSettingsPath then attaches
 * the settings and applies them whenever they become complete or report a change under this
 * source's id. Id, the display name, the enabled state, equality and hashing all read the source,
 * so they throw before initialization.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media;

using Selroto.Mse.Config;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("EB27C31D-C1DA-4CDF-AF9C-37390DC81F5E")]
    public class TraceSourceGuestModule : MseGuestModuleBase, ITraceSource
    {
        private TraceSettings settings;


        public TraceSource Source { get; private set; }


        public string Id
        {
            get
            {
                ThrowIfNotInitialized();
                return Source.Name;
            }
        }


        public string UserFriendlyName
        {
            get
            {
                ThrowIfNotInitialized();
                return Source.Switch.DisplayName;
            }
        }


        public bool Enabled
        {
            get
            {
                ThrowIfNotInitialized();
                // Any level other than Off counts as enabled.
                return Source.Switch.Level != SourceLevels.Off;
            }
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Equality is by source id, and only for the same runtime type.
            return obj.GetType() == GetType() && Id.Equals(((TraceSourceGuestModule)obj).Id);
        }


        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }


        public void Initialize(string id, string userFriendlyName)
        {
            if (Source != null)
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "This TraceSourceGuestModule {0} [{1}] has already been initialized.",
                        Id,
                        UserFriendlyName));
            // Starts with the switch at Off, so nothing is traced until the settings enable it.
            Source = new TraceSource(id) {Switch = new SourceSwitch(userFriendlyName) {Level = SourceLevels.Off}};
        }


        public void SetSettingsPath(string vdomPath)
        {
            if (string.IsNullOrEmpty(vdomPath))
                throw new ArgumentNullException("vdomPath");
            // Applies the settings at once if they are already complete; otherwise the IsComplete
            // notification does it.
            settings = new TraceSettings(Mse, vdomPath);
            settings.PropertyChanged += SettingsOnPropertyChanged;
            UpdateTracerSetting();
        }


        protected override Visual CreateVisual()
        {
            throw new NotImplementedException();
        }


        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Settings has a HUGE problem: it exposes new properties in a haphazard way. 
            if (eventArgs.PropertyName.Equals("IsComplete") || eventArgs.PropertyName.Equals(Id))
                UpdateTracerSetting();
        }


        private void UpdateTracerSetting()
        {
            // Settings are applied only after loading completes; earlier notifications leave the
            // source as it is.
            if (settings.IsComplete)
                settings.SetEnabledOnTraceSource(Source);
        }


        private void ThrowIfNotInitialized()
        {
            if (Source == null)
                throw new InvalidOperationException("This TraceSourceGuestModule hasn't been initialized.");
        }
    }
}
