/*
 * Persists a custom colour list as one comma-separated registry string under a "Custom colours"
 * key below the sticky root. Value parses the string with GetColours on read and builds it with
 * GetList on write, storing each colour as eight lowercase hex digits.
 */
using System.IO;
using System.Globalization;
using System.Text;

using OCL_Persist;

namespace RapidRedact
{
    public class StickyCustomColours : StickyValue
    {
        /// <summary>
        /// This is pretty gross; it relies on this name to open the previous key
        /// in relation to the sticky key name in the constructor.
        /// It cannot be moved into a const field of the constructor, of course.
        /// </summary>
        private static readonly string DestRegKeyPath = Path.Combine(stickyRootRegKeyPath, @"Custom colours");

        public StickyCustomColours()
            : this("Shared swatch")
		{
		}

        public StickyCustomColours(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Hides the base path with this fixed one; assigning throws InvalidOperationException.
        /// </summary>
        public static new string RegistryKeyPath
        {
			get { return DestRegKeyPath; }
            set { throw new System.InvalidOperationException(); }
        }

        public int[] Value
		{
			get
            {
				return GetColours(RegistryHelper.GetString(registryName, DestRegKeyPath, ""));
            }
			set
            {
				RegistryHelper.SetString(GetList(value), registryName, DestRegKeyPath);
            }
        }

        private static int[] GetColours(string list)
        {
            string[] parts;
            int[] result;

            // A missing or empty value gives an empty array, not a parse error.
            if (string.IsNullOrEmpty(list))
            {
                return new int[0];
            }
            parts = list.Split(',');
            result = new int[parts.Length];
            for (int i = 0;i < parts.Length;++i)
            {
                // Hex parsing reads the digits as a 32-bit pattern, so "ffffffff" comes back as
                // -1, matching what x8 wrote.
                result[i] = int.Parse(parts[i],
                    NumberStyles.AllowHexSpecifier);
            }
            return result;
        }

        private static string GetList(int[] colours)
        {
            StringBuilder builder;

            builder = new StringBuilder();
            // A comma follows every colour but the last: {255, 16} becomes "000000ff,00000010",
            // and an empty array gives an empty string.
            for (int i = 0; i < colours.Length;)
            {
                builder.AppendFormat("{0:x8}", colours[i]);
                if (i == colours.Length-1)
                {
                    break;
                }
                builder.Append(",");
                ++i;
            }
            return builder.ToString();
        }
    }
}
