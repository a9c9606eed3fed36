// Stand-in for the outside persistence library OCL_Persist: RegistryHelper, typed access to values under
// HKEY_CURRENT_USER through Microsoft.Win32.Registry (on Mono a file store under ~/.mono/registry).
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;
using OCL_Logging;

namespace OCL_Persist
{
    /// <summary>
    /// Reads and writes values of HKEY_CURRENT_USER\subKeyPath (paths may use '\' or '/').
    /// Where several value names are given, the first is the current name and the rest are older names:
    /// reads take the first name present, writes go to the first name and remove the older ones.
    /// </summary>
    public class RegistryHelper
    {
        protected RegistryHelper()
        {
        }

        public static int GetInt(string valueName, string subKeyPath, int defaultValue)
        {
            object value = GetValue(Registry.CurrentUser, valueName, subKeyPath);
            if (value is int)
            {
                return (int)value;
            }
            int result;
            return value is string && int.TryParse((string)value, out result) ? result : defaultValue;
        }

        public static int GetInt(string[] valueNames, string subKeyPath, int defaultValue)
        {
            string valueName = FirstPresent(valueNames, subKeyPath);
            return valueName == null ? defaultValue : GetInt(valueName, subKeyPath, defaultValue);
        }

        public static void SetInt(int value, string valueName, string subKeyPath)
        {
            SetValue(Registry.CurrentUser, value, RegistryValueKind.DWord, valueName, subKeyPath);
        }

        public static void SetInt(int value, string[] valueNames, string subKeyPath)
        {
            SetInt(value, valueNames[0], subKeyPath);
            DeleteOldNames(valueNames, subKeyPath);
        }

        public static string GetString(string valueName, string subKeyPath, string defaultValue)
        {
            object value = GetValue(Registry.CurrentUser, valueName, subKeyPath);
            return value == null || value is byte[] || value is string[] ? defaultValue : value.ToString();
        }

        public static string GetString(string[] valueNames, string subKeyPath, string defaultValue)
        {
            string valueName = FirstPresent(valueNames, subKeyPath);
            return valueName == null ? defaultValue : GetString(valueName, subKeyPath, defaultValue);
        }

        /// <summary>Writes a string value; a null value deletes it.</summary>
        public static void SetString(string value, string valueName, string subKeyPath)
        {
            if (value == null)
            {
                DeleteValue(valueName, subKeyPath);
                return;
            }
            SetValue(Registry.CurrentUser, value, RegistryValueKind.String, valueName, subKeyPath);
        }

        public static void SetString(string value, string[] valueNames, string subKeyPath)
        {
            SetString(value, valueNames[0], subKeyPath);
            DeleteOldNames(valueNames, subKeyPath);
        }

        public static byte[] GetBinary(string valueName, string subKeyPath, byte[] defaultValue)
        {
            return GetValue(Registry.CurrentUser, valueName, subKeyPath) as byte[] ?? defaultValue;
        }

        public static void SetBinary(byte[] value, string valueName, string subKeyPath)
        {
            SetValue(Registry.CurrentUser, value, RegistryValueKind.Binary, valueName, subKeyPath);
        }

