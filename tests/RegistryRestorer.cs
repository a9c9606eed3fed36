using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the test process's IPC server: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RapidRedact.Tests
{
    /// <summary>
    /// Remembers registry values (or whole keys) of HKEY_CURRENT_USER before a test writes them and puts back
    /// exactly what was there on Dispose: old values rewritten, new values deleted, keys the test created removed.
    /// </summary>
    internal sealed class RegistryRestorer : IDisposable
    {
        private readonly List<Action> undo = new List<Action>();
        private readonly HashSet<string> remembered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public const string SettingsKey = @"Software\Lorrovik Systems\RapidRedact\Settings";
        public const string StickyKey = @"Software\OCL_Persist\Sticky Values";

        /// <summary>Remembers one value of a key shared with other code.</summary>
        public void Remember(string keyPath, string valueName)
        {
            // Only the first call for a value records it, so a value the test has already
            // overwritten is never taken as the original. Names compare case-insensitively, as
            // registry names do.
            if (!remembered.Add(keyPath + "|" + valueName))
            {
                return;
            }
            RememberMissingKey(keyPath);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                // The value is read unexpanded and with its kind, so an expandable string is put
                // back exactly as it was stored.
                object old = key?.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind kind = old == null ? RegistryValueKind.Unknown : key.GetValueKind(valueName);
                undo.Add(() =>
                {
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(keyPath, true))
                    {
                        if (k == null) return;
                        // A value (or key) that was missing before is deleted again; false keeps
                        // an already missing value from throwing.
                        if (old == null) k.DeleteValue(valueName, false);
                        else k.SetValue(valueName, old, kind);
                    }
                });
            }
        }

        /// <summary>Remembers every value of a key (not its sub-keys).</summary>
        public void RememberKey(string keyPath)
        {
            RememberMissingKey(keyPath);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                if (key == null) return;
                foreach (string name in key.GetValueNames())
                {
                    Remember(keyPath, name);
                }
                // This undo is added after the per-value ones, so it runs before them on Dispose.
                // It deletes every value nobody remembered, including values other code wrote
                // during the test.
                undo.Add(() =>
                {
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(keyPath, true))
                    {
                        foreach (string name in k?.GetValueNames() ?? new string[0])
                        {
                            if (!remembered.Contains(keyPath + "|" + name)) k.DeleteValue(name, false);
                        }
                    }
                });
            }
        }

        public void Set(string keyPath, string valueName, object value)
        {
            // Remember must come before CreateSubKey. Once the key exists, its creation can no
            // longer be detected and undone.
            Remember(keyPath, valueName);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }

        public static object Get(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName);
            }
        }

        public void Dispose()
        {
            // Undo runs in reverse order. Key deletions are inserted at index 0, so they run last,
            // after every value has been put back.
            for (int i = undo.Count - 1; i >= 0; i--)
            {
                undo[i]();
            }
            // Clearing both lists makes a second Dispose do nothing.
            undo.Clear();
            remembered.Clear();
        }

        /// <summary>If the key (or a parent) is missing, deletes the topmost missing one again on Dispose.</summary>
        private void RememberMissingKey(string keyPath)
        {
            string[] parts = keyPath.Split('\\');
            // Walks from the top to find the first missing key. For A\B\C with only A present, A\B
            // is deleted on Dispose, and C goes with it.
            for (int n = 1; n <= parts.Length; n++)
            {
                string path = string.Join(@"\", parts, 0, n);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key == null)
                    {
                        undo.Insert(0, () => Registry.CurrentUser.DeleteSubKeyTree(path, false));
                        return;
                    }
                }
            }
        }
    }

    /// <summary>Tests that write the product's registry values run one at a time.</summary>
    [CollectionDefinition("Product registry", DisableParallelization = true)]
    public class ProductRegistryCollection
    {
    }
}
