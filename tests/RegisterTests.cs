using System;
using System.Reflection;
using Xunit;

namespace BrariRen.Tests
{
    /// <summary>
    /// Jobs 1-3: the Register program's own start, against the mailing-list stand-in.
    /// </summary>
    public class RegisterTests : LicenceEntryTest
    {
        private static string Start(params string[] answers)
        {
            using (DialogAnswerer answerer = new DialogAnswerer(answers))
            {
                Assembly.Load("Register").EntryPoint.Invoke(null, new object[] { new string[0] });
                return answerer.All;
            }
        }

        [Fact]
        public void FirstStartWritesTrialEntryAndAsksForAnAddress()
        {
            string said = Start(new string[] { null });
            Assert.Contains("Email Registration|Thank you for trying the BrariRen trial.", said);
            Assert.Equal(this.Call("ELNEROTrialLicenseModeString"), this.ReadEntry()[1]);
        }
    }
}
