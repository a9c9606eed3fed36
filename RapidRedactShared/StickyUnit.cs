/*
 * Stores a measurement unit as an integer under an "Output destinations" registry key below the
 * sticky root, returning inches when nothing is stored.
 */
using OCL_Persist;
using OCL_Trapeze;
using System.IO;

namespace RapidRedact
{
    public class StickyUnit : StickyValue
    {
        private static string destRegKeyPath = Path.Combine(stickyRootRegKeyPath, @"Output destinations");
        private Units defaultValue;

        /// <summary>
        /// Read-only replacement for the base path; assigning throws.
        /// </summary>
        public static new string RegistryKeyPath
        {
            get { return destRegKeyPath; }
            set { throw new System.InvalidOperationException(); }
        }

        public StickyUnit(string id)
            : base(id)
        {
            defaultValue = Units.Inches;
        }

        public Units Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        private Units GetValue()
        {
            // The stored int passes through short before the enum cast, so only its low 16 bits
            // are kept.
            return (Units)(short)RegistryHelper.GetInt(registryName, destRegKeyPath, (int)defaultValue);
        }

        private void SetValue(Units value)
        {
            RegistryHelper.SetInt((int)value, registryName, destRegKeyPath);
        }
    }
}
