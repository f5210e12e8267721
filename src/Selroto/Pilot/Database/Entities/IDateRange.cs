/*
 * Exposes settable start and end dates to COM using the default dual interface type.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    public interface IDateRange
    {

        DateTime Start { get; set; }

        DateTime End { get; set; }
    }
}
