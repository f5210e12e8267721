using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One changelog row: which resource changed, how and when.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChangeLogItem
    {
        public long ChangeId;
        public long ResourceId;
        public ResourceType ResourceType;
        public ChangeType ChangeType;
        public DateTime Timestamp;
    }
}
