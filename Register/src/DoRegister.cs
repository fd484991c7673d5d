using System;
using BrariRen.Web.Extenders;
	
namespace Register
{
	class DoRegister
	{
        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The instance is discarded, so only the constructor's effects matter.
            new WebExtender(true);
        }
	}
}
