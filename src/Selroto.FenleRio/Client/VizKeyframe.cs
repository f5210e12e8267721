using System;
using System.Globalization;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio.Client
{
    /// <summary>
    /// Keyframe parsed from the engine's text reply for one keyframe id.
    /// </summary>
    public class VizKeyframe : Keyframe
    {
        /// <summary>
        /// Returned for every reply that does not match; callers compare against this instance.
        /// </summary>
        public static readonly VizKeyframe Empty = new VizKeyframe();

        internal static readonly char[] SingleSpaceArray = new[] { ' ' };
    
        /// <summary>
        /// Example: 
        /// KEYFRAME {KeyframeEvent_1} 101.0 IN BEGIN
        /// KEYFRAME {KeyframeEvent_2} 179.0 OUT END
        /// or, with the event kind after KEYFRAME (EVENT or CKeyframeEvent):
        /// KEYFRAME EVENT {KeyframeEvent_1} 101.0 IN BEGIN
        /// </summary>
        /// <see cref="KeyframeEvent.cpp">Format description in <code>CKeyframeEvent::QueryValue(...)</code></see>
        public static VizKeyframe Parse(string text)
        {
            VizKeyframe keyframe = Empty;
            var tokens = text.Split(SingleSpaceArray, StringSplitOptions.RemoveEmptyEntries);
            // The name comes after the event kind when there is one, else right after KEYFRAME;
            // name, time, type and direction must all be there.
            var first = tokens.Length > 1 && ("CKeyframeEvent".Equals(tokens[1]) || "EVENT".Equals(tokens[1])) ? 2 : 1;
            if(first + 3 < tokens.Length
                && "KEYFRAME".Equals(tokens[0]))
            {
                keyframe = new VizKeyframe();
                // The name token is stripped of its braces, so the name itself must not contain
                // spaces.
                keyframe.Name = tokens[first].Trim(new[] { '{', '}' });
                keyframe.Time = double.Parse(tokens[first + 1], CultureInfo.InvariantCulture);
                // Type and direction are lowercased so comparisons do not depend on the engine's
                // casing.
                keyframe.Type = tokens[first + 2].ToLower();
                keyframe.Direction = tokens[first + 3].ToLower();
            }
            return keyframe;
        }
        public override string ToString()
        {
            return Name + ", " + Type + ", " + Time.ToString();
        }        
    }


}
