/*
 * Holds one audio track's id, label and language, which are fixed at construction, plus an
 * IsEnabled flag that can change. The base OnIsEnabledChanged raises PropertyChanged for
 * "IsEnabled".
 */
using System.ComponentModel;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// An audio track offered for selection; setting IsEnabled to a new value calls
    /// OnIsEnabledChanged, which subclasses override to apply it.
    /// </summary>
    public class AudioTrackViewModel : INotifyPropertyChanged
    {
        private readonly string id;
        private readonly string label;
        private readonly string language;
        private bool isEnabled;

        public AudioTrackViewModel(string id, string label, string language, bool isEnabled)
        {
            this.id = id;
            this.label = label;
            this.language = language;
            this.isEnabled = isEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id
        {
            get { return id; }
        }

        public string Label
        {
            get { return label; }
        }

        public string Language
        {
            get { return language; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Setting the same value returns early, so neither OnIsEnabledChanged nor
                // PropertyChanged runs.
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                OnIsEnabledChanged();
            }
        }

        /// <summary>
        /// An override that does not call the base stops PropertyChanged from being raised for
        /// IsEnabled.
        /// </summary>
        protected virtual void OnIsEnabledChanged()
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot make the call throw.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("IsEnabled"));
            }
        }
    }
}
