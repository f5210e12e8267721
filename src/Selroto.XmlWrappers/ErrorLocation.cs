/*
 * Holds a file name plus numeric line and column for an error, copied from the string-typed
 * location of the deserialized error model; each number stays 0 when its source text is null,
 * empty or not an integer.
 */
using System;
using Selroto.XmlWrappers.XmlModels.ErrorReport;
namespace Selroto.XmlWrappers
{
    public class ErrorLocation
    {
        #region "    Fields    "

        private int line;
        private int column;

        #endregion // Fields

        #region "    Constructor    "

        public ErrorLocation()
        {
        }

        public ErrorLocation(errorLocation location)
        {
            // A null model leaves Location null and both numbers 0, the same as the parameterless
            // constructor.
            if (location == null)
                return;
            
            Location = location.file;
            if (!string.IsNullOrEmpty(location.line))
                Int32.TryParse(location.line, out line);
            if (!String.IsNullOrEmpty(location.column))
                Int32.TryParse(location.column, out column);
        }
        #endregion // Constructor

        #region "    Properties    "

        public String Location { get; set; }

        public Int32 Line
        {
            get { return line; }
            set { line = value; }
        }

        public Int32 Column
        {
            get { return column; }
            set { column = value; }
        }

        #endregion // Properties
    }
}
