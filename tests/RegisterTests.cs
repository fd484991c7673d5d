/*
 * Runs the Register assembly's entry point in-process while DialogAnswerer answers its dialogs.
 * Each test then checks the dialog texts, the licence entry (decoded through the provider's
 * private members) and the mailing-list file. The base constructor removes the entry before each
 * test, and Dispose restores it afterwards. Within a test the order of steps matters, because each
 * Start leaves an entry that the next Start reads.
 */
using System;
using System.Reflection;
using Xunit;

namespace BrariRen.Tests
{
    /// <summary>
    /// The Register program's own start, against the mailing-list stand-in.
    /// </summary>
    public class RegisterTests : LicenceEntryTest
    {
        // The list file as the test found it; reading it starts the stand-in
        private readonly string m_list = MailListSite.List;

        /// <summary>
        /// Answers are used in dialog order and a null answer clicks Cancel. Once answers run out,
        /// a dialog with a text box gets "" and OK. Returns every dialog's title and rich text,
        /// joined by newlines.
        /// </summary>
        private static string Start(params string[] answers)
        {
            using (DialogAnswerer answerer = new DialogAnswerer(answers))
            {
                // Main runs synchronously with empty args, so the answerer must already be hooked
                // to Application.Idle and is unhooked when the using block ends.
                Assembly.Load("Register").EntryPoint.Invoke(null, new object[] { new string[0] });
                return answerer.All;
            }
        }

        private string RequestFirst
        {
            get { return (string)this.Call("ELNEROTrialLicenseProductRegistrationModeStringRequestFirst"); }
        }

        [Fact]
        public void FirstStartWritesTrialEntryAndAsksForAnAddress()
        {
            // Passing new string[] { null } supplies one null answer, not a null params array, so
            // the address dialog is cancelled.
            string said = Start(new string[] { null });
            Assert.Contains("BrariRen Email Registration|Thank you for trying the BrariRen trial.", said);
            string[] entry = this.ReadEntry();
            Assert.Equal(this.Call("ELNEROTrialLicenseModeString"), entry[1]);
            // Field 2 holds the trial start as a short date string, the same format BackdateEntry
            // writes.
            Assert.Equal(DateTime.Now.ToShortDateString(), entry[2]);
            Assert.Equal(this.RequestFirst, entry[3]);
        }

        [Fact]
        public void EmptyAddressOrCancelPostsNothingAndTheNextStartAsksAgain()
        {
            // An empty answer fills nothing and clicks OK.
            Assert.DoesNotContain("Product License", Start(""));
            string said = Start(new string[] { null });
            Assert.Contains("Email Registration", said);
            Assert.DoesNotContain("Product License", said);
            // m_list was read before any Start, so equality shows nothing was appended to the
            // list.
            Assert.Equal(this.m_list, MailListSite.List);
            Assert.Equal(this.RequestFirst, this.ReadEntry()[3]);
        }

        [Fact]
        public void AddressRefusedBySiteIsReportedAndTheNextStartAsksAgain()
        {
            Assert.Contains("Sorry, we could not register your interest in BrariRen", Start("nobody"));
            Assert.Equal(this.m_list, MailListSite.List);
            Assert.Equal(this.RequestFirst, this.ReadEntry()[3]);
        }

        [Fact]
        public void AddressTakenIsListedAndTheNextStartShowsTheTrialDays()
        {
            Assert.Contains("Thank you for registering interest in BrariRen.", Start("someone@example.com"));
            // Each listed line is the address, a tab, the product name and a newline.
            Assert.Equal(this.m_list + "someone@example.com\tBrariRen" + Environment.NewLine, MailListSite.List);
            Assert.NotEqual(this.RequestFirst, this.ReadEntry()[3]);
            string said = Start();
            Assert.Contains("BrariRen Licensing Notification|This trial license expires in 30 days.", said);
            Assert.DoesNotContain("Email Registration", said);
        }

        [Fact]
        public void TrialBegunOver30DaysAgoHasExpired()
        {
            Start("someone@example.com");
            // 31 days lies past the 30-day trial reported above.
            this.BackdateEntry(31);
            Assert.Contains("The trial license which had been granted to this component has now expired.", Start());
        }

        [Fact]
        public void InvalidActivationCodeOnAnUnregisteredInstallWritesNothing()
        {
            Start(new string[] { null });
            string[] entry = this.ReadEntry();
            // With field 1 changed this way, the next start asks for a licence code, as the
            // assertions below expect.
            entry[1] = (string)this.Call("ELNEROTempLicenseModeString");
            this.WriteEntry(entry);
            string said = Start("not-a-licence-key");
            Assert.Contains("Product Registration|You must enter your product license code", said);
            Assert.Contains("The product license key is invalid for BrariRen v", said);
            // Assert.Equal compares the arrays element by element.
            Assert.Equal(entry, this.ReadEntry());
        }
    }
}
