using System;
using System.IO;
using System.Linq;

using OCL_Licensing;
using RapidRedact.Processes;
using RapidRedactShared;
using OCL_Persist;

namespace RapidRedact
{
  /// <summary>
  /// An implementation of a licence for use in a commercial context, which needs to
  /// be validated using a machine co-operating with a supplied web service.
  /// </summary>
  public class OnlineLicense : OnstreamLicence, IRedactLicense
  {
    #region Constructors and Destructors
    /// <summary>
    /// Creates and initialises the instance.
    /// </summary>
    /// <param name="subscriptionId">Subscription identifier</param>
    /// <param name="email">Email address which uniquely identifies the subscriber.</param>
    /// <param name="key">Key specified by the subscriber to protect the licence.</param>
    public OnlineLicense(string subscriptionId, string email, string key)
       : base("Sample Product", "Sample Product", key)
    {
      // The product name strings passed to the base are fixed. Only the key varies between
      // licences.
      SubscriptionId = subscriptionId;
      Email = email;
    }
    #endregion Constructors and Destructors


    #region Public Properties
    /// <summary>
    /// Subscription id.
    /// </summary>
    public string SubscriptionId { get; set; }


    /// <summary>
    /// An identifier of the subscriber which uniquely identifies the subscriber. It
    /// is the subscriber's email address.
    /// </summary>
    public string Email { get; set; }


    /// <summary>
    /// true if this is a trial licence, false if it is a paid licence, provided they
    /// both expire.
    /// </summary>
    public bool IsTrialLicense
    {
      get
      {
        // Flag 30 is read through the base class's licence layout. Changing the number reads a
        // different flag.
        return GetBool(30);
      }
    }


    /// <summary>
    /// True if the software is to regularly connect back to the home server to log
    /// information such as feature usage and history of file operation, and to check
    /// the licence is still valid.
    /// </summary>
    public bool SendMachineInfo
    {
      get
      {
        // Inverted: machine information is sent only when flag 31 is clear.
        return !GetBool(31);
      }
    }
    #endregion Public Properties


    #region Public Methods
    /// <summary>
    /// Returns true if the specified feature is enabled in this licence.
    /// </summary>
    /// <param name="feature">The feature in question.</param>
    /// <returns>true if the feature is enabled.</returns>
    public bool Enables(Feature feature)
    {
      return feature.IsEnabled(this);
    }
    #endregion Public Methods


    #region Overridden Members of OCL_Licensing.Licence
    /// <summary>
    /// True if this licence has an expiry date, false if it doesn't
    /// </summary>
    public override bool HasExpiry
    {
      // These licences never report an expiry, whatever the licence data holds.
      get { return false; }
    }

    /// <summary>
    /// True if HasExpiry is true and the expiry date has passed.
    /// </summary>
    public override bool IsExpired
    {
      // Always false because HasExpiry is always false.
      get { return false; }
    }
    #endregion Overridden Members of OCL_Licensing.Licence


    #region Static Methods
    /// <summary>
    /// Clears the licence from the registry
    /// </summary>
    internal static void Clear()
    {
      // Once the key value is gone, GetCurrentLicense returns null. Deleting the subscription and
      // email values as well leaves nothing stale behind.
      RegistryHelper.DeleteValue(subscriptionRegistryValueName, licenceRegistrySubKeyPath);
      RegistryHelper.DeleteValue(keyRegistryValueName, licenceRegistrySubKeyPath);
      RegistryHelper.DeleteValue(emailRegistryValueName, licenceRegistrySubKeyPath);
    }
    #endregion


    /// <summary>
    /// Returns the version number of the licence.
    /// </summary>
    public override int Version
    {
      get
      {
        // Taken from the base class's GetBits(8, 2) and cast to int.
        return (int)GetBits(8, 2);
      }
    }


    #region Static Methods
    /// <summary>
    /// Returns the current licence, as stored in the Registry, or null if there is
    /// no licence or if the Key string is an empty string
    /// </summary>
    /// <returns>The current licence.</returns>
    public static OnlineLicense GetCurrentLicense()
    {
      string subscriptionId;
      string key;
      string email;
      // Fails when the key is missing, empty or unreadable. The subscription id and email alone
      // are not enough.
      bool ok = GetLicenseFromRegistryOK(out subscriptionId, out key, out email);
      if (!ok)
      {
        // No valid licence found in Registry
        return null;
      }

      // If no cached licence.
      if (licenseCache == null)
      {
        licenseCache = new OnlineLicense(subscriptionId, email, key);
        return licenseCache;
      }

      // If licence is in the cache.
      if (licenseCache.Key == key)
      {
        return licenseCache;
      }

      // Replace cache with new licence.
      licenseCache.Dispose();
      licenseCache = new OnlineLicense(subscriptionId, email, key);
      return licenseCache;
    }


