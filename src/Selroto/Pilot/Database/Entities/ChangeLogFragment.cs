using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// One page of the changelog, newest first: the highest change id in it and the id to go on from.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChangeLogFragment
    {
        public long FirstId;
        public long NextId;
        public IChangeLogItemList Items;
    }
}
