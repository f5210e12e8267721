/*
 * Parses newline-separated tabfield descriptions into RawTabfield records, one colon-separated
 * line per field. ParseTabfields trims the whole input and each line, passes each line to
 * ParseTabfield and drops the lines that give null. Neither parser fills DefaultValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.FenleRio.Internal
{
    public class RawTabfield
    {
        public string Key { get; set; }
        public string Location { get; set; }
        public string Type { get; set; }
        public string Minimum { get; set; }
        public string Maximum { get; set; }
        public string MaxChar { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }

        public static IList<RawTabfield> ParseTabfields(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // Trimming each line also removes a trailing '\r', so CRLF input parses the same as
            // LF. Null or empty input gives null, not an empty list.
            return (from tabfield in input.Trim().Split('\n')
                   select ParseTabfield(tabfield.Trim()) into parsed 
                   where parsed != null
                   select parsed).ToList();
        }

        public static RawTabfield ParseTabfield(string input)
        {
            RawTabfield parsedTabfield = new RawTabfield();
            string[] parsedElements = input.Split(':');
            // Seven parts are needed and any beyond the seventh are ignored.
            // "k:loc:t:0:10:20:text" fills all seven properties, while a description that contains
            // ':' keeps only the text before that colon.
            if (parsedElements.Length < 7)
            {
                return null;
            }
            parsedTabfield.Key = parsedElements[0];
            parsedTabfield.Location = parsedElements[1];
            parsedTabfield.Type = parsedElements[2];
            parsedTabfield.Minimum = parsedElements[3];
            parsedTabfield.Maximum = parsedElements[4];
            parsedTabfield.MaxChar = parsedElements[5];
            parsedTabfield.Description = parsedElements[6];
            return parsedTabfield;
        }
    }
}
