/*
 * Checks EVTARIX.CommonLib's about, splash and license forms and its license provider under Mono's
 * WinForms. Each form is built with its constructor. Its child controls are looked up by name with
 * Controls.Find, which searches nested containers. Their text, size, enabled state or dialog
 * result is then compared with the case's expectation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using EVTARIX.CommonLib;
using Xunit;

// The tests' windows share one X display through Mono's WinForms driver: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The attribute makes LicenseManager ask CLicenseProvider for a license whenever this class is
    /// checked.
    /// </summary>
    [LicenseProvider(typeof(CLicenseProvider))]
    public class LicensedThing
    {
        /// <summary>
        /// Validate throws LicenseException when the provider grants no license, so constructing
        /// the class fails.
        /// </summary>
        public LicensedThing() { LicenseManager.Validate(typeof(LicensedThing), this); }
    }

    public class CommonLibTests
    {
        [Theory]
        [InlineData("Z-NETWORK")]
        [InlineData("Z-TOOL")]
        [InlineData("z-tool 2.0")]
        [InlineData("Z-COMMANDER")]
        public void AboutBoxTakesTheSizeOfItsProductImage(string product)
        {
            using (FormAbout about = new FormAbout(product, "v1", "v2"))
            {
                Assert.NotNull(about.BackgroundImage);
                // For each product name, the form takes the exact width and height of the
                // background image chosen for it.
                Assert.Equal(about.BackgroundImage.Width, about.Width);
                Assert.Equal(about.BackgroundImage.Height, about.Height);
                Label version1 = (Label)about.Controls.Find("Version1LBL", true)[0];
                // Only a name equal to Z-TOOL 2.0 after upper-casing expects the closing line, so
                // z-tool 2.0 does and Z-TOOL does not.
                Assert.Equal(product.ToUpper() == "Z-TOOL 2.0", version1.Text.EndsWith("Powered by EVTARIX Z-Architect."));
            }
        }

        [Fact]
        public void SplashClosesItselfAfterItsTimeout()
        {
            FormSplash splash = new FormSplash("Z-NETWORK", "v1", "v2", 500);
            Stopwatch watch = Stopwatch.StartNew();
            // Run blocks until the splash closes itself. The 400 to 5000 ms range allows for timer
            // slack around the 500 ms timeout.
            Application.Run(splash);
            watch.Stop();
            Assert.True(splash.IsDisposed);
            Assert.InRange(watch.ElapsedMilliseconds, 400, 5000);
        }

        [Theory]
        [InlineData(true, 30, "expire in 30 days", true)]
        [InlineData(true, -1, "expired", true)]
        [InlineData(false, 0, "activated", false)]
        public void LicenceInfoShowsTheState(bool isExpireType, int daysLeft, string expected, bool canActivate)
        {
            using (FormLicenseInfo info = new FormLicenseInfo())
            {
                info.SetInfo(isExpireType, daysLeft);
                Assert.Contains(expected, info.Controls.Find("labelExpiredInfo", true)[0].Text);
                // Activation stays possible for a licence that expires or has expired, but not for
                // one already activated.
                Assert.Equal(canActivate, info.Controls.Find("buttonRegister", true)[0].Enabled);
            }
        }

        [Theory]
        [InlineData("buttonRegister", DialogResult.OK)]
        [InlineData("buttonClose", DialogResult.Cancel)]
        public void LicenceInfoActivateAnswersOkAndDoneCancel(string buttonName, DialogResult expected)
        {
            using (FormLicenseInfo info = new FormLicenseInfo())
            {
                info.SetInfo(true, 30);
                Button button = (Button)info.Controls.Find(buttonName, true)[0];
                // Clicking from Shown ends the modal loop with the button's DialogResult. A click
                // made before ShowDialog would leave it blocking.
                info.Shown += delegate { button.PerformClick(); };
                Assert.Equal(expected, info.ShowDialog());
            }
        }

        [Fact]
        public void LicenceCheckRefusesAClassGuardedByTheProvider()
        {
            // IsValid returns false without throwing, while the constructor throws.
            Assert.False(LicenseManager.IsValid(typeof(LicensedThing)));
            Assert.Throws<LicenseException>(() => new LicensedThing());
        }
    }
}
