/*
 * Builds a page whose OnInit creates the four extender providers before running the base init.
 * Each provider gets the page as its TemplateControl and text for one control, and the page itself
 * stands for the page-wide alert and status text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrariRen.Web.Extenders;

namespace Example
{
    /// <summary>
    /// The four providers joined as the designer's generated code joins them.
    /// </summary>
    public class DefaultPage : Page
    {
        protected TextBox txtPhone;
        protected Button btnSave;
        protected HyperLink lnkHelp;
        protected LinkButton lbtnDelete;
        private MaskProvider maskProvider1;
        private AlertProvider alertProvider1;
        private ConfirmProvider confirmProvider1;
        private StatusProvider statusProvider1;

        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        #region Web Form Designer generated code
        private void InitializeComponent()
        {
            this.maskProvider1 = new BrariRen.Web.Extenders.MaskProvider();
            this.alertProvider1 = new BrariRen.Web.Extenders.AlertProvider();
            this.confirmProvider1 = new BrariRen.Web.Extenders.ConfirmProvider();
            this.statusProvider1 = new BrariRen.Web.Extenders.StatusProvider();
            this.maskProvider1.TemplateControl = this;
            this.maskProvider1.SetMaskExpression(this.txtPhone, "[0-9]");
            this.alertProvider1.TemplateControl = this;
            this.alertProvider1.SetAlertText(this.btnSave, "Saved.");
            this.alertProvider1.SetAlertText(this, "Welcome.");
            this.confirmProvider1.TemplateControl = this;
            this.confirmProvider1.SetConfirmText(this.lbtnDelete, "Delete this entry?");
            this.statusProvider1.TemplateControl = this;
            this.statusProvider1.SetStatusText(this.lnkHelp, "Opens the help page.");
            this.statusProvider1.SetStatusText(this, "Ready.");
        }
        #endregion
    }
}
