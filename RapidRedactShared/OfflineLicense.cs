/*
 * Represents a product licence decoded by the base licence class from customer, location and key
 * strings or from a file. The constructors throw unless the product ID and version fields are
 * acceptable. Fields are read from bit ranges of the decoded data: product ID in bits 0–7, version
 * in 8–9, expiry day, month and year from bit 10 up, and flags in bits 30 and 31. The current
 * licence is stored as three registry values and kept in a static cache, which GetCurrentLicense
 * rebuilds whenever the stored key differs.
 */
using System;
using System.IO;

using OCL_Licensing;
using OCL_Logging;
using OCL_Persist;

namespace RapidRedact
{
	/// <summary>
	/// Specific type for RapidRedact offline licences.
	/// </summary>
	public class OfflineLicense : LorrovikLicence, IRedactLicense
	{
		public const int ProductID = 12;

		// Licence details are persisted to the registry, using the value names
		// "OfflineLicenseCustomer", "OfflineLicenseLocation" and "OfflineLicenseKey".

		private const string customerRegistryValueName = "OfflineLicenseCustomer";
		private const string locationRegistryValueName = "OfflineLicenseLocation";
		private const string keyRegistryValueName = "OfflineLicenseKey";

		private static readonly string licenceRegistrySubKeyPath = Path.Combine(RapidRedact.RegistryRoot, "1.0");

		/// <summary>
		/// Return the persisted licence, or null if none currently persisted.
		/// </summary>
		public static OfflineLicense GetCurrentLicense()
		{
			string customer, location, key;

			// Returns null unless all three values were read.
			if (!GetLicenceFromRegistryOK(out customer, out location, out key))
				return null;

			if (licenceCache == null)
			{
				licenceCache = new OfflineLicense(customer, location, key);
				return licenceCache;
			}

			// A matching key means the cached instance still fits the registry; otherwise the old
			// one is disposed and replaced. A key that fails validation makes the constructor
			// throw out of this method.
			if (licenceCache.Key == key)
				return licenceCache;

			licenceCache.Dispose();
			licenceCache = new OfflineLicense(customer, location, key);

			return licenceCache;
		}

		public static void SetCurrentLicence(OfflineLicense licence)
		{
			// Dropping the cache makes the next GetCurrentLicense build a fresh instance. The
			// values are then written for the current user only, because allUsers is false.
			if (licenceCache != null)
			{
				licenceCache.Dispose();
				licenceCache = null;
			}

			SetLicenceInRegistryOK(false, licence.Customer, licence.Location, licence.Key);
		}

		private static OfflineLicense licenceCache = null;

		public OfflineLicense(string customer, string location, string key)
			: base(customer, location, key)
		{
			ValidateProductID();
			ValidateVersion();
		}

		public OfflineLicense(string licenceFilePath) : base(licenceFilePath)
		{
			ValidateProductID();
			ValidateVersion();
		}

		public override bool IsExpired
		{
			get
			{
				try
				{
					if (!HasExpiry)
						return false;

					// The licence stays valid for the whole expiry day and expires at the
					// following local midnight.
					DateTime expiresAt = ExpiryDate.Date.AddDays(1);

					return DateTime.Now > expiresAt;
				}
				catch (Exception ex)
				{
					Log.Error(ex, $"Failed to determine expiry data");
					return false;
				}
			}
		}

		public override bool HasExpiry
		{
			get
			{
				GetExpiryDateParts(out int day, out int month, out int year);
				// A zero day or a zero month means no expiry; the year is not checked here.
				return day != 0 && month != 0;
			}
		}

		public DateTime ExpiryDate
		{
			get
			{
				if (!HasExpiry)
					return DateTime.MaxValue;

				GetExpiryDateParts(out int day, out int month, out int year);

				// Throws ArgumentOutOfRangeException for impossible combinations, such as day 31
				// in month 2.
				return new DateTime(year, month, day);
			}
		}

		internal static void Clear()
		{
			RegistryHelper.DeleteValue(customerRegistryValueName, licenceRegistrySubKeyPath);
			RegistryHelper.DeleteValue(locationRegistryValueName, licenceRegistrySubKeyPath);
			RegistryHelper.DeleteValue(keyRegistryValueName, licenceRegistrySubKeyPath);
		}

		public bool IsTrialLicense => GetBool(30);

		public bool SendMachineInfo => !this.GetBool(31);

		public bool Enables(Feature feature)
        {
			return feature.IsEnabled(this);
        }

		#region Internal support methods

		/// <summary>
		/// These two bits give a version from 0 to 3. ValidateVersion requires at least 3, so only
		/// a version of 3 passes.
		/// </summary>
		public override int Version => (int)this.GetBits(0x8, 2);

		private static bool GetLicenceFromRegistryOK(out string customer, out string location, out string key)
		{
			try
			{
				customer = RegistryHelper.GetLicenceString(customerRegistryValueName, licenceRegistrySubKeyPath);
				location = RegistryHelper.GetLicenceString(locationRegistryValueName, licenceRegistrySubKeyPath);
				key = RegistryHelper.GetLicenceString(keyRegistryValueName, licenceRegistrySubKeyPath);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to get licence from registry");
				customer = location = key = null;
			}

			return (customer != null && location != null && key != null);
		}

		private static bool SetLicenceInRegistryOK(bool allUsers, string customer, string location, string key)
		{
			try
			{
				// && stops at the first failed write, so earlier values may already be stored when
				// this returns false.
				return RegistryHelper.SetLicenceStringOK(allUsers, customer, customerRegistryValueName, licenceRegistrySubKeyPath)
					 && RegistryHelper.SetLicenceStringOK(allUsers, location, locationRegistryValueName, licenceRegistrySubKeyPath)
					 && RegistryHelper.SetLicenceStringOK(allUsers, key, keyRegistryValueName, licenceRegistrySubKeyPath);
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed to set licence in registry.");
				return false;
			}
		}

		private void ValidateProductID()
		{
			int productId = (int)this.GetBits(0, 8);

			if (productId != ProductID)
				throw new ArgumentException($"This license is not for Contoso Redact; expected product ID {ProductID}, instead found {productId}");
		}

		private void ValidateVersion()
		{
			const int MinVersion = 3;

			int version = Version;

			if (version < MinVersion)
			{
				Log.Error($"License version '{version}' less than min version '{MinVersion}'");
				throw new ArgumentException("The licence isn't valid for this version of Contoso Redact.\nPlease contact Contoso Redact Support or your local distributor.");
			}
		}

		private void GetExpiryDateParts(out int day, out int month, out int year)
		{
			day = (int)this.GetBits(10, 5);
			month = (int)this.GetBits(15, 4);
			// The 11-bit field holds an offset added to 1900, which covers the years 1900 to 3947.
			year = (int)this.GetBits(19, 11) + 1900;
		}
		#endregion //Internal support methods
	}
}
