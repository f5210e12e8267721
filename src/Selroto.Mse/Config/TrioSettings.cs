/*
 * Exposes the settings found under one server path as read-only properties, backed by a
 * TrioSettingsModel that each Load creates afresh. Load must run before any property is read,
 * because the model and the restrictions object are null until then. Change notifications from the
 * model are re-raised under the same names. Every notification from the restrictions object
 * becomes an IsComplete notification.
 */
using Selroto.Collections;
using Selroto.Mse.Config.Model;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Config
{
    public class TrioSettings : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// Replaced on each call to Load, so the properties below always read from the most
        /// recently loaded model.
        /// </summary>
        private TrioSettingsModel model;

        #endregion

        #region Properties

        #region Model-bound properties

        public bool EnablePreviewServer
        {
            get { return model.EnablePreviewServer; }
        }

        public bool AutoFollowEnabled
        {
            get { return model.AutoFollowEnabled; }
        }

        public int AutoFollowSize
        {
            get { return model.AutoFollowSize; } 
        }

        public bool NumericalCallupMode
        {
            get { return model.NumericalCallupMode; }
        }

        public bool ReloadPageOnServerChange
        {
            get { return model.ReloadPageOnServerChange; }
        }

        public bool IsComplete
        {
            get
            {
                // Both parts must report completion. For example, with the model complete but the
                // restrictions not yet, this is false; once the restrictions raise a change,
                // UserRestrictionsPropertyChanged re-raises IsComplete and readers see true.
                return model.IsComplete &&
                       UserRestrictions.IsComplete;
            }
        }

        #endregion

        #region Model-less properties
        
        public UserRestrictions UserRestrictions { get; private set; }

        internal TraceSettings TraceSettings { get; private set; }
        
        public string LastVizEngineArchiveLocation
        {
            get { return model.LastVizEngineArchiveLocation; }
            // The value is written into the bound model, and any notification the model raises for
            // it is forwarded by SettingsModelPropertyChanged.
            set { model.LastVizEngineArchiveLocation = value; }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// The handler is attached before mse.Load, so notifications raised while the model loads
        /// are already forwarded. Restrictions are read from path plus /restrictions and tracing
        /// from path plus /tracing. Calling Load again replaces the model, the restrictions and the
        /// trace settings.
        /// </summary>
        public void Load(MseConnection mse, string path)
        {
            model = new TrioSettingsModel();
            model.PropertyChanged += SettingsModelPropertyChanged;
            mse.Load(model, path, true);

            UserRestrictions = new UserRestrictions(mse, path + "/restrictions");
            // The restrictions may complete after the model, so their IsComplete changes are
            // passed on too; with a synchronous connection they are complete already.
            UserRestrictions.PropertyChanged += UserRestrictionsPropertyChanged;
            // Listeners get the combined state right away, even if neither source raises another
            // change later.
            FirePropertyChanged("IsComplete");
            TraceSettings = new TraceSettings(mse, path + "/tracing");
        }

        private void SettingsModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The name is passed on unchanged, which works because this class exposes the same
            // property names as the model.
            FirePropertyChanged(propertyChangedEventArgs.PropertyName);
        }

        private void UserRestrictionsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The name in the event is ignored. A change to TakeOut or any other restriction
            // property is also reported here as IsComplete.
            FirePropertyChanged("IsComplete");
        }

        #endregion
    }
}
