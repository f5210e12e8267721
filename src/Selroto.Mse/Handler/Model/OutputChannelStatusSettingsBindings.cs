/*
 * Holds two integer settings, a drift check period and a tolerated drift, each mapped by a
 * BindText attribute to an XML sub-path. Every setter stores the value and then raises
 * PropertyChanged, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Handler.Model
{
    internal class OutputChannelStatusSettingsBindings : INotifyPropertyChanged
    {
        private int driftCheckPeriod;
        private int toleratedDrift;

        public event PropertyChangedEventHandler PropertyChanged;

        [BindText(SubPath = "drift_check_period")]
        internal int DriftCheckPeriod
        {
            get { return driftCheckPeriod; }
            set
            {
                driftCheckPeriod = value;
                FirePropertyChanged();
            }
        }

        [BindText(SubPath = "tolerated_drift")]
        internal int ToleratedDrift
        {
            get { return toleratedDrift; }
            set
            {
                toleratedDrift = value;
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a DriftCheckPeriod assignment
        /// reports "DriftCheckPeriod".
        /// </summary>
        private void FirePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local keeps the null check and the invoke on the same
            // instance if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
