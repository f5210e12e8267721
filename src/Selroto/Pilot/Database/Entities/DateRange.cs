using System;
using System.Runtime.InteropServices;

namespace Selroto.Pilot.Database.Entities
{
    /// <summary>
    /// A saved-date range for the data element lists.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class DateRange : IDateRange
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
