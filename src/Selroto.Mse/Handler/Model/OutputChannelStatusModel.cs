/*
 * Status of one output channel, bound from child elements. It covers the clip name, description,
 * status, location, frame rate, end times and the description of the pending item. Framerate is
 * the only numeric value and is kept away from zero with a default of 25. IsComplete is set from
 * outside through ICompletable.
 */
namespace Selroto.Mse.Handler.Model
{
    using System.ComponentModel;

    using Selroto.Collections;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.XmlBindings;

    public class OutputChannelStatusModel : NotifyPropertyChangedBase, ICompletable
    {
        private string clipName;
        private string status;
        private bool isComplete;
        private string location;
        private string end;
        private string pendingDescription;
        private string description;
        private string fallbackEnd;
        /// <summary>
        /// Reads 25 until a frame rate is bound.
        /// </summary>
        private double framerate = 25;

        /// <summary>
        /// Unlike the other properties, Name is an auto-property and raises no change notification.
        /// </summary>
        [BindName]
        public string Name { get; set; }

        [BindText(SubPath = "clipname")]
        public string ClipName
        {
            get { return this.clipName; }
            set { this.Set(ref this.clipName, value, "ClipName"); }
        }

        [BindText(SubPath = "description")]
        public string Description
        {
            get { return this.description; }
            set { this.Set(ref this.description, value, "Description"); }
        }

        [BindText(SubPath = "status")]
        public string Status
        {
            get { return this.status; }
            set { this.Set(ref this.status, value, "Status"); }
        }

        [BindText(SubPath = "location")]
        public string Location
        {
            get { return this.location; }
            set { this.Set(ref this.location, value, "Location"); }
        }
        
        [BindText(SubPath = "framerate")]
        public double Framerate
        {
            get
            {
                return this.framerate;
            }

            set
            {
                // A bound 0 becomes 25.0, so Framerate never reads 0; any other value, negative
                // ones included, is kept. The change is raised on every assignment.
                if (value == 0.0)
                {
                    value = 25.0;
                }

                this.framerate = value;
                this.FirePropertyChanged("Framerate");
            }
        }

        [BindText(SubPath = "end")]
        public string End
        {
            get { return this.end; }
            set { this.Set(ref this.end, value, "End"); }
        }

        [BindText(SubPath = "fallback_end")]
        public string FallbackEnd
        {
            get { return this.fallbackEnd; }
            set { this.Set(ref this.fallbackEnd, value, "FallbackEnd"); }
        }

        /// <summary>
        /// The SubPath reaches into the nested pending element rather than a direct child.
        /// </summary>
        [BindText(SubPath = "pending/description")]
        public string PendingDescription
        {
            get { return this.pendingDescription; }
            set { this.Set(ref this.pendingDescription, value, "PendingDescription"); }
        }

        public bool IsComplete
        {
            get
            {
                return this.isComplete;
            }

            set
            {
                this.Set(ref this.isComplete, value, "IsComplete");
            }
        }
    }
}
