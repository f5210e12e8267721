/*
 * Holds a page script error message and its reported position as read-only values set once in the
 * constructor.
 */
using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// A JavaScript error of the hosted page, with the row and column the page reported.
    /// </summary>
    public class HtmlMediaPlayerScriptErrorEventArgs : EventArgs
    {
        private readonly string errorMessage;
        /// <summary>
        /// Row and column are passed through unchecked, so any int, including zero or a negative
        /// value, can appear.
        /// </summary>
        private readonly int scriptSourceRow;
        private readonly int scriptSourceColumn;

        public HtmlMediaPlayerScriptErrorEventArgs(string errorMessage, int scriptSourceRow, int scriptSourceColumn)
        {
            this.errorMessage = errorMessage;
            this.scriptSourceRow = scriptSourceRow;
            this.scriptSourceColumn = scriptSourceColumn;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        public int ScriptSourceRow
        {
            get { return scriptSourceRow; }
        }

        public int ScriptSourceColumn
        {
            get { return scriptSourceColumn; }
        }
    }
}
