using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Example
{
    /// <summary>
    /// Hosts ASP.NET in this process (Debian's xsp4 does not start on Mono 6.8), requests
    /// Default.aspx with the User-Agent given on the command line and writes the page to
    /// standard output. Usage: Example.exe "user agent"
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", folder);
            host.Render("Default.aspx", args.Length > 0 ? args[0] : "");
        }

        public void Render(string page, string userAgent)
        {
            HttpRuntime.ProcessRequest(new BrowserRequest(page, userAgent, Console.Out));
            Console.Out.Flush();
        }

        // A request that carries the browser's User-Agent header
        private class BrowserRequest : SimpleWorkerRequest
        {
            private string m_userAgent;

            public BrowserRequest(string page, string userAgent, TextWriter output) : base(page, "", output)
            {
                this.m_userAgent = userAgent;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderUserAgent ? this.m_userAgent : base.GetKnownRequestHeader(index);
            }
        }
    }
}
