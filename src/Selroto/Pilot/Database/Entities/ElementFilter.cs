using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Filters and options of the data element lists.
    /// </summary>
    [ComVisible(true), Flags]
    public enum ElementFilter
    {
        None = 0,
        OnlyNotFinished = 1,
        Last24Hours = 2,
        GetThumbnails = 4,
        OnlyLibraryItems = 8,
        OrderByDate = 16
    }
}
