using Microsoft.Win32;

namespace IxviVex
{
    /// <summary>
    /// Registry reads that never throw.
    /// </summary>
    public class clsRegistry
    {
        /// <summary>
        /// A missing key or value, or one that cannot be read, gives null.
        /// </summary>
        public string GetStringValue(RegistryKey root, string subKey, string valueName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    return key?.GetValue(valueName) as string;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
