using Microsoft.Win32;

namespace Shared
{
    public static class RegistryHelper
    {
        /// <summary>The value under a full key path such as HKEY_LOCAL_MACHINE\..., or null.</summary>
        public static string GetRegistryDataValue(string keyPath, string valueName)
        {
            return Registry.GetValue(keyPath, valueName, null)?.ToString();
        }
    }
}