        public static string[] GetValueNames(string subKeyPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Normalise(subKeyPath)))
            {
                return key == null ? new string[0] : key.GetValueNames();
            }
        }

        /// <summary>Deletes a value if it is there.</summary>
        public static void DeleteValue(string valueName, string subKeyPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Normalise(subKeyPath), true))
            {
                key?.DeleteValue(valueName, false);
            }
        }

        public static void DeleteValue(string[] valueNames, string subKeyPath)
        {
            foreach (string valueName in valueNames)
            {
                DeleteValue(valueName, subKeyPath);
            }
        }

        public static bool Exists(string subKeyPath)
        {
            return Exists(subKeyPath, Registry.CurrentUser);
        }

        public static bool Exists(string subKeyPath, RegistryKey rootKey)
        {
            using (RegistryKey key = rootKey.OpenSubKey(Normalise(subKeyPath)))
            {
                return key != null;
            }
        }

        /// <summary>Deletes a key of HKEY_CURRENT_USER with everything under it, if it is there.</summary>
        public static void DeleteSubKey(string subKeyPath)
        {
            DeleteSubKey(Registry.CurrentUser, subKeyPath);
        }

        public static void DeleteSubKey(RegistryKey rootKey, string subKeyPath)
        {
            rootKey.DeleteSubKeyTree(Normalise(subKeyPath), false);
        }

        /// <summary>Copies a key, its values and all its sub-keys to a new path under the same root.</summary>
        public static void CopyKey(string oldSubKeyPath, string newSubKeyPath, RegistryKey rootKey)
        {
            using (RegistryKey source = rootKey.OpenSubKey(Normalise(oldSubKeyPath)))
            {
                if (source == null)
                {
                    throw new ArgumentException($"Registry key \"{oldSubKeyPath}\" not found.");
                }
                using (RegistryKey destination = rootKey.CreateSubKey(Normalise(newSubKeyPath)))
                {
                    Copy(source, destination);
                }
            }
        }

        /// <summary>Reads a licence value, the current user's first, then the all-users one; null if neither is set.</summary>
        public static string GetLicenceString(string valueName, string subKeyPath)
        {
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                string value = GetValue(root, valueName, subKeyPath) as string;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a licence value for all users (HKEY_LOCAL_MACHINE) when asked and allowed, else for the current
        /// user; false if it could not be written anywhere.
        /// </summary>
        public static bool SetLicenceStringOK(bool allUsers, string value, string valueName, string subKeyPath)
        {
            if (allUsers && TrySetString(Registry.LocalMachine, value, valueName, subKeyPath))
            {
                DeleteValue(valueName, subKeyPath);
                return true;
            }
            return TrySetString(Registry.CurrentUser, value, valueName, subKeyPath);
        }

        private static bool TrySetString(RegistryKey root, string value, string valueName, string subKeyPath)
        {
            try
            {
                SetValue(root, value ?? "", RegistryValueKind.String, valueName, subKeyPath);
                return true;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException || e is IOException)
            {
                Log.Warning($"Can't write \"{valueName}\" under {root.Name}\\{subKeyPath}: {e.Message}");
                return false;
            }
        }

        private static object GetValue(RegistryKey root, string valueName, string subKeyPath)
        {
            using (RegistryKey key = root.OpenSubKey(Normalise(subKeyPath)))
            {
                return key?.GetValue(valueName);
            }
        }

        private static void SetValue(RegistryKey root, object value, RegistryValueKind kind, string valueName, string subKeyPath)
        {
            using (RegistryKey key = root.CreateSubKey(Normalise(subKeyPath)))
            {
                key.SetValue(valueName, value, kind);
            }
        }

        private static string FirstPresent(string[] valueNames, string subKeyPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Normalise(subKeyPath)))
            {
                return key == null ? null : Array.Find(valueNames, name => key.GetValue(name) != null);
            }
        }

        private static void DeleteOldNames(string[] valueNames, string subKeyPath)
        {
            for (int i = 1; i < valueNames.Length; i++)
            {
                DeleteValue(valueNames[i], subKeyPath);
            }
        }

        private static void Copy(RegistryKey source, RegistryKey destination)
        {
            foreach (string valueName in source.GetValueNames())
            {
                object value = source.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                destination.SetValue(valueName, value, source.GetValueKind(valueName));
            }
            foreach (string subKeyName in source.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = source.OpenSubKey(subKeyName))
                using (RegistryKey destinationSubKey = destination.CreateSubKey(subKeyName))
                {
                    Copy(sourceSubKey, destinationSubKey);
                }
            }
        }

        /// <summary>Callers build paths with Path.Combine, which uses '/' on Linux; the registry wants '\'.</summary>
        private static string Normalise(string subKeyPath)
        {
            return subKeyPath.Replace('/', '\\').Trim('\\');
        }
    }
}
