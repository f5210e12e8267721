using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Selroto.VideoTimeline.Controls.Wpf.Timeline;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// An overlay on the video timeline: which data element it shows (Id), the track (layer) it
    /// sits on, and when it starts and how long it lasts. The collision flags are set by the
    /// track layout; the preview properties by the preview overlay manager.
    /// </summary>
    public class SecondaryEventItem : INotifyPropertyChanged, ITimelineItem
    {
        private string id;
        private string trackName;
        private string description;
        private TimeSpan startTime;
        private TimeSpan duration;
        private bool isIntersecting;
        private bool isExcluded;
        private bool isNeighbor;
        private bool isSelected;
        private string previewErrorMessage;
        private PreviewImageSet previewImageSet;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by <see cref="OnManipulationEnded"/> after the user moved or resized the item.
        /// </summary>
        public event EventHandler<ManipulationEndedEventArgs> ManipulationEnded;

        public string Id
        {
            get { return id; }
            set { Set(ref id, value); }
        }

        public string TrackName
        {
            get { return trackName; }
            set { Set(ref trackName, value); }
        }

        public string Description
        {
            get { return description; }
            set { Set(ref description, value); }
        }

        public TimeSpan StartTime
        {
            get { return startTime; }
            set
            {
                if (Set(ref startTime, value))
                {
                    OnPropertyChanged("EndTime");
                }
            }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                if (Set(ref duration, value))
                {
                    OnPropertyChanged("EndTime");
                }
            }
        }

        public TimeSpan EndTime
        {
            get { return startTime + duration; }
        }

        public bool IsIntersecting
        {
            get { return isIntersecting; }
            set { Set(ref isIntersecting, value); }
        }

        public bool IsExcluded
        {
            get { return isExcluded; }
            set { Set(ref isExcluded, value); }
        }

        public bool IsNeighbor
        {
            get { return isNeighbor; }
            set { Set(ref isNeighbor, value); }
        }

        /// <summary>
        /// Bound to the selection of the item's container on the timeline.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { Set(ref isSelected, value); }
        }

        /// <summary>
        /// Null or empty when the preview is fine.
        /// </summary>
        public string PreviewErrorMessage
        {
            get { return previewErrorMessage; }
            set
            {
                if (Set(ref previewErrorMessage, value))
                {
                    OnPropertyChanged("HasPreviewError");
                }
            }
        }

        public bool HasPreviewError
        {
            get { return !string.IsNullOrEmpty(previewErrorMessage); }
        }

        public PreviewImageSet PreviewImageSet
        {
            get { return previewImageSet; }
            set { Set(ref previewImageSet, value); }
        }

        public void OnManipulationEnded(TimeSpan oldStartTime, TimeSpan oldDuration)
        {
            var handler = ManipulationEnded;
            if (handler != null)
            {
                handler(this, new ManipulationEndedEventArgs(oldDuration));
            }
        }

        /// <summary>
        /// Called when the item is discarded; subclasses drop their links to outside objects here.
        /// </summary>
        public virtual void UnInit()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
