using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// Handle a .INI Configuration file on the machine it is used on
    /// </summary>
    public class IniFileHandler
    {
        /// <summary>
        /// The path of the ini file
        /// </summary>
        private readonly string path;

        /// <summary>
        /// Writes through the Win32 profile API, which creates the file or section if it does not
        /// exist.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]        
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnValue, int size, string filePath);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, string returnValue, int size, string filePath);

        /// <summary>
        /// Construct an instance from a path
        /// </summary>
        /// <param name="iniFilePath">The path to the ini file</param>
        public IniFileHandler(string iniFilePath)
        {
            path = iniFilePath;
        }

        /// <summary>
        /// Write a key-value pair
        /// </summary>
        /// <param name="section">Ini file section</param>
        /// <param name="key">Ini file key within the given section</param>
        /// <param name="value">the value to write</param>
        public void WriteIniValue(string section, string key, string value)
        {  
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// Read a single value from the ini file
        /// </summary>
        /// <param name="section">Ini file section. Can be null to look in the key=value section at the start of the file</param>
        /// <param name="key">Ini file key within the given section</param>
        public string ReadIniValue(string section, string key)
        {
            var buffer = new StringBuilder(255);            
            // Values longer than 254 characters are cut off, because the buffer holds 255
            // including the terminator. A missing key gives an empty string.
            GetPrivateProfileString(section, key, String.Empty, buffer, 255, path);
            return buffer.ToString();
        } 

        /// <summary>
        /// Read all the values. Can get only a single sections values, otherwise get all the values in the entire file.
        /// </summary>
        /// <param name="section">Optional section to get values from</param>
        public IDictionary<string, string> ReadIniValues(string section = null)
        {
            // Each key is read again one at a time, so every value is subject to the same
            // 255-character limit.
            if (section == null)
            {
                // With a null section the Win32 call lists section names, so walk every section.
                var values = new Dictionary<string, string>();
                foreach (var name in GetKeys())
                {
                    foreach (var key in GetKeys(name))
                    {
                        values[key] = ReadIniValue(name, key);
                    }
                }
                return values;
            }
            return GetKeys(section).ToDictionary(key => key, key => ReadIniValue(section, key));
        }

        private IEnumerable<string> GetKeys(string section = null)
        {
            // With a null key, the Win32 call fills the buffer with the section's key names, each
            // ending in a NUL, with an extra NUL after the last.
            string returnValue = new string(' ', 32768);
            GetPrivateProfileString(section, null, null, returnValue, 32768, path);
            // Splitting gives the names followed by an empty entry for the final NUL and the
            // unused, space-filled rest of the buffer.
            var result = new List<string>(returnValue.Split('\0'));
            // Drops those two trailing entries. If there are no keys, this would fail, since fewer
            // than two entries remain.
            result.RemoveRange(result.Count - 2, 2);            
            return result;
        }
    }
}
