namespace Selroto.Pilot.Database.Boundary
{
    /// <summary>
    /// Application settings by section and key; null when a setting is missing.
    /// </summary>
    public interface IApplicationConfiguration
    {
        string GetString(string section, string key);
    }
}
