/*
 * Holds one clip's attributes as raw strings filled in by the XML binding layer. Duration comes
 * from an attribute, Path comes from a BindPath binding, and every other value comes from the text
 * of a named child element. Each setter passes its property name to Set. MsbClip listens for
 * changes and re-raises them under its own property names.
 */
namespace Selroto.Mse.Handler.Clip.Model
{
    using Selroto.Collections;
    using Selroto.Mse.MseClient.XmlBindings;

    public class MsbClipModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// No value is parsed here: durations, sizes, times and rates all stay as the text the
        /// binding delivered.
        /// </summary>
        private string duration;
        private string clip;
        private string format;
        private string size;
        private string residentSize;
        private string start;
        private string end;
        private string markIn;
        private string markOut;
        private string rate;
        private string lastmod;
        private string clipType;
        private string path;

        /// <summary>
        /// Bind reads an attribute of the clip node, unlike the BindText child-element bindings on
        /// the other properties.
        /// </summary>
        [Bind("duration")]
        public string Duration
        {
            get { return this.duration; }
            set { this.Set(ref this.duration, value, "Duration"); }
        }

        /// <summary>
        /// The child element is "name" but the property is Clip, so MsbClip renames the "Clip"
        /// change to "ClipName".
        /// </summary>
        [BindText(SubPath = "name")]
        public string Clip
        {
            get { return this.clip; }
            set { this.Set(ref this.clip, value, "Clip"); }
        }

        [BindText(SubPath = "format")]
        public string Format
        {
            get { return this.format; }
            set { this.Set(ref this.format, value, "Format"); }
        }

        [BindText(SubPath = "size")]
        public string Size
        {
            get { return this.size; }
            set { this.Set(ref this.size, value, "Size"); }
        }

        /// <summary>
        /// Child element names use underscores (resident_size, mark_in, mark_out) while the
        /// properties use Pascal case.
        /// </summary>
        [BindText(SubPath = "resident_size")]
        public string ResidentSize
        {
            get { return this.residentSize; }
            set { this.Set(ref this.residentSize, value, "ResidentSize"); }
        }

        [BindText(SubPath = "start")]
        public string Start
        {
            get { return this.start; }
            set { this.Set(ref this.start, value, "Start"); }
        }

        [BindText(SubPath = "end")]
        public string End
        {
            get { return this.end; }
            set { this.Set(ref this.end, value, "End"); }
        }

        [BindText(SubPath = "mark_in")]
        public string MarkIn
        {
            get { return this.markIn; }
            set { this.Set(ref this.markIn, value, "MarkIn"); }
        }

        [BindText(SubPath = "mark_out")]
        public string MarkOut
        {
            get { return this.markOut; }
            set { this.Set(ref this.markOut, value, "MarkOut"); }
        }

        [BindText(SubPath = "rate")]
        public string Rate
        {
            get { return this.rate; }
            set { this.Set(ref this.rate, value, "Rate"); }
        }

        [BindText(SubPath = "lastmod")]
        public string Lastmod
        {
            get { return this.lastmod; }
            set { this.Set(ref this.lastmod, value, "Lastmod"); }
        }

        [BindText(SubPath = "cliptype")]
        public string ClipType
        {
            get { return this.clipType; }
            set { this.Set(ref this.clipType, value, "ClipType"); }
        }

        /// <summary>
        /// Bound with BindPath rather than to attribute or child text. MsbClip exposes this value
        /// unchanged as its own Path.
        /// </summary>
        [BindPath]
        public string Path
        {
            get { return this.path; }
            set { this.Set(ref this.path, value, "Path"); }
        }
    }
}
