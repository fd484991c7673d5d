/*
 * Switches LicenseManager.CurrentContext between design time and run time while constructing
 * providers. A design-time construction stores a key under typeof(WebExtender) and an entry that
 * ReadEntry reads back. A run-time context needs that key copied over before construction
 * succeeds. BackdateEntry(31) ages the trial past the 30 days the trial message names.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using BrariRen.Web.Extenders;
using Xunit;

namespace BrariRen.Tests
{
    /// <summary>
    /// The components' licensing through LicenseManager, as a host sets its context.
    /// </summary>
    public class LicensingTests : LicenceEntryTest
    {
        private static HostLicenseContext Use(LicenseUsageMode mode, HostLicenseContext keysFrom)
        {
            // Each call makes a new context; only the key stored under typeof(WebExtender) is
            // copied, and MaskProvider and AlertProvider both use it.
            HostLicenseContext context = new HostLicenseContext(mode, null);
            if (keysFrom != null)
                context.Keys[typeof(WebExtender)] = keysFrom.Keys[typeof(WebExtender)];
            LicenseManager.CurrentContext = context;
            return context;
        }

        [Fact]
        public void DesignTimeSavesTheTrialKeyThatRunTimeNeeds()
        {
            HostLicenseContext design = Use(LicenseUsageMode.Designtime, null);
            new MaskProvider().Dispose();
            Assert.NotNull(design.Keys[typeof(WebExtender)]);
            Assert.NotNull(this.ReadEntry());

            Use(LicenseUsageMode.Runtime, null);
            // At run time with no saved key, construction throws.
            Assert.Throws<LicenseException>(() => new MaskProvider());

            Use(LicenseUsageMode.Runtime, design);
            using (DialogAnswerer answerer = new DialogAnswerer())
            {
                new AlertProvider().Dispose();
                // The test expects the dialog text collected by answerer to contain the 30-day
                // trial notice.
                Assert.Contains("This trial license expires in 30 days.", answerer.All);
            }
        }

        [Fact]
        public void KeySavedFromAnExpiredTrialIsRefusedAtRunTime()
        {
            HostLicenseContext design = Use(LicenseUsageMode.Designtime, null);
            new MaskProvider().Dispose();
            this.BackdateEntry(31);
            // This design-time construction runs after the entry was aged 31 days, past the 30-day
            // trial.
            new MaskProvider().Dispose();

            Use(LicenseUsageMode.Runtime, design);
            using (DialogAnswerer answerer = new DialogAnswerer())
            {
                Assert.Throws<LicenseException>(() => new MaskProvider());
                Assert.Contains("has now expired", answerer.All);
            }
        }

        [Fact]
        public void InADesignerAnExpiredTrialGetsNoLicence()
        {
            Fake<IServiceProvider> designer = new Fake<IServiceProvider>();
            // A provider that answers IDesignerHost makes the context look like a designer; even
            // there, the expired trial is expected to throw.
            designer.Answer("GetService", args => (Type)args[0] == typeof(IDesignerHost) ? new Fake<IDesignerHost>().Object : null);
            Use(LicenseUsageMode.Designtime, null);
            new MaskProvider().Dispose();
            this.BackdateEntry(31);
            LicenseManager.CurrentContext = new HostLicenseContext(LicenseUsageMode.Designtime, designer.Object);
            using (DialogAnswerer answerer = new DialogAnswerer())
            {
                Assert.Throws<LicenseException>(() => new MaskProvider());
                Assert.Contains("has now expired", answerer.All);
            }
        }
    }
}
