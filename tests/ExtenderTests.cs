/*
 * Renders JoinedPages through PageRenderer under a chosen User-Agent and searches the HTML. Each
 * join delegate runs in the page's OnInit: it makes providers, points TemplateControl at the page,
 * adds controls to the form and sets text. Attribute values come out HTML-encoded, with single
 * quotes as &#39; and double quotes as &quot;. Count finds repeated scripts, and Tag isolates one
 * control's opening tag so that a check applies to that control alone.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrariRen.Web.Extenders;
using Xunit;

namespace BrariRen.Tests
{
    /// <summary>
    /// The extenders on a page rendered by ASP.NET, and the rules they share.
    /// </summary>
    public class ExtenderTests
    {
        private static int Count(string html, string text)
        {
            // Escaping makes characters such as [ ( and . match literally; Matches counts
            // occurrences that do not overlap.
            return Regex.Matches(html, Regex.Escape(text)).Count;
        }

        // The rendered tag of the control whose client ID or name is given
        private static string Tag(string html, string idOrName)
        {
            // Matches an opening tag that has an id or name attribute, preceded by a space, equal
            // to the value given. Controls inside the "row" container are found by their name
            // attribute, such as "row$txtCode".
            string tag = Regex.Match(html, "<[^>]* (id|name)=\"" + Regex.Escape(idOrName) + "\"[^>]*>").Value;
            // An empty match means the tag is missing; failing here keeps a later DoesNotContain
            // on "" from passing without checking anything.
            Assert.NotEqual("", tag);
            return tag;
        }

        [Fact]
        public void MaskProviderWritesKeyStrokeChecksAndOneScriptInTheBrowsersForm()
        {
            // The same join runs under two user agents, so only the browser decides the
            // differences checked below.
            Action<JoinedPage> join = page =>
            {
                MaskProvider mask = new MaskProvider();
                mask.TemplateControl = page;
                mask.SetMaskExpression(page.Add(new TextBox(), "txtPhone"), "[0-9]");
                mask.SetMaskExpression(page.Add(new TextBox(), "txtCode"), "[A-Z]");
            };
            string ie = PageRenderer.Render(join, PageRenderer.IE);
            // The mask is written with its leading bracket escaped, \[0-9], and each box gets its
            // own pattern.
            Assert.Contains("onkeypress=\"return MaskKeyStroke(&#39;\\[0-9]&#39;);\"", ie);
            Assert.Contains("onkeypress=\"return MaskKeyStroke(&#39;\\[A-Z]&#39;);\"", ie);
            // Two masked boxes share a single script block: the count is 1.
            Assert.Equal(1, Count(ie, "function MaskKeyStroke(regEx){var key = String.fromCharCode(event.keyCode);"));
            string other = PageRenderer.Render(join, PageRenderer.Firefox);
            // Under PageRenderer.Firefox the handler passes event along and the script reads
            // event.which instead of event.keyCode.
            Assert.Contains("onkeypress=\"return MaskKeyStroke(event,&#39;\\[0-9]&#39;);\"", other);
            Assert.Equal(1, Count(other, "function MaskKeyStroke(event,regEx){var key = String.fromCharCode(event.which);"));
        }

        [Fact]
        public void StatusProviderWritesMouseEventsAndThePagesDefaultStatus()
        {
            string html = PageRenderer.Render(page =>
            {
                StatusProvider status = new StatusProvider();
                status.TemplateControl = page;
                status.SetStatusText(page.Add(new HyperLink(), "lnkHelp"), "Help");
                status.SetStatusText(page, "Ready");
            }, PageRenderer.IE);
            // Control text gets the "StatusProvider Trial: " prefix and is shown on mouseover and
            // cleared on mouseout.
            Assert.Contains("onmouseover=\"status=&quot;StatusProvider Trial: Help&quot;;return true\" onmouseout=\"status=&#39;&#39;\"", html);
            // The page's own text goes into one script block as defaultStatus.
            Assert.Equal(1, Count(html, "<script language=\"javascript\">defaultStatus=\"StatusProvider Trial: Ready\"</script>"));
        }

        /// <summary>
        /// The order of these IDs matches the order of the controls AddClickables creates, one for
        /// one.
        /// </summary>
        private static readonly string[] ClickableIDs = { "btnSave", "lnkHelp", "imgSave", "lbtnDelete" };

        // The four kinds of control that alerts and confirms extend
        private static Control[] AddClickables(JoinedPage page)
        {
            return new Control[] { page.Add(new Button(), ClickableIDs[0]), page.Add(new HyperLink(), ClickableIDs[1]), page.Add(new ImageButton(), ClickableIDs[2]), page.Add(new LinkButton(), ClickableIDs[3]) };
        }

        [Fact]
        public void AlertProviderWritesOnClickAlertsAndThePagesAlert()
        {
            string html = PageRenderer.Render(page =>
            {
                AlertProvider alert = new AlertProvider();
                alert.TemplateControl = page;
                foreach (Control control in AddClickables(page))
                    alert.SetAlertText(control, "Saved");
                alert.SetAlertText(page, "Welcome");
            }, PageRenderer.IE);
            // Checking each tag separately proves every one of the four kinds got the handler, not
            // just one of them somewhere on the page.
            foreach (string id in ClickableIDs)
                Assert.Contains("onclick=\"alert(&quot;AlertProvider Trial: Saved&quot;);\"", Tag(html, id));
            // Text set on the page itself is written as a script block instead of an onclick.
            Assert.Contains("<script language=\"javascript\">alert(\"AlertProvider Trial: Welcome\");</script>", html);
        }

        [Fact]
        public void ConfirmProviderWritesOnClickConfirms()
        {
            string html = PageRenderer.Render(page =>
            {
                ConfirmProvider confirm = new ConfirmProvider();
                confirm.TemplateControl = page;
                foreach (Control control in AddClickables(page))
                    confirm.SetConfirmText(control, "Sure?");
            }, PageRenderer.IE);
            // The onclick returns confirm's answer, so answering no cancels the click.
            foreach (string id in ClickableIDs)
                Assert.Contains("onclick=\"return confirm(&quot;ConfirmProvider Trial: Sure?&quot;);\"", Tag(html, id));
        }

        // All four providers, each with a control and the page's own text
        private static void JoinAll(JoinedPage page, bool enabled)
        {
            MaskProvider mask = new MaskProvider();
            StatusProvider status = new StatusProvider();
            AlertProvider alert = new AlertProvider();
            ConfirmProvider confirm = new ConfirmProvider();
            foreach (WebExtender extender in new WebExtender[] { mask, status, alert, confirm })
            {
                extender.TemplateControl = page;
                // Enabled is set on all four providers before any text is given.
                extender.Enabled = enabled;
            }
            mask.SetMaskExpression(page.Add(new TextBox(), "txtPhone"), "[0-9]");
            status.SetStatusText(page.Add(new HyperLink(), "lnkHelp"), "Help");
            status.SetStatusText(page, "Ready");
            alert.SetAlertText(page.Add(new Button(), "btnSave"), "Saved");
            alert.SetAlertText(page, "Welcome");
            confirm.SetConfirmText(page.Add(new LinkButton(), "lbtnDelete"), "Sure?");
        }

        private static void AssertNothingWritten(string html)
        {
            Assert.DoesNotContain("onkeypress", html);
            Assert.DoesNotContain("onmouseover", html);
            Assert.DoesNotContain("onclick", html);
            // Each provider's page-level script is written in this form, so this single check
            // covers them all.
            Assert.DoesNotContain("<script language=\"javascript\">", html);
        }

        [Fact]
        public void DisabledProvidersOrABrowserWithoutJavaScriptWriteNothing()
        {
            // The enabled run must write something, or the two empty results below would prove
            // nothing.
            Assert.Contains("onkeypress", PageRenderer.Render(page => JoinAll(page, true), PageRenderer.IE));
            AssertNothingWritten(PageRenderer.Render(page => JoinAll(page, false), PageRenderer.IE));
            // The test also expects nothing written for this newer user-agent string, unlike
            // PageRenderer.Firefox.
            AssertNothingWritten(PageRenderer.Render(page => JoinAll(page, true), "Mozilla/5.0 (X11; Linux x86_64; rv:128.0) Gecko/20100101 Firefox/128.0"));
        }

        [Fact]
        public void NullOrEmptyTextRemovesAnEntry()
        {
            AssertNothingWritten(PageRenderer.Render(page =>
            {
                MaskProvider mask = new MaskProvider();
                mask.TemplateControl = page;
                TextBox phone = page.Add(new TextBox(), "txtPhone");
                mask.SetMaskExpression(phone, "[0-9]");
                // Null removes the control's entry, and "" below removes the ID entry.
                mask.SetMaskExpression(phone, null);
                mask.SetTemplateData("txtCode", "[A-Z]");
                mask.SetTemplateData("txtCode", "");
                // The box is added after its ID entry was cleared, so an entry left behind would
                // have matched it.
                page.Add(new TextBox(), "txtCode");
            }, PageRenderer.IE));
        }

        [Fact]
        public void EntriesAreFoundByIDOrUniqueIDButNotInsideANestedUserControl()
        {
            string html = PageRenderer.Render(page =>
            {
                MaskProvider mask = new MaskProvider();
                mask.TemplateControl = page;
                // The RepeaterItem is a naming container, so its children render with names such
                // as "row$txtCode".
                RepeaterItem row = page.Add(new RepeaterItem(0, ListItemType.Item), "row");
                TextBox code = new TextBox();
                code.ID = "txtCode";
                row.Controls.Add(code);
                TextBox phone = new TextBox();
                phone.ID = "txtPhone";
                row.Controls.Add(phone);
                // One entry is keyed by ID and one by control; both reach boxes inside the
                // container.
                mask.SetTemplateData("txtCode", "[A-Z]");
                mask.SetMaskExpression(phone, "[0-9]");
                UserControl nested = page.Add(new UserControl(), "ucAddress");
                TextBox zip = new TextBox();
                zip.ID = "txtZip";
                nested.Controls.Add(zip);
                // This ID entry is not applied inside the nested UserControl, as the last
                // assertion checks.
                mask.SetTemplateData("txtZip", "[0-9]");
            }, PageRenderer.IE);
            Assert.Contains("onkeypress=\"return MaskKeyStroke(&#39;\\[A-Z]&#39;);\"", Tag(html, "row$txtCode"));
            Assert.Contains("onkeypress=\"return MaskKeyStroke(&#39;\\[0-9]&#39;);\"", Tag(html, "row$txtPhone"));
            Assert.DoesNotContain("onkeypress", Tag(html, "ucAddress$txtZip"));
        }

        [Fact]
        public void ControlsTheProviderCannotExtendAreRefused()
        {
            AssertNothingWritten(PageRenderer.Render(page =>
            {
                MaskProvider mask = new MaskProvider();
                StatusProvider status = new StatusProvider();
                AlertProvider alert = new AlertProvider();
                ConfirmProvider confirm = new ConfirmProvider();
                // The chained assignment sets every provider's TemplateControl to the page.
                mask.TemplateControl = status.TemplateControl = alert.TemplateControl = confirm.TemplateControl = page;
                // Each call pairs a provider with a control kind it does not extend: mask with
                // Button, status with ImageButton and TextBox, alert with TextBox, confirm with
                // Label and with the page itself. As a result, nothing is written.
                mask.SetMaskExpression(page.Add(new Button(), "btnSave"), "[0-9]");
                status.SetStatusText(page.Add(new ImageButton(), "imgSave"), "Save");
                status.SetStatusText(page.Add(new TextBox(), "txtPhone"), "Phone");
                alert.SetAlertText(page.Add(new TextBox(), "txtCode"), "Code");
                confirm.SetConfirmText(page.Add(new Label(), "lblName"), "Name");
                confirm.SetConfirmText(page, "Leave?");
            }, PageRenderer.IE));
        }
    }
}
