namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Wrapper for the ConnectionStatusHandler methods
    /// </summary>
    /// <param name="connected">Current connection status</param>
    public delegate void ConnectionStatusHandler(bool connected);
}
