/*
 * Reads configuration strings under a base registry key. The DATABASE section maps to values on
 * the base key itself, and any other section to a subkey of that name, opened read-only and
 * disposed after the read. A missing key, subkey or value, or a value that is not a string, gives
 * null.
 */
namespace Selroto.Pilot.Database
{
    using Microsoft.Win32;
    using Selroto.Pilot.Database.Boundary;

    internal class RegistryConfiguration : IApplicationConfiguration
    {
        public RegistryConfiguration(RegistryKey baseKey)
        {
            this.baseKey = baseKey;
        }

        public string GetString(string section, string keyName)
        {
            if (this.baseKey == null)
                return null;

            if (section == "DATABASE")
                return this.baseKey.GetValue(keyName) as string;

            using (var subKey = this.baseKey.OpenSubKey(section, false))
            {
                if(subKey == null)
                    return null;
              
                return subKey.GetValue(keyName) as string;
            }
        }

        readonly RegistryKey baseKey;
    }
}
