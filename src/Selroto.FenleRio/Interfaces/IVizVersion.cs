using System;
using System.Linq;

namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Collection of VizEngine version info, status, version and so on
    /// </summary>
    public interface IVizVersion
    {
        /// <summary>
        /// The actual version number
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// If the "VizEngine 4" is in proper format else it this is a QA/BETA build
        /// </summary>
        bool ProperVersionFormat { get; }

        /// <summary>
        /// The version as string (not stripped from QA-tags like "4.0 PRERELEASE BUILD [14/12/12]")
        /// </summary>
        string VersionString { get; }
    }
}
