using System;
namespace Selroto.Trio.Controls.Wpf
{
    /// <summary>
    /// Contains some UI functions needed by the main application logic.
    /// Since the main application is platform and UI independent we need to supply these UI functions from outside.
    /// </summary>
    public interface IImportProcessUiHelper
    {
        /// <summary>
        /// Fetches the path of a local file which will comprise the VizArchive needed for later importing.
        /// This can be done by a file browser, or similar.
        /// </summary>
        /// <param name="vizArchiveLocation">
        /// Suggested initial directory for the file search (e.g. last active directory).
        /// </param>
        /// <returns>Array of absolute paths to the VizArchive(s) for importing. Null if none was found.</returns>
        string[] ShowFileBrowser(string vizArchiveLocation);

        /// <summary>
        /// Promts a message box which will either be closed if no is selected, or import process can continue if yes is selected.
        /// </summary>
        /// <param name="message">Message promted during a file import</param>
        /// <returns>Selected choice True or False</returns>
        bool GetUserConfirmation(string message);
    }
}
