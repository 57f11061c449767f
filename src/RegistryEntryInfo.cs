/*
 * Describes one cleanup target: a root hive chosen from an abbreviation, a subkey path, whether
 * that path holds a '*' wildcard, and whether the target is deleted or only reported.
 */
using System;
using Microsoft.Win32;

namespace EltaLio
{
    internal class RegistryEntryInfo
    {
        public RegistryEntryInfo(string key, string subKey, bool delete)
        {
            // The match is case-sensitive, and any other abbreviation throws, so Key is never
            // null.
            if (key == "HKCR") Key = Registry.ClassesRoot;
            else if (key == "HKCU") Key = Registry.CurrentUser;
            else if (key == "HKLM") Key = Registry.LocalMachine;
            else if (key == "HKU") Key = Registry.Users;
            else throw new ArgumentException("The registry key must be HKCR, HKCU, HKLM, or HKU");
            SubKey = subKey;
            // Any '*' marks a wildcard path, which RegistryHelper.SearchRegistryForKey resolves
            // later.
            Search = subKey.Contains("*");
            Delete = delete;
        }
        public RegistryKey Key { get; private set; }
        public string SubKey { get; private set; }
        public bool Search { get; private set; }
        public bool Delete { get; private set; }
        public override string ToString()
        {
            return Key.Name + "\\" + SubKey;
        }
    }
}
