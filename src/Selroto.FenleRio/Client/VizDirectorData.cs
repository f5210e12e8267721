using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Converters.Vdom;
using Selroto.FenleRio.Client.Parsers;

namespace Selroto.FenleRio.Client
{
    /// <summary>
    /// Director of a graphics template, built from the engine's director query reply.
    /// </summary>
    public class VizDirectorData : Director
    {
        public int Number { get; private set; }

        public long Id { get; private set; }

        /// <summary>
        /// Only the ids are kept from parsing; the keyframes themselves are fetched by
        /// LoadKeyframes.
        /// </summary>
        private IList<long> KeyframeIds { get; set; }

        /// <summary>
        /// Parse director data from vizengine's query path director function
        /// </summary>
        /// Referenced in video resource manager to get all duration data for clips in a full project
        /// <param name="data">Received string between the "{}" brackets</param>
        /// <returns>An instance of VizDirectorData</returns>
        /// <example>
        /// DIRECTOR 0 "Director 1" #101 { 0.0 157680000.0 4 } { #101 0.0 0 0 #100 100.0 0 0 #102 1.7976931348623157E+308 0 0 }
        /// </example>
        public static IEnumerable<VizDirectorData> ParseDirectors(string data)
        {
            if (string.IsNullOrEmpty(data))
                yield break;
            // Directors that fail the header checks come back as null and are dropped.
            foreach (var director in BracketParser.GetTokens(data).Select(ParseDirector).Where(director => director != null))
                yield return director;
        }

        public void LoadKeyframes(VizCommander commander)
        {
            // Blocks on one engine round trip per keyframe id, and drops replies that do not parse
            // as keyframes.
            Keyframes = KeyframeIds.Select(id => VizKeyframe.Parse(commander.GetRawData(id).Result)).Where(keyframe => keyframe != VizKeyframe.Empty).ToList<Keyframe>();
        }

        public bool HasNamedKeyframe(string keyframeName)
        {
            // Case-insensitive, and false while keyframes are not loaded yet.
            return !string.IsNullOrEmpty(keyframeName) && Keyframes != null && Keyframes.Any(keyframe => keyframeName.Equals(keyframe.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        private static VizDirectorData ParseDirector(string data)
        {
            var info = data.Trim().Split(VizKeyframe.SingleSpaceArray);
            // At least six space-separated tokens are required before the indexed reads below.
            if (5 >= info.Length) return null;
            if ( !("DIRECTOR".Equals(info[0])) ) return null;

            // Empty brackets are kept so the two groups stay in position: the first is the
            // duration, the second the keyframe list.
            var bracketGroups = BracketParser.GetTokens(data, '{', '}', false);
            var def = bracketGroups.First();
            var keyframeString = bracketGroups.Skip(1).First();

            // The name is the text between the quotes, whatever words it holds; the id follows it.
            var nameStart = data.IndexOf('"') + 1;
            var nameEnd = data.IndexOf('"', nameStart);
            var afterName = data.Substring(nameEnd + 1).Trim().Split(VizKeyframe.SingleSpaceArray);
            var director = new VizDirectorData
            {
                Number = int.Parse(info[1]),
                Name = data.Substring(nameStart, nameEnd - nameStart),
                Id = long.Parse(afterName[0].TrimStart(new[] { '#' })),
                Duration = ParseDuration(def),
                KeyframeIds = ParseKeyFrames(keyframeString),
            };

            return director;
        }

        /// <summary>
        /// Parse and extract the duration
        /// </summary>
        /// <param name="durationString">The string between the first set of "{}" brackets in the director string.
        /// in example 1: "0.0 157680000.0 4"</param>
        /// <example>Example of a director string containing a duration:
        /// 1: DIRECTOR 0 "Director 1" #101 { 0.0 157680000.0 4 } { #101 0.0 0 0 #103 3153600000.0 0 0 #100 100.0 0 0 #102 315360000.0 0 0 }
        /// 2: DIRECTOR 0 "Director 1" #101 { 3.0 13.0 2 } { #101 0.0 0 0 #102 100.0 0 0 }
        /// 3: DIRECTOR 0 "Director 1" #101 { 0 0 4 } { #101 0.0 0 0 #100 0.0 0 0 #102 0.0 0 0 } </example>
        /// <returns>TimeSpan of the specified duration</returns>
        private static TimeSpan ParseDuration(string durationString)
        {
            try
            {   // There can be leading and trailing whitespace, that don't seem trivial to regex away: Trim it
                durationString = durationString.Trim();
                if (string.IsNullOrEmpty(durationString))
                    return TimeSpan.Zero;
                var durationNumbers = durationString.Split(VizKeyframe.SingleSpaceArray, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToList();
                // Start and end come first; the frame count that follows (as in "0.0 157680000.0 4")
                // is not needed here.
                if (2 > durationNumbers.Count)
                {
                    AppLog.Error("VizDirectorData.ParseDuration: Unable to parse duration from string: " + durationString);
                    return TimeSpan.Zero;
                }
                // durations is in the format: "start in ms" "end in ms duration in frames (repeated until the next director in the template)
                return TimeSpan.FromSeconds(durationNumbers[1] - durationNumbers[0]);
            }
            catch (OverflowException)
            {
                AppLog.Warning("VizDirectorData.ParseDuration: Duration is overflowing Timespan, using Timespan.MaxValue");
                // Values beyond the TimeSpan range map to MaxValue instead of failing the
                // director.
                return TimeSpan.MaxValue;
            }
            catch (Exception ex)
            {
                AppLog.Exception(ex);
                // Any other parse failure gives a zero duration, and the director is still
                // returned.
                return TimeSpan.Zero;
            }
        }
        private static IList<long> ParseKeyFrames(string keyframesString)
        {
            var keyFrames = keyframesString.Split(VizKeyframe.SingleSpaceArray, StringSplitOptions.RemoveEmptyEntries);
            var idList = new List<long>();                
            // Four parameters are used for each keyframe: the "#"-prefixed keyframeId, relative keyframe point and two unknown parameters.
            for (var i = 0; i < keyFrames.Length; i += 4)
            {
                var keyFrameId = long.Parse(keyFrames[i].TrimStart('#'));
                idList.Add(keyFrameId);
            }
            return idList;
        }
    }
}
