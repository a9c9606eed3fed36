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
    /// Job 8: with no licence on the machine nothing is licensed and the licence check refuses; offline licence keys
    /// and files that are not valid are refused. No valid key is made here and the licence server is never reached.
    /// </summary>
    [Collection("Product registry")]
    public class LicensingTests
    {
        [Fact]
        public void WithNoLicenceEveryFeatureIsOffAndTheCheckRefusesWhenTheSubscriptionDialogIsCancelled()
        {
            Assert.Null(LicenseHelper.Current);
            Assert.True(LicenseHelper.IsTrialLicense);
            Feature[] features = typeof(Feature).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (Feature)f.GetValue(null)).ToArray();
            Assert.NotEmpty(features);
            Assert.DoesNotContain(features, f => f.Licensed);

            bool? result = null;
            bool dialogSeen = false;
            var thread = new Thread(() =>
            {
                EventHandler cancelDialog = (sender, e) =>
                {
                    FormEnterSubscription dialog = Application.OpenForms.OfType<FormEnterSubscription>().FirstOrDefault();
                    if (dialog != null && dialog.Visible)
                    {
                        dialogSeen = true;
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                };
                Application.Idle += cancelDialog;
                try
                {
                    result = LicenseHelper.LicenceChecksOutOk(null, true);
                }
                finally
                {
                    Application.Idle -= cancelDialog;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "The subscription dialog was not closed.");
            Assert.True(dialogSeen);
            Assert.False(result);
            Assert.Null(LicenseHelper.Current);
        }

        [Fact]
        public void OfflineLicenceRefusesAGarbageKeyAndANonLicenceFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "RR-LicensingTests-" + Guid.NewGuid().ToString("N") + ".rrl");
            try
            {
                Assert.Throws<ArgumentException>(() => new OfflineLicense("Test Customer", "Test Location", "NOT-A-KEY!"));
                Assert.Throws<ArgumentException>(() => new OfflineLicense("Test Customer", "Test Location", "0000-0000-0000-0000"));

                File.WriteAllText(file, "Customer = Test Customer\nLocation = Test Location\n");
                Assert.Throws<ArgumentException>(() => new OfflineLicense(file));

                File.AppendAllText(file, "Key = 1234-5678-9ABC-DEFG\n");
                Assert.Throws<ArgumentException>(() => new OfflineLicense(file));

                Assert.Null(OfflineLicense.GetCurrentLicense());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
