/*
 * Checks the licence helper when no licence is installed: it reports no current licence, and every
 * Feature field is unlicensed. It refuses a key given directly, in a file, or as subscription
 * values in the product registry key. It also refuses an entered subscription it cannot verify,
 * whatever the settings say about watermarks and revalidation. The dialog-driven checks run on
 * their own STA thread, where an Application.Idle handler finds the visible subscription dialog
 * and error box and passes them to callbacks. The collection attribute keeps these tests from
 * running in parallel with others that change the same product registry keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RapidRedact.Licence_dialogs;
using Xunit;

namespace RapidRedact.Tests
{
    /// <summary>
    /// Job 8: with no licence on the machine nothing is licensed and the licence check refuses; no key is accepted,
    /// however it is given, and licence values are not read from the settings. The licence server is never reached.
    /// </summary>
    [Collection("Product registry")]
    public class LicensingTests
    {
        /// <summary>
        /// Registry path where the key test writes subscription values directly.
        /// </summary>
        private const string LicenceKey = @"Software\Lorrovik Systems\RapidRedact\1.0";

        [Fact]
        public void WithNoLicenceEveryFeatureIsOffAndTheCheckRefusesWhenTheSubscriptionDialogIsCancelled()
        {
            Assert.Null(LicenseHelper.Current);
            Assert.True(LicenseHelper.IsTrialLicense);
            // Reads every public static field of Feature by reflection, so new features are
            // covered without editing the test. NotEmpty stops the next check from passing on an
            // empty list.
            Feature[] features = typeof(Feature).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (Feature)f.GetValue(null)).ToArray();
            Assert.NotEmpty(features);
            Assert.DoesNotContain(features, f => f.Licensed);

            bool dialogSeen = false;
            // Cancelling must end the check with false. No error-box callback is passed because
            // the cancel path is expected to close without one.
            bool? result = CheckLicence(dialog =>
            {
                dialogSeen = true;
                dialog.DialogResult = DialogResult.Cancel;
            }, null);

            Assert.True(dialogSeen);
            Assert.False(result);
            // A refused check must not leave a licence behind.
            Assert.Null(LicenseHelper.Current);
        }

        [Fact]
        public void EveryKeyIsRefusedAsAValueAFileOrASubscriptionKey()
        {
            // A unique temporary path, removed in the finally block whether or not the asserts
            // pass.
            string file = Path.Combine(Path.GetTempPath(), "RR-LicensingTests-" + Guid.NewGuid().ToString("N") + ".rrl");
            using (var registry = new RegistryRestorer())
            {
                try
                {
                    // A key of all zeros is refused by the constructor itself.
                    Assert.Throws<ArgumentException>(() => new OfflineLicense("Test Customer", "Test Location", "0000-0000-0000-0000"));
                    // A licence file in key = value lines; building from the file must be refused
                    // too.
                    File.WriteAllText(file, "Customer = Test Customer\nLocation = Test Location\nKey = 1234-5678-9ABC-DEFG\n");
                    Assert.Throws<ArgumentException>(() => new OfflineLicense(file));

                    // Subscription values written straight into the registry must not be picked up
                    // as a licence or turn on any feature.
                    registry.Set(LicenceKey, "Subscription", "S-1");
                    registry.Set(LicenceKey, "SubscriptionEmail", "user@example.com");
                    registry.Set(LicenceKey, "SubscriptionKey", "0000-0000-0000-0000");
                    Assert.Null(LicenseHelper.Current);
                    Assert.False(Feature.OCR.Licensed);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void AnEnteredSubscriptionThatTheServerCannotCheckIsRefusedWhateverTheSettingsSay()
        {
            using (var registry = new RegistryRestorer())
            {
                // If these values were trusted, the next validation would be a year away and the
                // watermark would be off with empty text. The last asserts show they are
                // overridden.
                registry.Set(RegistryRestorer.SettingsKey, "ValidateNext", DateTime.Now.AddYears(1).ToString());
                registry.Set(RegistryRestorer.SettingsKey, "AddWatermark", 0);
                registry.Set(RegistryRestorer.SettingsKey, "TrialLicenseWatermarkText", "");

                string error = null;
                bool? result = CheckLicence(dialog =>
                {
                    dialog.SubscriptionId = "S-1";
                    dialog.Email = "user@example.com";
                    // Clicking OK submits the subscription, and the check then fails because the
                    // server cannot be reached.
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "&OK").PerformClick();
                }, box =>
                {
                    // Mono's message box draws its text itself: it is a field of the form
                    error = string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                    box.Close();
                });

                Assert.False(result);
                Assert.Contains("Unable to communicate with the License Server", error);
                // The failed check leaves the watermark on with its trial text, despite the
                // settings written above.
                Assert.True(Settings.AddWatermark);
                Assert.Equal("Trial Version", Settings.WatermarkText);
            }
        }

        /// <summary>Runs the licence check, answering its subscription dialog and closing its "License Error" box.</summary>
        private static bool? CheckLicence(Action<FormEnterSubscription> answer, Action<Form> errorBox)
        {
            // Stays null if the thread never finishes the check.
            bool? result = null;
            var thread = new Thread(() =>
            {
                // Idle fires from the message loop each dialog runs on this thread, so the handler
                // reaches the dialog once it is shown. The Visible filter skips forms not yet on
                // screen or already hidden.
                EventHandler idle = (sender, e) =>
                {
                    FormEnterSubscription dialog = Application.OpenForms.OfType<FormEnterSubscription>().FirstOrDefault(f => f.Visible);
                    if (dialog != null)
                    {
                        answer(dialog);
                    }
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "License Error" && f.Visible);
                    if (box != null)
                    {
                        errorBox(box);
                    }
                };
                // Application.Idle handlers belong to the calling thread, so the handler must be
                // attached inside the worker thread. It is removed in finally even if the check
                // throws.
                Application.Idle += idle;
                try
                {
                    result = LicenseHelper.LicenceChecksOutOk(null, true);
                }
                finally
                {
                    Application.Idle -= idle;
                }
            });
            // WinForms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, a dialog that never closes cannot keep the test process
            // alive after the join times out.
            thread.IsBackground = true;
            thread.Start();

            // The join fails the test after 120 seconds instead of hanging the run.
            Assert.True(thread.Join(TimeSpan.FromSeconds(120)), "The licence check did not end.");
            return result;
        }
    }
}
