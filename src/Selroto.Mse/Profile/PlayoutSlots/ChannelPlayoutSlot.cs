/*
 * Describes one channel's playout slot and the element armed on it, with all details except Name
 * read as text from the "armed/..." sub paths. Every setter routes through Set with Member naming
 * the property, and Available and Loaded have internal setters, so only this assembly, such as its
 * binding code, can write them.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.PlayoutSlots
{
    public class ChannelPlayoutSlot : NotifyPropertyChangedBase
    {
        private string elementPath;
        private string duration;
        private string description;
        private string name;
        private double available;
        private double loaded;

        [BindName]
        public string Name
        {
            get { return name; }
            set { Set(ref name, value, Member(() => Name)); }
        }

        /// <summary>
        /// The armed element's path; PlayoutSlots.ClearElement compares it to find the channels to
        /// clear.
        /// </summary>
        [BindText(SubPath = "armed/ref")]
        public string ElementPath
        {
            get { return elementPath; }
            set { Set(ref elementPath, value, Member(() => ElementPath)); }
        }

        [BindText(SubPath = "armed/description")]
        public string Description
        {
            get { return description; }
            set { Set(ref description, value, Member(() => Description)); }
        }

        /// <summary>
        /// Kept as the raw bound string with no conversion to a time value.
        /// </summary>
        [BindText(SubPath = "armed/duration")]
        public string Duration
        {
            get { return duration; }
            set { Set(ref duration, value, Member(() => Duration)); }
        }

        /// <summary>
        /// Typed as double, so the bound text must be convertible to a number.
        /// </summary>
        [BindText(SubPath = "armed/available")]
        public double Available
        {
            get { return available; }
            internal set { Set(ref available, value, Member(() => Available)); }
        }

        [BindText(SubPath = "armed/loaded")]
        public double Loaded
        {
            get { return loaded; }
            internal set { Set(ref loaded, value, Member(() => Loaded)); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