    /// <summary>
    /// Sets the licence held in the registry to the current licence instance.
    /// </summary>
    /// <param name="license">The current licence to store in the registry.</param>
    public static void SetCurrentLicence(OnlineLicense license)
    {
      // Dropping the cache makes the next GetCurrentLicense build a fresh instance from the values
      // written below. The values are written for the current user only.
      if (licenseCache != null)
      {
        licenseCache.Dispose();
        licenseCache = null;
      }
      SetLicenseInRegistryOK(false, license.SubscriptionId,  license.Key, license.Email);
    }


    /// <summary>
    /// Returns the Subscription id from the registry. Returns null if the registry value
    /// doesn't exist or it does but is an empty string.
    /// </summary>
    /// <returns>Subscription id.</returns>
    public static string GetSubscriptionId()
    {
      return RegistryHelper.GetLicenceString(subscriptionRegistryValueName, licenceRegistrySubKeyPath);
    }


    /// <summary>
    /// Returns the user email from the registry. Returns null if the registry value
    /// doesn't exist or it does but is an empty string.
    /// </summary>
    /// <returns>User email address.</returns>
    public static string GetEmail()
    {
      return RegistryHelper.GetLicenceString(emailRegistryValueName, licenceRegistrySubKeyPath);
    }

    /// <summary>
    /// Returns true if key retrieved, false if no key. Retrieves the user id and the key.
    /// </summary>
    /// <param name="subscriptionId">Receives the subscription id read from the registry.</param>
    /// <param name="key">Receives the key read from the registry.</param>
    /// <param name="email">Receives the email read from the registry.</param>
    /// <returns>True if a key that is not empty was read.</returns>
    private static bool GetLicenseFromRegistryOK(out string subscriptionId, out string key, out string email)
    {
      try
      {
        subscriptionId = GetSubscriptionId();
        key = RegistryHelper.GetLicenceString(keyRegistryValueName, licenceRegistrySubKeyPath);
        email = GetEmail();
      }
      catch (Exception exception)
      {
        OCL_Logging.Log.Error(exception, "Failed to get licence from registry");
        // After any failure all three outputs are null, so the caller sees no licence and not a
        // partial one.
        subscriptionId = key = email = null;
      }

      // The key is null if there is no registry setting or some other problem,
      // and empty if the registry value exists but is empty.
      return !string.IsNullOrEmpty(key);
    }


    /// <summary>
    /// Adds the key to the registry. Returns true if it worked, false if not. Adds the
    /// subscription id, the key and the email under the licence subkey.
    /// </summary>
    /// <param name="allUsers">True if the key value should be written and read all users,
    /// false if only the current one.</param>
    /// <param name="subscriptionId">The subscription id to write to the registry.</param>
    /// <param name="key">The key to write to the registry.</param>
    /// <param name="email">The email address to write to the registry.</param>
    /// <returns>True if the strings are written to the registry, false if not.</returns>
    private static bool SetLicenseInRegistryOK(bool allUsers, string subscriptionId, string key, string email)
    {
      try
      {
        // && stops at the first write that fails. Values written before it stay in the registry,
        // and later ones are not attempted.
        return RegistryHelper.SetLicenceStringOK(allUsers, subscriptionId, subscriptionRegistryValueName, licenceRegistrySubKeyPath) &&
               RegistryHelper.SetLicenceStringOK(allUsers, key, keyRegistryValueName, licenceRegistrySubKeyPath) &&
               RegistryHelper.SetLicenceStringOK(allUsers, email, emailRegistryValueName, licenceRegistrySubKeyPath);
      }
      catch (Exception exception)
      {
        OCL_Logging.Log.Error(exception, "Failed to set licence in registry.");
        return false;
      }
    }
    #endregion Static Methods


    #region Private Members
    /// <summary>
    /// The name of subscription identifier value within the registry.
    /// </summary>
    private const string subscriptionRegistryValueName = "Subscription";


    /// <summary>
    /// The name of licence key value within the registry.
    /// </summary>
    private const string keyRegistryValueName = "SubscriptionKey";


    /// <summary>
    /// The name of email address value within the registry.
    /// </summary>
    private const string emailRegistryValueName = "SubscriptionEmail";


    /// <summary>
    /// Registry subkey which contains licence information.
    /// </summary>
    private static readonly string licenceRegistrySubKeyPath = Path.Combine(RapidRedact.RegistryRoot, "1.0");


    /// <summary>
    /// Cache for the current licence. Permits us to re-use it.
    /// </summary>
    private static OnlineLicense licenseCache = null;
    #endregion Private Members
  }
}
