// Replacement for the registry library (Registry.Registry), on Microsoft.Win32.Registry, which
// Mono keeps on disk. RootKey takes the number of a root key: 2147483650 is HKEY_LOCAL_MACHINE
// and 2147483649 HKEY_CURRENT_USER.
using Microsoft.Win32;

namespace Registry {
    public class Registry {
        private RegistryKey root;
        public void RootKey(uint key) {
            root = RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)key), RegistryView.Default);
        }
        /// <summary>
        /// The value as text, or "" where the key or the value is not there.
        /// </summary>
        public string GetString(string key, string name) {
            using (RegistryKey subKey = root.OpenSubKey(key)) {
                return subKey == null ? "" : subKey.GetValue(name, "").ToString();
            }
        }
        public string[] GetSubKeyNames(string key) {
            using (RegistryKey subKey = root.OpenSubKey(key)) {
                return subKey.GetSubKeyNames();
            }
        }
    }
}
