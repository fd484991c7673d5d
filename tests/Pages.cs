/*
 * Renders a page through ASP.NET hosted in the test process. Render creates one application host,
 * rooted at the parent of the base directory, and calls RenderHere inside it through the
 * MarshalByRefObject proxy. RenderHere builds an HttpContext around a request that carries the
 * given User-Agent, then runs a JoinedPage as an IHttpHandler. The page's join delegate runs in
 * OnInit after the form is attached, so controls added through Add sit inside a server form, which
 * controls such as TextBox need in order to render.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace BrariRen.Tests
{
    /// <summary>
    /// A page whose controls and extenders are joined in OnInit, as the designer's generated
    /// InitializeComponent joins them.
    /// </summary>
    public class JoinedPage : Page
    {
        private readonly HtmlForm m_form = new HtmlForm();
        private readonly Action<JoinedPage> m_join;

        public JoinedPage(Action<JoinedPage> join)
        {
            this.m_join = join;
        }

        public T Add<T>(T control, string id) where T : Control
        {
            control.ID = id;
            this.m_form.Controls.Add(control);
            return control;
        }

        protected override void OnInit(EventArgs e)
        {
            // The form joins the page before the join runs, and the join runs before base.OnInit,
            // the same order Default.aspx.cs uses.
            this.Controls.Add(this.m_form);
            this.m_join(this);
            base.OnInit(e);
        }
    }

    /// <summary>
    /// Renders a JoinedPage through ASP.NET hosted in this process, as the example does.
    /// </summary>
    public class PageRenderer : MarshalByRefObject
    {
        public const string IE = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
        public const string Firefox = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8.1) Gecko/20061010 Firefox/2.0";

        /// <summary>
        /// Created on the first Render and reused by every later call.
        /// </summary>
        private static PageRenderer s_host;

        public static string Render(Action<JoinedPage> join, string userAgent)
        {
            if (s_host == null)
                s_host = (PageRenderer)ApplicationHost.CreateApplicationHost(typeof(PageRenderer), "/", Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
            return s_host.RenderHere(join, userAgent);
        }

        public string RenderHere(Action<JoinedPage> join, string userAgent)
        {
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new BrowserRequest(userAgent, output));
            // Current is set only while the page processes and is cleared afterwards.
            HttpContext.Current = context;
            ((IHttpHandler)new JoinedPage(join)).ProcessRequest(context);
            // Flushing pushes the buffered response into output before it is read.
            context.Response.Flush();
            HttpContext.Current = null;
            return output.ToString();
        }

        // A request for the page that carries the browser's User-Agent header
        private class BrowserRequest : SimpleWorkerRequest
        {
            private readonly string m_userAgent;

            public BrowserRequest(string userAgent, TextWriter output) : base("Default.aspx", "", output)
            {
                this.m_userAgent = userAgent;
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Only the User-Agent header is replaced; every other known header keeps the base
                // answer.
                return index == HeaderUserAgent ? this.m_userAgent : base.GetKnownRequestHeader(index);
            }
        }
    }
}
