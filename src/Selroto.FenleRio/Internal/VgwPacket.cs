using System.Collections.Generic;
using System.Linq;
using System;
using Selroto.FenleRio.Client;

namespace Selroto.FenleRio.Internal
{
    /// <summary>
    /// A scene's existence, path, raw tabfields and directors, as gathered for the mock.
    /// </summary>
    public class SceneDetails
    {
        public SceneDetails()
        { 
            RawTabfields = new List<RawTabfield>();
            Directors = new List<VizDirectorData>();
        }

        public bool Exists { get; set; }

        public string Path { get; set; }
        
        public IList<RawTabfield> RawTabfields { get; set; }

        public IList<VizDirectorData> Directors { get; set; }

        /// <summary>
        /// Combines the data fetched from the VizEngine with the found tabfield values. 
        /// Tabfields whose keys are not yet in the map containing items fetched from the 
        /// VizEngine are added with their default values. Values already fetched from the
        /// VizEngine are kept.
        /// </summary>
        /// <param name="overridingValues">The data fetched from the VizEngine. Can be null.</param>
        public IDictionary<string, string> CombineTabFieldValues(IDictionary<string, string> overridingValues)
        {
            // The input is copied, so the caller's dictionary is never modified.
            Dictionary<String, String> actualData = overridingValues == null ? 
                                                        new Dictionary<String, String>() : 
                                                        new Dictionary<String, String>(overridingValues);

            // The raw tabfields might be null. This will happen if any unknown errors due to lost connection
            if (RawTabfields != null)
            {
                // Only missing keys are filled, so values fetched from the engine always win over
                // defaults.
                foreach (var tabfield in RawTabfields.Where(tabfield => !actualData.ContainsKey(tabfield.Key)))
                {
                    // A null default becomes an empty string, so every tabfield key maps to a
                    // non-null value.
                    actualData[tabfield.Key] = string.IsNullOrEmpty(tabfield.DefaultValue) ? String.Empty : tabfield.DefaultValue;
                }
            }

            return actualData;
        }
    }

    internal class VideoTextureInfo
    {
        public bool Active { get; set; }
        public string ClipName { get; set; }
        public int Number { get; set; }
        public int ExpectedFrame { get; set; }
        public string CueIn { get; set; }
    }
}
