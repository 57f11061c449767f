/*
 * Writes registry keys in the Registry Editor's .reg text format, and finds subkeys matching a
 * path with one wildcard segment. The export recurses through child keys so a whole tree can be
 * restored. The search returns paths relative to the key it was given, ready to pass back to that
 * key's backup and delete calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace EltaLio
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Appends one section per key: a bracketed header with the full path, one name=data line
        /// per value, and a blank line. The same then follows for each child, in GetSubKeyNames
        /// order. A key that cannot be opened leaves only its header line. Values are read
        /// unexpanded, so %VAR% references are written as stored.
        /// </summary>
        public static void BackupKeyToDelete(StreamWriter backupFile, RegistryKey baseKey, string registrySubKey, string backupFileName)
        {
            backupFile.WriteLine(string.Format("[{0}\\{1}]", baseKey, registrySubKey));
            var subKey = baseKey.OpenSubKey(registrySubKey);
            if(subKey == null) return;
            foreach (string value in subKey.GetValueNames())
            {
                var data = subKey.GetValue(value, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if(data == null) continue;

                // Strings are written quoted and escaped; other kinds in the hex forms that keep
                // their type.
                string formattedData;
                switch (subKey.GetValueKind(value))
                {
                    case RegistryValueKind.DWord:
                        // Eight lowercase hex digits; for example, 255 becomes dword:000000ff.
                        formattedData = string.Format("dword:{0:x8}", data);
                        break;
                    case RegistryValueKind.QWord:
                        // The eight bytes come from BitConverter in the machine's byte order.
                        formattedData = "hex(b):" + ToHex(BitConverter.GetBytes((long)data));
                        break;
                    case RegistryValueKind.Binary:
                        formattedData = "hex:" + ToHex((byte[])data);
                        break;
                    case RegistryValueKind.ExpandString:
                        formattedData = "hex(2):" + ToHex(Encoding.Unicode.GetBytes(data + "\0"));
                        break;
                    case RegistryValueKind.MultiString:
                        // Each string gets its own null terminator and the list gets one more, so
                        // the strings "a" and "b" are encoded as UTF-16 "a\0b\0\0".
                        formattedData = "hex(7):" + ToHex(Encoding.Unicode.GetBytes(string.Concat(Array.ConvertAll((string[])data, text => text + "\0")) + "\0"));
                        break;
                    default:
                        formattedData = string.Format("\"{0}\"", Escape(data.ToString()));
                        break;
                }
                string formattedValue;

                // An unnamed value is the key's default value, which the .reg format writes as @.
                if(value == "(Default)" || string.IsNullOrWhiteSpace(value))
                {
                    formattedValue = "@";
                }
                else
                {
                    formattedValue = string.Format("\"{0}\"", Escape(value));
                }
                
                backupFile.WriteLine(string.Format("{0}={1}", formattedValue, formattedData));
            }
            backupFile.WriteLine();
            foreach (var child in subKey.GetSubKeyNames())
            {
                RegistryHelper.BackupKeyToDelete(backupFile, baseKey, registrySubKey + "\\" + child, backupFileName);
            }
            subKey.Close();
        }

        /// <summary>
        /// Escapes backslashes and quotes in that order, so the added escapes are not escaped again.
        /// </summary>
        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        static string ToHex(byte[] bytes)
        {
            // BitConverter yields text like "0A-FF", which becomes "0a,ff", the list form the hex
            // prefixes above expect.
            return BitConverter.ToString(bytes).Replace('-', ',').ToLower();
        }

        /// <summary>
        /// Only the first '*' is handled. The part before it names the key whose direct children
        /// stand in for the '*', and the part after it is appended to each child name. Example:
        /// "*\Software\Classes" under HKEY_USERS tries "A\Software\Classes" for a child A and, if
        /// that key exists, adds "A\Software\Classes" to the results.
        /// </summary>
        public static List<string> SearchRegistryForKey(RegistryKey baseKey, string searchString)
        {
            var results = new List<string>();
            RegistryKey key;
            int searchCharacterIndex = searchString.IndexOf('*');
            if (searchCharacterIndex > 0)
            {
                // Taking one character less drops the backslash before '*', so this assumes one is
                // there. For "Software\*\Run", the key "Software" is opened and "X\Run" is then
                // tried for each child X.
                key = baseKey.OpenSubKey(searchString.Substring(0, searchCharacterIndex - 1));
                // A prefix that names no key has nothing to match.
                if (key == null) return results;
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
                    // Stripping the hive name from the full name leaves a path relative to
                    // baseKey, such as "Software\X\Run", even when a prefix key was opened.
                    results.Add(subKey.Name.Substring(subKey.Name.IndexOf('\\')+1));
                    subKey.Close();
                }
            }
            // baseKey belongs to the caller and is left open.
            if (key != baseKey) key.Close();
            return results;
        }
    }
}
