/*
 * Turns a nested-brace listing into a tree of VizDetail nodes: ParseText reads an entry's own path
 * and its trailing flag or timestamp, then recurses into each top-level brace group for the
 * children.
 */
using System;
using System.Collections.Generic;
using Selroto.Utilities.Logging;
using Selroto.FenleRio.Interfaces;
using Selroto.FenleRio.Client.Parsers;

namespace Selroto.FenleRio.Client
{
    public class VizDetail : IVizDetail
    {
        private List<IVizDetail> items;
        /// <summary>
        /// Shared sentinel with an empty path, epoch time and both folder flags false.
        /// </summary>
        private static readonly VizDetail empty = new VizDetail(string.Empty, 0);

        private VizDetail(string path, ulong unixTimeStamp)
        {
            Path = path;

            // The 1970 epoch has unspecified Kind, which ToLocalTime treats as UTC, so a stamp of
            // 0 gives the epoch in local time.
            DateTime linuxEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            linuxEpoch = linuxEpoch.AddSeconds(unixTimeStamp);
            LastModifiedDateTime = linuxEpoch.ToLocalTime();
        }

        public static VizDetail Empty
        {
            get { return empty; }
        }

        public string Path
        {
            get; private set;
        }

        public IList<IVizDetail> Items
        {
            get { return items ?? (items = new List<IVizDetail>()); }
        }

        public DateTime LastModifiedDateTime { get; private set; }

        public bool HasSubFolders { get; private set; }

        public bool IsFolder { get; private set; }

        public static IVizDetail ParseText(string text, string defaultPath = null)
        {
            var path = defaultPath ?? string.Empty;
            ulong unixTimeStamp = 0;
            bool isFolder = true;
            bool hasMore = true; // Default to true: In vizEngine <= 5.2.1 vizservice mode query parameter was not supported
            // Empty text, or text opening with a brace, keeps the default path and the folder
            // defaults.
            if (0 < text.Length && text[0] != '{')
            {
                // The child groups are cut out first, so the flag or timestamp is read from this
                // entry's own text, whether it stands before or after them.
                var own = text;
                foreach (var item in BracketParser.GetTokens(text, '{', '}', false))
                {
                    own = own.Replace("{" + item + "}", string.Empty);
                }
                // Example: "scenes 1 {a 123}" leaves "scenes 1", split to [scenes, 1]. A
                // one-character last token is the subfolder flag; the child "a 123" ends in a
                // longer token, which is parsed as a timestamp and marks a file, and ulong.Parse
                // throws if that token is not numeric.
                var tokens = own.TrimEnd().Split(new[] { ' ', '{', '}' });
                path = tokens[0];
                if (1 == tokens[tokens.Length - 1].Length)
                {
                    hasMore = '1' == tokens[tokens.Length - 1][0];
                }
                else
                {
                    unixTimeStamp = ulong.Parse(tokens[tokens.Length - 1]);
                    isFolder = false;
                    hasMore = false;
                }
            }

            var fse = new VizDetail(path, unixTimeStamp) { IsFolder = isFolder, HasSubFolders = hasMore};
            
            // Children are the non-empty top-level groups, each parsed without a default path.
            foreach (var item in BracketParser.GetTokens(text))
            {
                fse.Items.Add(ParseText(item));
            }
            return fse;
        }
    }
}
