// Stands in for the maker's registry helper (not on any registry): reads and writes values under a path that
// starts with the hive name, such as HKEY_LOCAL_MACHINE\SOFTWARE\..., over Microsoft.Win32.Registry.
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    public enum RegistryValueType
    {
        REG_SZ,
        REG_DWORD,
        String = REG_SZ,
        DWord = REG_DWORD,
    }

    public class RegistryHelper
    {
        /// <summary>
        /// Returns the value as a string, or null when the key or the value is missing.
        /// </summary>
        public string QueryValue(string path, string name, bool is64Bit)
        {
            using (var key = OpenKey(path, is64Bit, false))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public void WriteValue(string path, string name, object value, bool is64Bit, RegistryValueType type)
        {
            using (var key = OpenKey(path, is64Bit, true))
            {
                key.SetValue(name, value, type == RegistryValueType.REG_DWORD ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
        }

        private static RegistryKey OpenKey(string path, bool is64Bit, bool create)
        {
            int split = path.IndexOf('\\');
            RegistryHive hive = path.Substring(0, split) == "HKEY_CURRENT_USER" ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
            RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, is64Bit ? RegistryView.Registry64 : RegistryView.Default);
            string subPath = path.Substring(split + 1);
            return create ? baseKey.CreateSubKey(subPath) : baseKey.OpenSubKey(subPath);
        }
    }
}
