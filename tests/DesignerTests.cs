/*
 * Drives ExtenderDesigner and ExtenderCodeDomSerializer against a MaskProvider whose site hands
 * out fakes of the designer host, change service and template service. Initialize links the
 * provider to the host's root page and listens to the fakes' events. The tests raise rename,
 * change, removal and load events through those fakes and check how the provider's
 * ExtenderDataTable is keyed and how many OnComponentChanged notices it sends. The serializer
 * tests run against a fake serialization manager and print the resulting statements as C#.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using BrariRen.Web.Extenders;
using BrariRen.Web.Extenders.Design;
using Microsoft.CSharp;
using Xunit;

namespace BrariRen.Tests
{
    /// <summary>
    /// ExtenderDesigner and ExtenderCodeDomSerializer on a page being designed, through
    /// fakes of the designer's services.
    /// </summary>
    public class DesignerTests : LicenceEntryTest
    {
        private readonly Page m_page = new Page();
        private readonly Fake<IDesignerHost> m_host = new Fake<IDesignerHost>();
        private readonly Fake<IComponentChangeService> m_changes = new Fake<IComponentChangeService>();
        private readonly Dictionary<Control, string> m_templateOf = new Dictionary<Control, string>();
        private readonly MaskProvider m_mask;
        private readonly TextBox m_phone = new TextBox();
        private readonly TextBox m_code = new TextBox();

        public DesignerTests()
        {
            // A design-time licence context must be current before the MaskProvider below is
            // constructed; the licensing tests show that a run-time context with no saved key
            // throws LicenseException.
            LicenseManager.CurrentContext = new HostLicenseContext(LicenseUsageMode.Designtime, null);
            this.m_host.Answer("get_RootComponent", args => this.m_page);
            Fake<ITemplateEditingService> templates = new Fake<ITemplateEditingService>();
            // A control found in m_templateOf answers its template name; any other control answers
            // "", which the tests treat as lying directly on the page.
            templates.Answer("GetContainingTemplateName", args => this.m_templateOf.ContainsKey((Control)args[0]) ? this.m_templateOf[(Control)args[0]] : "");
            Dictionary<Type, object> services = new Dictionary<Type, object>();
            services[typeof(IDesignerHost)] = this.m_host.Object;
            services[typeof(IComponentChangeService)] = this.m_changes.Object;
            services[typeof(ITemplateEditingService)] = templates.Object;
            Fake<ISite> site = new Fake<ISite>();
            site.Answer("get_DesignMode", args => true).Answer("get_Name", args => "maskProvider1");
            // Services missing from the dictionary answer null, so the provider sees only these
            // three.
            site.Answer("GetService", args => services.ContainsKey((Type)args[0]) ? services[(Type)args[0]] : null);

            this.m_mask = new MaskProvider();
            this.m_mask.Site = site.Object;
            // Initialize can reach the page only through the site set above, via the host's
            // RootComponent answer; the first test checks that TemplateControl becomes m_page.
            new ExtenderDesigner().Initialize(this.m_mask);
            this.m_phone.ID = "txtPhone";
            this.m_code.ID = "txtCode";
            // m_code sits in a template, so its entries are keyed by the ID "txtCode"; m_phone is
            // not, so its entries are keyed by the control object itself.
            this.m_templateOf[this.m_code] = "ItemTemplate";
        }

        private int Changes
        {
            // Calls records the name of every member invoked on the fake, so this counts only the
            // change notices the provider sent.
            get { return this.m_changes.Calls.FindAll(call => call == "OnComponentChanged").Count; }
        }

        [Fact]
        public void InitializeLinksThePageAndValuesAreKeyedByControlOrInATemplateByID()
        {
            Assert.Same(this.m_page, this.m_mask.TemplateControl);
            // Each set that stores a value sends one change notice, so two sets give a count of 2
            // below.
            this.m_mask.SetMaskExpression(this.m_phone, "[0-9]");
            this.m_mask.SetMaskExpression(this.m_code, "[A-Z]");
            Assert.Equal("[0-9]", this.m_mask.ExtenderDataTable[this.m_phone]);
            Assert.Equal("[A-Z]", this.m_mask.ExtenderDataTable["txtCode"]);
            Assert.Equal(2, this.m_mask.ExtenderDataTable.Count);
            Assert.Equal(2, this.Changes);
            // Both an empty string and null remove the entry, leaving the table empty.
            this.m_mask.SetMaskExpression(this.m_phone, "");
            this.m_mask.SetMaskExpression(this.m_code, null);
            Assert.Equal(0, this.m_mask.ExtenderDataTable.Count);
        }

        [Fact]
        public void RenamesMovesAndRemovalsKeepTheTableInStep()
        {
            this.m_mask.SetMaskExpression(this.m_phone, "[0-9]");
            this.m_mask.SetMaskExpression(this.m_code, "[A-Z]");

            // the designer gives the control its new ID before it raises the rename
            this.m_code.ID = "txtKey";
            // Raised with old name "txtCode" and new name "txtKey", the rename moves the entry's
            // key from the old ID to the new one.
            this.m_changes.Raise("ComponentRename", this.m_changes, new ComponentRenameEventArgs(this.m_code, "txtCode", "txtKey"));
            Assert.Equal("[A-Z]", this.m_mask.ExtenderDataTable["txtKey"]);
            Assert.False(this.m_mask.ExtenderDataTable.Contains("txtCode"));

            this.m_templateOf[this.m_phone] = "ItemTemplate";
            // Once the template service reports a template for m_phone, a change event re-keys its
            // entry from the control object to its ID "txtPhone".
            this.m_changes.Raise("ComponentChanged", this.m_changes, new ComponentChangedEventArgs(this.m_phone, null, null, null));
            Assert.Equal("[0-9]", this.m_mask.ExtenderDataTable["txtPhone"]);
            Assert.False(this.m_mask.ExtenderDataTable.Contains(this.m_phone));

            this.m_templateOf[this.m_phone] = "";
            // Back outside any template (""), the entry is keyed by the control again.
            this.m_changes.Raise("ComponentChanged", this.m_changes, new ComponentChangedEventArgs(this.m_phone, null, null, null));
            Assert.Equal("[0-9]", this.m_mask.ExtenderDataTable[this.m_phone]);
            Assert.False(this.m_mask.ExtenderDataTable.Contains("txtPhone"));

            // Removing m_phone drops its entry, leaving only the "txtKey" entry, so the count is
            // 1.
            this.m_changes.Raise("ComponentRemoved", this.m_changes, new ComponentEventArgs(this.m_phone));
            Assert.False(this.m_mask.ExtenderDataTable.Contains(this.m_phone));
            Assert.Equal(1, this.m_mask.ExtenderDataTable.Count);
        }

        [Fact]
        public void RefreshPendingAtLoadRaisesOneChangeAndIsCleared()
        {
            // With nothing pending, LoadComplete sends no notice. After RefreshRequired it sends
            // exactly one and clears refreshPending, so a third LoadComplete leaves the count at
            // 1.
            this.m_host.Raise("LoadComplete", this.m_host, EventArgs.Empty);
            Assert.Equal(0, this.Changes);
            this.m_mask.RefreshRequired();
            this.m_host.Raise("LoadComplete", this.m_host, EventArgs.Empty);
            Assert.Equal(1, this.Changes);
            Assert.False(this.m_mask.refreshPending);
            this.m_host.Raise("LoadComplete", this.m_host, EventArgs.Empty);
            Assert.Equal(1, this.Changes);
        }

        /// <summary>
        /// What the designer's component serializer does for any component: one statement of its
        /// own and the expression that refers to it, and the code object handed back on
        /// Deserialize.
        /// </summary>
        private class ComponentSerializer : CodeDomSerializer
        {
            public override object Serialize(IDesignerSerializationManager manager, object value)
            {
                // The expression this.<name> is registered for the component here, and the
                // extender's setter calls below use it as their target.
                this.SetExpression(manager, value, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), manager.GetName(value)));
                CodeStatementCollection statements = new CodeStatementCollection();
                // The comment statement gives the tests a known first line: "// component
                // maskProvider1".
                statements.Add(new CodeCommentStatement("component " + manager.GetName(value)));
                return statements;
            }

            public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
            {
                // The null case in DeserializeHandsOnToTheComponentSerializer depends on this
                // throw; that test expects a null result and a ReportError call instead of the
                // exception.
                if (codeObject == null)
                    throw new ArgumentNullException("codeObject");
                return codeObject;
            }
        }

        private static Fake<IDesignerSerializationManager> SerializationManager()
        {
            Fake<IDesignerSerializationManager> manager = new Fake<IDesignerSerializationManager>();
            // GetName always answers "maskProvider1", even for the AlertProvider serialized later,
            // which is why its expected line also starts with this.maskProvider1.
            manager.Answer("GetSerializer", args => new ComponentSerializer());
            manager.Answer("GetName", args => "maskProvider1");
            // One ContextStack is shared by every Context read on this manager, and each call to
            // this method makes a new stack.
            ContextStack context = new ContextStack();
            manager.Answer("get_Context", args => context);
            return manager;
        }

        /// <summary>
        /// The C# lines that ExtenderCodeDomSerializer writes for a provider.
        /// </summary>
        private static string[] SerializedLines(WebExtender extender)
        {
            StringWriter code = new StringWriter();
            foreach (CodeStatement statement in (CodeStatementCollection)new ExtenderCodeDomSerializer().Serialize(SerializationManager().Object, extender))
                new CSharpCodeProvider().GenerateCodeFromStatement(statement, code, new CodeGeneratorOptions());
            // Trim removes the final newline, so the split leaves no empty last entry; one line
            // comes out per generated statement.
            return code.ToString().Trim().Split('\n');
        }

        [Fact]
        public void SerializeAddsASetterCallForEachEntryAfterTheComponentsStatements()
        {
            this.m_mask.SetMaskExpression(this.m_phone, "[0-9]");
            this.m_mask.SetMaskExpression(this.m_code, "[A-Z]");
            string[] lines = SerializedLines(this.m_mask);
            // Three lines: the component's comment, then one setter per table entry.
            Assert.Equal(3, lines.Length);
            Assert.Equal("// component maskProvider1", lines[0].Trim());
            // A control outside a template is written with its field reference through
            // SetMaskExpression, while the template entry keyed by "txtCode" is written through
            // SetTemplateData.
            Assert.Contains("this.maskProvider1.SetMaskExpression(this.txtPhone, \"[0-9]\");", lines);
            Assert.Contains("this.maskProvider1.SetTemplateData(\"txtCode\", \"[A-Z]\");", lines);

            // text set on the page being designed is written with the page itself as the control
            AlertProvider alert = new AlertProvider();
            alert.Site = this.m_mask.Site;
            alert.TemplateControl = this.m_page;
            alert.SetAlertText(this.m_page, "Welcome.");
            // Index 1 is the line right after the component's comment, and the page appears there
            // as this.
            Assert.Contains("this.maskProvider1.SetAlertText(this, \"Welcome.\");", SerializedLines(alert)[1]);
        }

        [Fact]
        public void DeserializeHandsOnToTheComponentSerializer()
        {
            CodeStatementCollection statements = new CodeStatementCollection();
            // A non-null code object passes through to the component serializer and comes back as
            // the same instance.
            Assert.Same(statements, new ExtenderCodeDomSerializer().Deserialize(SerializationManager().Object, statements));
            Fake<IDesignerSerializationManager> manager = SerializationManager();
            Assert.Null(new ExtenderCodeDomSerializer().Deserialize(manager.Object, null));
            Assert.Contains("ReportError", manager.Calls);
        }
    }
}
