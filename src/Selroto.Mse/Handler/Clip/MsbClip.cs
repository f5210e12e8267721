/*
 * Exposes a clip model as a read-only IClipInfo. Each property reads straight from the wrapped
 * MsbClipModel, and the model's PropertyChanged events are re-raised on this object.
 */
namespace Selroto.Mse.Handler.Clip
{
    using System.ComponentModel;

    using Selroto.Collections;
    using Selroto.Mse.Handler.Clip.Model;

    public class MsbClip : NotifyPropertyChangedBase, IClipInfo
    {
        /// <summary>
        /// The model is also exposed through ClipModel. MsbClips uses it to find this wrapper again
        /// when the model is removed.
        /// </summary>
        private readonly MsbClipModel clip;

        internal MsbClip(MsbClipModel clip)
        {
            this.clip = clip;

            this.clip.PropertyChanged += this.ClipPropertyChanged;
        }

        public string ClipName
        {
            get { return this.clip.Clip; }
        }

        public string Format
        {
            get { return this.clip.Format; }
        }

        public string Size
        {
            get { return this.clip.Size; }
        }

        public string Path
        {
            get { return this.clip.Path; }
        }

        public string Duration
        {
            get { return this.clip.Duration; }
        }

        internal MsbClipModel ClipModel
        {
            get { return this.clip; }
        }

        private void ClipPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            // Only "Clip" is renamed, to "ClipName". Every other name passes through unchanged,
            // including names like Start or MarkIn that have no property on this wrapper.
            switch (e.PropertyName)
            {
                case "Clip":
                    propertyName = "ClipName";
                    break;
            }

            this.FirePropertyChanged(propertyName);
        }
    }
}
