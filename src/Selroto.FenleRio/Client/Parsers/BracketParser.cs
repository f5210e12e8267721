using System.Collections.Generic;
using System.Linq;

namespace Selroto.FenleRio.Client.Parsers
{
    /// <summary>
    /// Parser for tokens recieved from the vizEngine that are structured 
    /// in the following format: {some_content { other_content {thirdlevel_content} } }.
    /// </summary>
    public class BracketParser
    {
        
        /// <summary>
        /// Parse vizEngine received data on the standard "{}" text format,
        /// with support for a custom start and end search character. 
        /// Also supports nested tokens and specifing the match level, if 0
        /// one would get eg: "{first} {second with {third} inside the brackets }".
        /// </summary>
        /// <param name="text">Text to parse, received from vizEngine</param>
        /// <param name="startChar">Character to start parsing on.</param>
        /// <param name="endChar">Character to end parsing on.</param>
        /// <param name="skipEmpty">Set to false to grab empty brackets</param>
        /// <returns>The items between the character parameters</returns>
        public static IEnumerable<string> GetTokens(string text, char startChar = '{', char endChar = '}', bool skipEmpty = true, int matchLevel = 0)
        {
            // Depth counter: a token opens and closes when the depth equals matchLevel, so deeper
            // brackets stay inside its text.
            var level = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (startChar == text[i])
                {
                    if (matchLevel == level)
                        start = i;
                    // An unmatched closing bracket drives the depth below zero, so the tokens that
                    // follow at that level are not reported.
                    level++;
                }
                else if (endChar == text[i])
                {
                    level--;
                    if (matchLevel == level)
                    {
                                var length = i - start + 1;
                                // Length includes both brackets, so 2 means "{}"; those are
                                // dropped unless skipEmpty is false.
                                if (!skipEmpty || 2 < length)
                                    {
                                        // The returned text excludes the enclosing brackets
                                        // themselves.
                                        yield return text.Substring(start + 1, length - 2);
                                    }
                            }
                }
            }
        }
    }
}
