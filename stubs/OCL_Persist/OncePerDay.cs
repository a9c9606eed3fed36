// Stand-in for the outside persistence library OCL_Persist: OncePerDay, remembers in the registry
// (HKEY_CURRENT_USER\<OncePerDay.RegistryKeyPath>) the day an activity was last done.
using System;
using System.Globalization;

namespace OCL_Persist
{
    public class OncePerDay
    {
        private readonly string activity;

        public OncePerDay(string activity)
        {
            if (string.IsNullOrEmpty(activity))
            {
                throw new ArgumentException("An activity needs a name.", nameof(activity));
            }
            this.activity = activity;
        }

        public static string RegistryKeyPath { get; set; } = @"Software\OCL_Persist\Activities";

        /// <summary>True if the activity has been marked done today; setting false forgets it.</summary>
        public bool Done
        {
            get { return RegistryHelper.GetString(activity, RegistryKeyPath, null) == Today; }
            set { RegistryHelper.SetString(value ? Today : null, activity, RegistryKeyPath); }
        }

        private static string Today => DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
