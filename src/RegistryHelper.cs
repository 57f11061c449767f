using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace EltaLio
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Writes the key and all descendants in .reg syntax: a bracketed header, its values, a
        /// blank line, then each child in turn.
        /// </summary>
        public static void BackupKeyToDelete(StreamWriter backupFile, RegistryKey baseKey, string registrySubKey, string backupFileName)
        {
            backupFile.WriteLine(string.Format("[{0}\\{1}]", baseKey, registrySubKey));
            var subKey = baseKey.OpenSubKey(registrySubKey);
            // A key that does not exist still gets its header line but no values.
            if(subKey == null) return;
            foreach (string value in subKey.GetValueNames())
            {
                var data = subKey.GetValue(value);
                if(string.IsNullOrWhiteSpace(data.ToString())) continue;

                // Every value is written as a quoted string, with backslashes and quotes escaped
                // in that order so the added escapes are not escaped again.
                string formattedData = string.Format("\"{0}\"", data.ToString().Replace("\\", "\\\\").Replace("\"", "\\\""));
                string formattedValue;

                // The default value comes back with an empty name and is written as @.
                if(value == "(Default)" || string.IsNullOrWhiteSpace(value))
                {
                    formattedValue = "@";
                }
                else
                {
                    formattedValue = string.Format("\"{0}\"", value);
                }
                
                backupFile.WriteLine(string.Format("{0}={1}", formattedValue, formattedData));
            }
            backupFile.WriteLine();
            foreach (var child in subKey.GetSubKeyNames())
            {
                RegistryHelper.BackupKeyToDelete(backupFile, baseKey, registrySubKey + "\\" + child, backupFileName);
            }
        }

        public static List<string> SearchRegistryForKey(RegistryKey baseKey, string searchString)
        {
            var results = new List<string>();
            RegistryKey key;
            // For "*\Software\Classes\X" the star is at index 0, so every subkey of the base key
            // is tried with "\Software\Classes\X" appended.
            int searchCharacterIndex = searchString.IndexOf('*');
            if (searchCharacterIndex > 0)
            {
                // The prefix is cut one character before the star to drop the separating
                // backslash.
                key = baseKey.OpenSubKey(searchString.Substring(0, searchCharacterIndex - 1));
            }
            else
            {
                key = baseKey;
            }
            string searchSubString = searchString.Substring(searchCharacterIndex + 1);
            foreach(var subKeyName in key.GetSubKeyNames())
            {
                var subKey = key.OpenSubKey(subKeyName + searchSubString);
                if (subKey != null)
                {
                    // Drops the hive name, leaving a path relative to the base key for later open
                    // and delete calls.
                    results.Add(subKey.Name.Substring(subKey.Name.IndexOf('\\')+1));
                }
            }
            return results;
        }
    }
}
