using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OCL_Licensing;
using OCL_Logging;
using OCL_Persist;
using RapidRedact.Licence_dialogs;
using RapidRedact.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace RapidRedact
{
    /// <summary>
    /// Static front for the offline licence and the online licence from the License Server. Each
    /// setter clears the other kind, so at most one is set after a set call.
    /// </summary>
    public sealed class LicenseHelper
    {
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Gets the current license.  May be either:
        /// - Offline (local) License; or
        /// - Online License (fetched from License Server).
        /// This can return null if no offline or online license is available yet.
        /// </summary>
        public static LorrovikLicence Current
        {
            get
            {
                // Every read reloads both licences from persisted state and overwrites the cached
                // fields. Online takes precedence.
                RefreshCurrentLicense();
                if (_onlineLicense != null)
                {
                    return _onlineLicense;
                }
                else
                {
                    return _offlineLicense;
                }
            }
        }

        /// <summary>
        /// Top level test for if we are using a trial license.
        /// </summary>
        public static bool IsTrialLicense
        {
            get
            {
                // Having no licence at all counts as a trial.
                if (_onlineLicense != null)
                {
                    return _onlineLicense.IsTrialLicense;
                }
                return _offlineLicense == null || _offlineLicense.IsTrialLicense;
            }
        }

        /// <summary>
        /// Gets the URL for the purchase page for the reseller.  This will be 
        /// acquired from the license server.  Defaults to the global purchase page.
        /// This needs to be a property so dialogs that display it can refresh it correctly.
        /// </summary>
        public static string PurchasePageUrl { get { return _purchasePageUrl; } }

        /// <summary>
        /// Top level for if SendMachineInfo is true.
        /// </summary>
        public static bool SendMachineInfo 
        {
            get
            {
                if (_onlineLicense != null)
                {
                    return _onlineLicense.SendMachineInfo;
                }
                
                // Having no licence at all counts as true.
                return _offlineLicense == null || _offlineLicense.SendMachineInfo;
            }
        }

        /// <summary>
        /// Sets the current license to be an offline license that was loaded from a key file.
        /// The method that installed the key file needs to set the current licence to
        /// the license represented by the key file.
        /// </summary>
        public static void SetCurrentOfflineLicense(OfflineLicense license)
        {
            // license must not be null, because IsTrialLicense is read after it is stored. The
            // persisted online licence must be cleared too, or the next refresh in Current would
            // bring it back ahead of this one.
            _offlineLicense = license;
            OfflineLicense.SetCurrentLicence(license);
            Settings.AdjustTrialSettings(_offlineLicense.IsTrialLicense);
            _onlineLicense = null;
            OnlineLicense.Clear();
        }

        /// <summary>
        /// Sets _onlineLicense.  This might be because:
        /// - The user entered a new subscriptionId; or
        /// - The License Server is issuing a new license key.
        /// </summary>
        /// <param name="owner">Owner window for error messagebox.</param>
        public static bool SetCurrentOnlineLicense(IWin32Window owner, string subscriptionId, string email, string key)
        {
            try
            {
                // A DO_OK response without a key still installs an online licence, using the fixed
                // key below.
                if (key == null)
                {
                    Log.Error("OK license response from server doesn't contain key, falling back on hardcoded key");
                    key = "YOUR_FALLBACK_LICENSE_KEY";
                }

                Log.Verbose("Setting current online license key");
                // If construction throws, neither licence changes. The error is shown at level 2,
                // which is never suppressed.
                _onlineLicense = new OnlineLicense(subscriptionId, email, key);
                OnlineLicense.SetCurrentLicence(_onlineLicense);
                Settings.AdjustTrialSettings(_onlineLicense.IsTrialLicense);
                _offlineLicense = null;
                OfflineLicense.Clear();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to set current license");
                DisplayMessage(owner, 2, ex.Message, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point for getting a checked out "installed" license.  This will invoke all aspects
        /// of the license wizard GUI as needed (eg, by prompting for a subscription id or
        /// by showing a license expiring in XX days message.
        /// If the app cannot continue (eg, due to a terminal license error), this will return false.
        /// </summary>
        /// <param name="owner">Owner window for error messageboxes.</param>
        public static bool LicenceChecksOutOk(IWin32Window owner, bool showWarnings)
        {
            Notifier notifier = new MessageBoxNotifier(owner);
            // Only one of these checks runs, in this order: expired, trial warning, expiry
            // warning. This path never contacts the server.
            if (_offlineLicense != null && _onlineLicense == null)
            {
                // Have an offline license.
                if (_offlineLicense.IsExpired)
                {
                    return ReplaceExpiredLicenceOk(owner, notifier);
                }
                if (showWarnings && _offlineLicense.IsTrialLicense)
                {
                    return ShowEvaluationWarning(owner, notifier);
                }
                if (showWarnings && _offlineLicense.HasExpiry)
                {
                    return EnsureExpiryWarningShown(owner, notifier);
                }
                return true;
            }

            // Otherwise, check the license server
            string title = $"Welcome to {RapidRedact.ProductName}";
            // An existing online licence supplies id and email without prompting.
            string subscriptionId = _onlineLicense?.SubscriptionId;
            string email = _onlineLicense?.Email;
            if (_onlineLicense == null)
            {
                if (!GetSubscriptionIdOk(owner, notifier, title, ref subscriptionId, ref email))
                {
                    return false;
                }
            }
            // Uses the cached fields, not Current, so it relies on the refresh done when the type
            // is initialised or on a prior read of Current.
            return LicenseServerChecksOutOk(owner, showWarnings, subscriptionId, email);
        }

        /// <summary>
        /// Logs environment information to the license server.
        /// </summary>
        /// <param name="info">Key-value pairs representing information being logged.</param>
        public static void LogInfo(string subscriptionId, string email, Dictionary<string, object> info)
        {
            Dictionary<string, object> requestBody = CreateCommonRequestBody(subscriptionId, email);
            requestBody.Add("info", info);
            // The request is skipped only if building the body throws. Send failures are caught
            // inside SendRequest and the response is discarded.
            EnsureTlsOnePointTwo();
            SendRequest(GetRootUrl(), "v1/logInfo", requestBody);
        }

        /// <summary>
        /// Simple wrapper around LogInfo() to support logging number of finalized pages.
        /// </summary>
        /// <param name="pagesFinalized">Number of pages that were just finalized.</param>
        public static void LogFinalizedPages(int pagesFinalized)
        {
            // Don't spend any time if we don't even have a LS license.
            if (_onlineLicense == null)
                return;

            var logDict = new Dictionary<string, object> { { "pagesFinalized", pagesFinalized } };
            LogInfo(_onlineLicense.SubscriptionId, _onlineLicense.Email, logDict);
        }

        public static void ChangeOnlineLicense(IWin32Window owner)
        {
            Notifier notifier = new MessageBoxNotifier(owner);
            string title = $"Change {RapidRedact.ProductName} subscription";
            string subscriptionId = _onlineLicense?.SubscriptionId;
            string email = _onlineLicense?.Email;
            // Cancelling leaves the licences unchanged. The result of the server check is not used
            // here.
            if (!GetSubscriptionIdOk(owner, notifier, title, ref subscriptionId, ref email))
                return;
            LicenseServerChecksOutOk(owner, true, subscriptionId, email);
        }

        /// <summary>
        /// Since we're communicating over Azure web services on web port 443 we need to
        /// make sure we're using the right protocol.
        /// </summary>
        private static void EnsureTlsOnePointTwo()
        {
            // SecurityProtocol is process-wide. Assigning it replaces the enabled protocols rather
            // than adding one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        private static string GetRootUrl()
        {
            if (Settings.TargetStaging)
                return _stagingRootUrl;
            return _rootUrl;
        }

        private static string GetCertSubject()
        {
            if (Settings.TargetStaging)
                return _stagingCertSubject;
            return _certSubject; 
        }

        /// <summary>
        /// Performs the actual License Server checks.  If the License Server can't be reached,
        /// the check only passes while we are still within the grace period.
        /// </summary>
        private static bool LicenseServerChecksOutOk(IWin32Window owner, bool showWarnings, string subscriptionId, string email)
        {
            Notifier notifier = new MessageBoxNotifier(owner);

            EnsureTlsOnePointTwo();

            Dictionary<string, object> requestBody = CreateRequestBody(subscriptionId, email);
            JObject responseJson = SendRequest(GetRootUrl(), "v1/licensechecks", requestBody);

            // Null covers network errors, non-success statuses, an empty body and unparsable JSON.
            // All are treated as the server being unreachable.
            if (responseJson == null)
            {
                // Passes until the ValidateNext time saved by the last DO_OK response, which
                // defaults to seven days after it.
                if (InGracePeriod())
                {
                    return true;
                }
                else
                {
                    string conn = "Unable to communicate with the License Server. {0}{0}" +
                                  "Please check you have internet connectivity and your firewall isn't preventing {1} from contacting " +
                                  "licensing.example on port 443. {0}{0}If you require assistance please report this message to your system administrator or {1} Support.";
                    notifier.ShowError("License Error", String.Format(conn, Environment.NewLine, RapidRedact.ProductName));
                    return false;
                }
            }

            int? code = responseJson["code"]?.ToObject<int>();
            string displayTitle = String.Empty;
            string displayMessage = String.Empty;
            int displayMessageLevel = 0;
            string redactUrl = "";

            GetDisplayMessageAndLevel(responseJson, out displayTitle, out displayMessage, out displayMessageLevel, out redactUrl);
            // Once the server sends a purchase URL, it stays for the rest of the process.
            if (redactUrl != "")
            {
                _purchasePageUrl = redactUrl;
            }

            if (code != null)
            {
                switch (code)
                {
                    // DO_OK
                    case 0:
                        // The schedule is saved before the key is installed, so the grace period
                        // and product-info dates advance even if installing fails.
                        SetValidatingNext(responseJson["licenseInfo"]?["nextLC"]?.ToObject<string>());
                        SendProductInfoWhen(responseJson["licenseInfo"]?["nextPI"]?.ToObject<string>());
                        Settings.TrialLicenseWatermarkText = responseJson["licenseInfo"]?["trialWatermark"]?.ToString();
                        
                        // DO_OK code (0):  response overrides offline license selection.
                        DisplayMessage(owner, displayMessageLevel, displayMessage, showWarnings, displayTitle);
                        // The message is shown before installing, so an install error appears
                        // after it.
                        return SetCurrentOnlineLicense(owner, subscriptionId, email, responseJson["licenseInfo"]?["key"]?.ToObject<string>());

                    // DO_ASK_ID
                    case 1:
                        DisplayMessage(owner, displayMessageLevel, displayMessage, showWarnings, displayTitle);
                        displayTitle = $"{RapidRedact.ProductName} subscription";
                        if (!GetSubscriptionIdOk(owner, notifier, displayTitle, ref subscriptionId, ref email))
                        {
                            return false;
                        }
                        // Repeats while the server answers DO_ASK_ID and the user keeps pressing
                        // OK. Cancel ends it with false.
                        return LicenseServerChecksOutOk(owner, showWarnings, subscriptionId, email);

                    default:
                        break;
                }
            }

            // A missing or unknown code fails the check without showing the server's message.
            Log.Error($"Unrecognized code from license server: '{code}'");
            return false;
        }

        /// <summary>
        /// All parameters are output-only.
        /// </summary>
        private static void GetDisplayMessageAndLevel(JObject responseJson, out string displayTitle, out string displayMessage, out int displayMessageLevel, out string redactUrl)
        {
            // These properties can be absent.
            displayTitle = responseJson["displayTitle"]?.ToObject<string>() ?? "";
            displayMessage = responseJson["displayMessage"]?.ToObject<string>() ?? "";
            // A missing level is treated as 0, information.
            displayMessageLevel = responseJson["displayMessageLevel"]?.ToObject<int>() ?? 0;
            redactUrl = responseJson["purchasePageUrl"]?.ToObject<string>() ?? "";
        }

        private static bool IsMarkdownMessage(string displayMessage)
        {
            return FormMarkdownLicenseResponse.MessageHasMarkdownLinks(displayMessage);
        }

        private static void DisplayMarkdownMessage(IWin32Window owner, int displayMessageLevel, string displayMessage, string title)
        {
            if (string.IsNullOrEmpty(displayMessage))
            {
                return;
            }

            // If title wasn't supplied by the server, use a generic one based on the severity of the message.
            if (string.IsNullOrEmpty(title))
            {
                // Levels 0 to 2 map to information, warning and error. Any other level gets a
                // generic title.
                switch (displayMessageLevel)
                {
                    case 0:
                        title = "License Information";
                        break;
                    case 1:
                        title = "License Warning";
                        break;
                    case 2:
                        title = "License Error";
                        break;
                    default:
                        title = "License Message";
                        break;
                }
            }

            FormMarkdownLicenseResponse dlg = new FormMarkdownLicenseResponse(title, displayMessage, new MessageBoxNotifier(owner));
            dlg.ShowDialog(owner);
        }

        private static void DisplayMessage(IWin32Window owner, int displayMessageLevel, string displayMessage, bool showWarnings, string title="")
        {
            if (string.IsNullOrEmpty(displayMessage))
            {
                return;
            }

            // Always show errors, supress warnings and infos (level 0,1) if not showWarnings.
            if (displayMessageLevel < 2 && !showWarnings) { return; }

            if (IsMarkdownMessage(displayMessage))
            {
                DisplayMarkdownMessage(owner, displayMessageLevel, displayMessage, title);
                return;
            }

            // A new tray icon is created for each non-markdown message. Only level 2 uses a modal
            // box owned by owner.
            Notifier notifier = new TrayIconNotifier(new NotifyIcon() { Icon = Resources.Icon, Visible = true });
            switch (displayMessageLevel)
            {
                case 0:
                {
                    notifier.ShowInfo("License Information", displayMessage);
                    break;
                }
                case 1:
                {
                    notifier.ShowWarning("License Warning", displayMessage);
                    break;
                }
                case 2:
                {
                    Notifier popupNotifier = new MessageBoxNotifier(owner);
                    popupNotifier.ShowError("License Error", displayMessage);
                    break;
                }
                default:
                {
                    notifier.ShowMessage("License Message", displayMessage);
                    break;
                }
            }
        }

        /// <summary>
        /// Sent with a licence check only after Settings.SendProductInfoWhen has passed.
        /// </summary>
        internal static Dictionary<string, object> GetProductInfo()
        {
            // This is a continuation of min/max screen dimension PS-11265
            string archType = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            var productInfo = new Dictionary<string, object>();
            productInfo.Add("version", RapidRedact.AssemblyVersion.ToString());
            productInfo.Add("machineId", RapidRedact.GetMachineGuid());
            productInfo.Add("architecture", archType);
            productInfo.Add("windows", Environment.OSVersion.Version.ToString());
            // Null when the variable is unset, which serialises as JSON null.
            productInfo.Add("termSvcs", Environment.GetEnvironmentVariable("SessionName"));
            productInfo.Add("touch", GetMaxTouches());
            try
            {
                // Monitor details are optional. A failure is logged and the key is left out.
                Dictionary<string, object> monitorInfo = GetMonitorInfo();
                productInfo.Add("monitorInfo", monitorInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetMonitorInfo failed");
            }

            // PS-11665 also send user theme
            productInfo.Add("lightTheme", Settings.LightTheme);

            return productInfo;
        }

        internal static Dictionary<string, object> CreateCommonRequestBody(string subscriptionId, string email)
        {
            // userId is the account SID string on .NET and the plain user name on Mono. clientTime
            // uses the "O" round-trip format with the local offset.
            var requestBody = new Dictionary<string, object>
            {
                { "licenseId", subscriptionId },
                { "productId", "OR" },
                { "productVersion", RapidRedact.AssemblyVersion.ToString() },
                { "userName", WindowsIdentity.GetCurrent().Name},
                { "userId", Type.GetType("Mono.Runtime") == null ? WindowsIdentity.GetCurrent().User.ToString() : Environment.UserName},
                { "userEmail", email },
                { "clientTime", $"{DateTime.Now.ToString("O", CultureInfo.InvariantCulture)}" }
            };
            return requestBody;
        }

        internal static Dictionary<string, object> CreateRequestBody(string subscriptionId, string email)
        {
            Dictionary<string, object> requestBody = CreateCommonRequestBody(subscriptionId, email);
            requestBody.Add("longDateFormat", $"{CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern}");
            // The LCID is sent as four hex digits, e.g. 1033 becomes "0409".
            requestBody.Add("language", $"{CultureInfo.CurrentUICulture.LCID:X4}");
            // Ensure we are suitably respectful of user's data - Don't constantly spam the product info every time license checks, instead, do it every month.
            if (DateTime.UtcNow > Settings.SendProductInfoWhen)
            {
                requestBody.Add("productInfo", GetProductInfo());
            }
            return requestBody;
        }

        /// <summary>
        /// Method to send request for JSON payload to License Server and retrieve a response body as a parsed JSON.
        /// If the request attempt fails for any reason, returns null.
        /// </summary>
        private static JObject SendRequest(string rootUrl, string endpoint, Dictionary<string, object> requestBody)
        {
            string url = $"{rootUrl}/api/{endpoint}";
            try
            {
                // Time the requests to aid PS-11149-WIP031.1
                using (LogTimer requestTimer = new LogTimer(endpoint))
                {
                    string data = Post(url, JsonConvert.SerializeObject(requestBody), "application/json");

                    if (string.IsNullOrEmpty(data))
                    {
                        return null;
                    }

                    return JObject.Parse(data);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "SendRequest failed");
                return null;
            }
        }

        private static string Post(string uri, string data, string contentType)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Proxy = WebRequest.DefaultWebProxy;
            webRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Method = "POST";
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            webRequest.ContentType = contentType;
            webRequest.ContentLength = dataBytes.Length;

            // Certificate check (for successful HTTP request).
            webRequest.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(
                    delegate (
                    object sender,
                    X509Certificate cert,
                    X509Chain chain,
                    System.Net.Security.SslPolicyErrors error)
                    {
                        // Normal chain and name validation must pass first. The subject test then
                        // accepts only certificates whose subject contains the expected text, as a
                        // substring match.
                        if (error != System.Net.Security.SslPolicyErrors.None)
                        {
                            return false;
                        }
                        X509Certificate2 x509cert = new X509Certificate2(cert);
                        return x509cert.Subject.Contains(GetCertSubject());
                    });

            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(dataBytes, 0, dataBytes.Length);
            }

            // GetResponse throws for non-success HTTP statuses. SendRequest turns that into null.
            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// These initialisers must stay above instance, or they would run after its constructor and
        /// overwrite what it loaded.
        /// </summary>
        private static OnlineLicense _onlineLicense = null;
        private static OfflineLicense _offlineLicense = null;
        /// <summary>
        /// Default purchase page, replaced by purchasePageUrl from a server response.
        /// </summary>
        private static string _purchasePageUrl = "www.vendor.example/products/redactor";
        private static readonly string _rootUrl = "https://licensing.example";
        private static readonly string _certSubject = "CN=licensing.example";
        private static readonly string _stagingRootUrl = "https://licensing-staging.example";
        private static readonly string _stagingCertSubject = "CN=*.azurewebsites.net";

        /// <summary>
        /// Refreshes both _onlineLicense and _offlineLicense from the persisted state - see
        /// OnlineLicense.GetCurrentLicense() and OfflineLicense.GetCurrentLicense()
        /// </summary>
        private static void RefreshCurrentLicense()
        {
            // On failure the fields keep their old values, and the online one may already have
            // been replaced while the offline one was not.
            try
            {
                using (new LogTimer("RefreshCurrentLicense"))
                {
                    // Set _onlineLicense and _offlineLicense from the current values
                    _onlineLicense = OnlineLicense.GetCurrentLicense();
                    _offlineLicense = OfflineLicense.GetCurrentLicense();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to refresh current online or offline license");
            }
        }

        /// <summary>
        /// Shows a dialog to enter a new subscriptionId.
        /// </summary>
        private static bool GetSubscriptionIdOk(IWin32Window owner, Notifier notifier, string title, ref string subscriptionId, ref string email)
        {
            FormEnterSubscription dlg = new FormEnterSubscription(title, notifier);
            dlg.SubscriptionId = subscriptionId;
            dlg.Email = email;
            var result = dlg.ShowDialog(owner);
            // Values are copied back even on cancel. Callers use them only when the result is OK.
            subscriptionId = dlg.SubscriptionId;
            email = dlg.Email;

            return (result == DialogResult.OK);
        }

        private static bool ReplaceExpiredLicenceOk(IWin32Window owner, Notifier notifier)
        {
            // Construct the detail line:
            StringBuilder detailSb = new StringBuilder();
            string message = "Your license has expired. If you would like to continue using {0}, please visit ";
            detailSb.Append(String.Format(message, "Contoso Redactor"));
            // The offset is taken before the URL is appended, so the link covers exactly the URL
            // text.
            int linkBase = detailSb.Length;
            detailSb.Append(RapidRedact.ContactUrl);
            int linkLength = RapidRedact.ContactUrl.Length;
            detailSb.AppendLine(" to purchase a license.");
            detailSb.AppendLine();
            message = "Already purchased a license? Enter the details here to continue using {0}.";
            detailSb.Append(String.Format(message, "Contoso Redactor"));

            FormEnterLicense dlg = new FormEnterLicense("License Expired", detailSb.ToString(), notifier, linkBase, linkLength);
            return (dlg.ShowDialog(owner) == DialogResult.OK);
        }

        /// <summary>
        /// Called for an offline trial license.
        /// </summary>
        private static bool ShowEvaluationWarning(IWin32Window owner, Notifier notifier)
        {
            string message = $"You are using a trial version of {"Contoso Redactor"}.";
            if (_offlineLicense.HasExpiry)
            {
                // Truncated toward zero, so 2.9 days left shows as 2.
                int daysLeft = (int)(_offlineLicense.ExpiryDate - DateTime.Now).TotalDays;
                message += $" This trial will expire on {_offlineLicense.ExpiryDate.ToLongDateString()}, you have {daysLeft} days remaining.";
            }

            FormLicenseWarning dlg = new FormLicenseWarning("Trial License", message, notifier, "&Continue with trial");
            dlg.ShowDialog(owner);
            // Always true, so a trial never blocks startup here.
            return true;
        }

        /// <summary>
        /// Called for any offline license with an expiry; warns once a day when it is less than 14 days away.
        /// </summary>
        private static bool EnsureExpiryWarningShown(IWin32Window owner, Notifier notifier)
        {
            var done = new OncePerDay("Show licence expiry warning");
            // Counted from today's midnight. The warning appears when 13 or fewer whole days
            // remain, at most once per day.
            int daysLeft = (int)(_offlineLicense.ExpiryDate - DateTime.Now.Date).TotalDays;
            if (!done.Done && daysLeft < 14)
            {
                ShowExpiryWarning(owner, notifier);
                done.Done = true;
            }
            return true;
        }

        private static void ShowExpiryWarning(IWin32Window owner, Notifier notifier)
        {
            int daysLeft = (int)(_offlineLicense.ExpiryDate - DateTime.Now.Date).TotalDays;
            string message = $"Your {"Contoso Redactor"} license will expire on {_offlineLicense.ExpiryDate.ToLongDateString()}, you have {daysLeft} days remaining.";
            FormLicenseWarning dlg = new FormLicenseWarning("License Expiring Soon", message, notifier);
            dlg.ShowDialog(owner);
        }

        private static void SetValidatingNext(string nextStr)
        {
            try
            {
                // Defaults to seven days from now when the server sends no nextLC. An unparsable
                // value throws before the assignment, so the previously saved time is kept.
                DateTime next = DateTime.UtcNow.AddDays(7);
                if (!string.IsNullOrEmpty(nextStr))
                {
                    next = DateTime.Parse(nextStr);
                }
                // Stored in the current culture's format. InGracePeriod parses it back the same
                // way.
                Settings.ValidateNext = Convert.ToString(next);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SetValidatingNext failed");
            }
        }

        internal static void SendProductInfoWhen(string nextPI)
        {
            var monthFromNow = DateTime.UtcNow.AddMonths(1);
            try
            {
                if (!string.IsNullOrEmpty(nextPI))
                {
                    // Unlike SetValidatingNext, a bad nextPI is logged and the one-month default
                    // is still saved.
                    monthFromNow = DateTime.Parse(nextPI);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to parse nextPI '{nextPI}'");
            }

            Settings.SendProductInfoWhen = monthFromNow;
        }

        private static bool InGracePeriod()
        {
            try
            {
                var nextStr = Settings.ValidateNext;
                if (string.IsNullOrEmpty(nextStr))
                {
                    // With nothing saved there is no grace, so the first check needs the server.
                    return false;
                }
                DateTime next = DateTime.Parse(nextStr);
                DateTime now = DateTime.Now;
                return now <= next;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "In grace period check failed");
                return false;
            }
        }

        private static string GetMaxTouches()
        {
            // user32 is only called off Mono. Mono always reports "0".
            return Type.GetType("Mono.Runtime") == null ? GetSystemMetrics(95).ToString() : "0";
        }

        /// <summary>
        /// See https://msdn.microsoft.com/en-us/library/windows/desktop/dd368209(v=vs.85).aspx
        /// scree count, primary, resolution, colour depth
        /// </summary>
        private static Dictionary<string, object> GetMonitorInfo()
        {
            var monitorInfoDict = new Dictionary<string, object>();
            // "count" plus "screen1" to "screenN", numbered from 1. All values are strings.
            monitorInfoDict["count"] = Screen.AllScreens.Length.ToString();
            int i = 1;
            foreach (Screen screen in Screen.AllScreens)
            {
                var screenDict = new Dictionary<string, object>();
                screenDict.Add("primary", screen.Primary.ToString());
                screenDict.Add("width", screen.Bounds.Width.ToString());
                screenDict.Add("height", screen.Bounds.Height.ToString());
                screenDict.Add("bitsPerPixel", screen.BitsPerPixel.ToString());
                monitorInfoDict.Add($"screen{i}", screenDict);
                i++;
            }
            return monitorInfoDict;
        }

        private LicenseHelper()
        {
            Log.Info("LicenseHelper constructor called");
            RefreshCurrentLicense();
        }

        /// <summary>
        /// Must stay the last static initialiser, because initialisers run in textual order. It
        /// loads both licences when the type is first used.
        /// </summary>
        private static readonly LicenseHelper instance = new LicenseHelper();
    }
}
