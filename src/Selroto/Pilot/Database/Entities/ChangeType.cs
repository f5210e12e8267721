namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// How a changelog resource changed; stored as 'i', 'u' or 'd'.
    /// </summary>
    [ComVisible(true)]
    public enum ChangeType
    {
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}
