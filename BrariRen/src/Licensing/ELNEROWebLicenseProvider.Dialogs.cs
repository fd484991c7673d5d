using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;

namespace BrariRen.Licensing
{
    public partial class ELNEROWebLicenseProvider
    {
        /// <summary>
        /// Modal prompt for a license code; GetLicense and FormatRegCode read ActivationCodeTextBox
        /// after ShowDialog returns OK.
        /// </summary>
        private class ActivationDialog : Form
        {
            private Button btnCancel;
            private Button btnOK;
            private PictureBox pictureBox1;
            private RichTextBox rtxtMessage;
            /// <summary>
            /// Public so the provider can read the entered code after the dialog closes.
            /// </summary>
            public TextBox ActivationCodeTextBox;
            private IProductInfo m_ownerComponent = null;
            private System.ComponentModel.Container components = null;

            public ActivationDialog(IProductInfo ownerComponent)
            {
                InitializeComponent();
                this.m_ownerComponent = ownerComponent;
                if (this.m_ownerComponent != null)
                {
                    pictureBox1.Image = this.m_ownerComponent.GetLogo();
                    pictureBox1.BackColor = this.m_ownerComponent.GetLogoBackCol();
                    this.BackColor = this.m_ownerComponent.GetDlgBackCol();
                    this.Icon = this.m_ownerComponent.GetIcon();
                    ActivationCodeTextBox.BackColor = this.m_ownerComponent.GetDlgBackCol();
                    rtxtMessage.Text = rtxtMessage.Text.Replace("http://", this.m_ownerComponent.GetProductUri().AbsoluteUri);
                }

            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            /// <summary>
            /// OK starts enabled with an empty box, and TextChanged enables it again only once text
            /// is present, so callers still check for a non-empty code. OK sets DialogResult in its
            /// Click handler, while Cancel uses the button's DialogResult property. AcceptButton
            /// and CancelButton map Enter and Escape to these buttons, and a clicked link is passed
            /// directly to Process.Start.
            /// </summary>
            private void InitializeComponent()
            {
                this.btnCancel = new System.Windows.Forms.Button();
                this.btnOK = new System.Windows.Forms.Button();
                this.ActivationCodeTextBox = new System.Windows.Forms.TextBox();
                this.pictureBox1 = new System.Windows.Forms.PictureBox();
                this.rtxtMessage = new System.Windows.Forms.RichTextBox();
                this.SuspendLayout();
                this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.btnCancel.Location = new System.Drawing.Point(168, 152);
                this.btnCancel.Name = "btnCancel";
                this.btnCancel.Size = new System.Drawing.Size(88, 23);
                this.btnCancel.TabIndex = 3;
                this.btnCancel.Text = "Cancel";

                this.btnOK.Enabled = true;
                this.btnOK.Location = new System.Drawing.Point(72, 152);
                this.btnOK.Name = "btnOK";
                this.btnOK.Size = new System.Drawing.Size(88, 23);
                this.btnOK.TabIndex = 2;
                this.btnOK.Text = "OK";
                this.btnOK.Click += new EventHandler(delegate(object sender, EventArgs e) {
                   this.DialogResult = DialogResult.OK; });

                this.ActivationCodeTextBox.Location = new System.Drawing.Point(24, 120);
                this.ActivationCodeTextBox.Name = "txtActivationCode";
                this.ActivationCodeTextBox.Size = new System.Drawing.Size(280, 20);
                this.ActivationCodeTextBox.TabIndex = 1;
                this.ActivationCodeTextBox.Text = "";
                this.ActivationCodeTextBox.TextChanged += new EventHandler(delegate(object sender, EventArgs e) {
                            this.btnOK.Enabled = (this.ActivationCodeTextBox.Text.Length != 0);});

                this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
                this.pictureBox1.Name = "pictureBox1";
                this.pictureBox1.Size = new System.Drawing.Size(328, 24);
                this.pictureBox1.TabIndex = 4;
                this.pictureBox1.TabStop = false;

                this.rtxtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.rtxtMessage.ForeColor = System.Drawing.Color.Gray;
                this.rtxtMessage.Location = new System.Drawing.Point(8, 32);
                this.rtxtMessage.Name = "rtxtMessage";
                this.rtxtMessage.ReadOnly = true;
                this.rtxtMessage.Size = new System.Drawing.Size(312, 72);
                this.rtxtMessage.TabIndex = 5;
                this.rtxtMessage.Text = "You must enter your product license code below to complete the registration proce" +
                    "ss.\n\nFor more information about product registration,\nplease visit http://registerfaq.asp";
                this.rtxtMessage.LinkClicked += new LinkClickedEventHandler(delegate(object sender, LinkClickedEventArgs e) {
                  System.Diagnostics.Process.Start(e.LinkText);
                });


                this.AcceptButton = this.btnOK;
                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.CancelButton = this.btnCancel;
                this.ClientSize = new System.Drawing.Size(328, 191);
                this.Controls.AddRange(new System.Windows.Forms.Control[] {
                        this.rtxtMessage,
                                            this.pictureBox1,
                        this.ActivationCodeTextBox,
                                            this.btnCancel,
                        this.btnOK});
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "ELNEROProductActivate";
                this.StartPosition =  System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "Product Registration";
                this.ResumeLayout(false);

            }
        }

        /// <summary>
        /// Asks a trial user for an email address; FormatRegCode sends it only when the result is
        /// OK and the box is not empty.
        /// </summary>
        private class MailListDialog : Form
        {
            private Button btnCancel;
            private Button btnOK;
            private PictureBox pictureBox1;
            private RichTextBox rtxtMessage;
            public TextBox EmailTextBox;
            private IProductInfo m_ownerComponent = null;
            private System.ComponentModel.Container components = null;

            /// <summary>
            /// productName replaces the lowercase word "product" in the message and "Product" in
            /// the caption. Both replacements are case-sensitive.
            /// </summary>
            public MailListDialog(IProductInfo ownerComponent, string productName)
            {
                InitializeComponent();
                this.m_ownerComponent = ownerComponent;
                if (m_ownerComponent != null)
                {
                    pictureBox1.Image = m_ownerComponent.GetLogo();
                    pictureBox1.BackColor = m_ownerComponent.GetLogoBackCol();
                    this.BackColor = m_ownerComponent.GetDlgBackCol();
                    this.Icon = m_ownerComponent.GetIcon();
                    EmailTextBox.BackColor = m_ownerComponent.GetDlgBackCol();
                    rtxtMessage.Text = rtxtMessage.Text.Replace("product", productName);
                    rtxtMessage.Text = rtxtMessage.Text.Replace("http://", m_ownerComponent.GetProductUri().AbsoluteUri);
                    this.Text = this.Text.Replace("Product", productName);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            /// <summary>
            /// Both buttons close the dialog through their DialogResult property, and OK stays
            /// enabled even when the box is empty.
            /// </summary>
            private void InitializeComponent()
            {
                this.btnCancel = new System.Windows.Forms.Button();
                this.btnOK = new System.Windows.Forms.Button();
                this.EmailTextBox = new System.Windows.Forms.TextBox();
                this.pictureBox1 = new System.Windows.Forms.PictureBox();
                this.rtxtMessage = new System.Windows.Forms.RichTextBox();
                this.SuspendLayout();

                this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.btnOK.Location = new System.Drawing.Point(72, 152);
                this.btnOK.Name = "btnOK";
                this.btnOK.Size = new System.Drawing.Size(88, 23);
                this.btnOK.TabIndex = 2;
                this.btnOK.Text = "OK";

                this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.btnCancel.Location = new System.Drawing.Point(168, 152);
                this.btnCancel.Name = "btnCancel";
                this.btnCancel.Size = new System.Drawing.Size(88, 23);
                this.btnCancel.TabIndex = 3;
                this.btnCancel.Text = "Cancel";

                this.EmailTextBox.Location = new System.Drawing.Point(24, 120);
                this.EmailTextBox.Name = "txtEmail";
                this.EmailTextBox.Size = new System.Drawing.Size(280, 20);
                this.EmailTextBox.TabIndex = 1;
                this.EmailTextBox.Text = "";

                this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
                this.pictureBox1.Name = "pictureBox1";
                this.pictureBox1.Size = new System.Drawing.Size(328, 24);
                this.pictureBox1.TabIndex = 4;
                this.pictureBox1.TabStop = false;

                this.rtxtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.rtxtMessage.ForeColor = System.Drawing.Color.Gray;
                this.rtxtMessage.Location = new System.Drawing.Point(8, 32);
                this.rtxtMessage.Name = "rtxtMessage";
                this.rtxtMessage.ReadOnly = true;
                this.rtxtMessage.Size = new System.Drawing.Size(312, 72);
                this.rtxtMessage.TabIndex = 5;
                this.rtxtMessage.Text = "Thank you for trying the product trial.\r\n\r\nPlease enter your email address below" +
                    " to be kept up to date with product developments, or visit http:// for further " +
                    "information.";
                this.rtxtMessage.LinkClicked += new LinkClickedEventHandler(delegate(object sender, LinkClickedEventArgs e) {
                  System.Diagnostics.Process.Start(e.LinkText);
                });
                this.AcceptButton = this.btnOK;
                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.CancelButton = this.btnCancel;
                this.ClientSize = new System.Drawing.Size(328, 191);
                this.Controls.AddRange(new System.Windows.Forms.Control[] {
                        this.rtxtMessage,
                        this.pictureBox1,
                        this.EmailTextBox,
                        this.btnCancel,
                        this.btnOK});
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "ELNEROProductMailList";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "Product Email Registration";
                this.ResumeLayout(false);

            }

        }

        /// <summary>
        /// Registration form whose Register button needs both a name and an email, and whose manual
        /// link closes it with DialogResult.No.
        /// </summary>
        private class RegistrationDialog : Form
        {
            private PictureBox picHeader;
            private RichTextBox rtxtMessage;
            public TextBox EmailTextBox;
            public TextBox NameTextBox;
            private Label lblEmail;
            private Label lblName;
            private LinkLabel lnkManual;
            private Button btnHelp;
            private Button btnCancel;
            private Button btnRegister;
            private Panel pnlFields;
            private IProductInfo m_ownerComponent;
            private ELNEROWebLicenseProvider m_licProvider;
            private string m_lkeycode;
            private System.ComponentModel.Container components;

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            private void OnFieldTextChanged(object sender, EventArgs e)
            {
                // Runs on each keystroke in either field, so clearing either one disables Register
                // again.
                btnRegister.Enabled = EmailTextBox.Text.Length != 0 && NameTextBox.Text.Length != 0;
            }

            private void OnMessageLinkClicked(object sender, LinkClickedEventArgs e)
            {
                String szUrlPush = string.Format("{0}?prod={1}&ver={2}", e.LinkText,
                    HttpUtility.UrlEncode(m_licProvider.HostIt()),
                    HttpUtility.UrlEncode(m_licProvider.GetNamespaceVersion()));
                System.Diagnostics.Process.Start(szUrlPush);
            }

            private void OnManualLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
            {
                // Setting DialogResult on a modal form closes it, so the caller sees No and can
                // switch to manual registration.
                this.DialogResult = DialogResult.No;
            }
        }

        /// <summary>
        /// Shows the page and data needed to register by hand; OK only closes it.
        /// </summary>
        private class ManualRegistrationDialog : Form
        {
            private PictureBox picHeader;
            private RichTextBox rtxtMessage;
            private Button btnOK;
            private TextBox txtHddId;
            // extra props for call from the license provider for distribution..
            private IProductInfo m_ownerComponent;
            private ELNEROWebLicenseProvider m_licProvider;
            private string m_lkeycode;

            private System.ComponentModel.Container components = null;

            /// <summary>
            /// The owner is stored but not used for styling; the provider and code are kept for the
            /// link handler built in InitializeComponent.
            /// </summary>
            public ManualRegistrationDialog(IProductInfo ownerComponent, ELNEROWebLicenseProvider licProvider, string acode)
            {
                InitializeComponent();
                m_ownerComponent = ownerComponent;
                m_licProvider = licProvider;
                m_lkeycode = acode;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            #region Windows Form Designer generated code
            /// <summary>
            /// The link handler adds prod, ver and the code given to the constructor as data, each
            /// URL-encoded, to the clicked link text. The handler reads m_licProvider when the link
            /// is clicked, so the constructor must have stored it first.
            /// </summary>
            private void InitializeComponent()
            {
                this.picHeader = new System.Windows.Forms.PictureBox();
                this.btnOK = new System.Windows.Forms.Button();
                this.rtxtMessage = new System.Windows.Forms.RichTextBox();
                this.txtHddId = new System.Windows.Forms.TextBox();
                this.SuspendLayout();

                this.picHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
                this.picHeader.Name = "picHeader";
                this.picHeader.Size = new System.Drawing.Size(328, 24);
                this.picHeader.TabIndex = 2;
                this.picHeader.TabStop = false;

                this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.btnOK.Location = new System.Drawing.Point(128, 136);
                this.btnOK.Name = "btnOK";
                this.btnOK.TabIndex = 1;
                this.btnOK.Text = "OK";

                this.rtxtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.rtxtMessage.ForeColor = System.Drawing.Color.Gray;
                this.rtxtMessage.HideSelection = false;
                this.rtxtMessage.Location = new System.Drawing.Point(8, 32);
                this.rtxtMessage.Name = "rtxtMessage";
                this.rtxtMessage.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
                this.rtxtMessage.Size = new System.Drawing.Size(312, 69);
                this.rtxtMessage.TabIndex = 3;
                this.rtxtMessage.Text = "If you wish to perform the registration step manually, please visit:\nhttp://regis" +
                    "ter.asp\n\nYou will need to enter your email address, purchase order id and the " +
                    "following hardware identifier:";
                this.rtxtMessage.LinkClicked += new LinkClickedEventHandler(delegate(object sender, LinkClickedEventArgs e)
                    {
                        String szPage = "{0}?prod={1}&ver={2}&data={3}";
                        String szUrlPush = string.Format(szPage, e.LinkText,
                            HttpUtility.UrlEncode(m_licProvider.HostIt()),
                            HttpUtility.UrlEncode(m_licProvider.GetNamespaceVersion()),
                            HttpUtility.UrlEncode(m_lkeycode));

                        System.Diagnostics.Process.Start(szUrlPush);
                    });

                this.txtHddId.Location = new System.Drawing.Point(8, 106);
                this.txtHddId.Name = "txtHddId";
                this.txtHddId.Size = new System.Drawing.Size(312, 20);
                this.txtHddId.TabIndex = 0;
                this.txtHddId.Text = "";

                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.ClientSize = new System.Drawing.Size(328, 165);
                this.Controls.AddRange(new System.Windows.Forms.Control[] {
                        this.txtHddId,
                                    this.rtxtMessage,
                        this.btnOK,
                        this.picHeader});
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "ELNEROProductRegisterDialog";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = "Manual Product Registration";
                this.ResumeLayout(false);

            }
            #endregion
        }

        private partial class MessageDialog : Form
        {
            /// <summary>
            /// General message box styled from the owner, with a single OK button that closes it.
            /// </summary>
            private RichTextBox rtxtMessage;
            private PictureBox picHeader;
            private Button btnOK;
            private IProductInfo m_ownerComponent;
            private System.ComponentModel.Container components;

            public MessageDialog(IProductInfo ownerComponent, string message, string caption)
            {
                InitializeComponent();
                this.m_ownerComponent = ownerComponent;
                rtxtMessage.Text = message;
                this.Text = caption;
                if (this.m_ownerComponent != null)
                {
                    picHeader.Image = this.m_ownerComponent.GetLogo();
                    picHeader.BackColor = this.m_ownerComponent.GetLogoBackCol();
                    this.BackColor = this.m_ownerComponent.GetDlgBackCol();
                    rtxtMessage.BackColor = this.m_ownerComponent.GetDlgBackCol();
                    this.Icon = this.m_ownerComponent.GetIcon();
                    rtxtMessage.Text = rtxtMessage.Text.Replace("http://", this.m_ownerComponent.GetProductUri().AbsoluteUri);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// OK closes through its DialogResult property. There is no AcceptButton or
            /// CancelButton, so Enter or Escape close the form only while OK has focus.
            /// </summary>
            private void InitializeComponent()
            {
                this.picHeader = new System.Windows.Forms.PictureBox();
                this.btnOK = new System.Windows.Forms.Button();
                this.rtxtMessage = new System.Windows.Forms.RichTextBox();
                this.SuspendLayout();

                this.picHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
                this.picHeader.Name = "picHeader";
                this.picHeader.Size = new System.Drawing.Size(328, 24);
                this.picHeader.TabIndex = 0;
                this.picHeader.TabStop = false;

                this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.btnOK.Location = new System.Drawing.Point(128, 136);
                this.btnOK.Name = "btnOK";
                this.btnOK.TabIndex = 1;
                this.btnOK.Text = "OK";

                this.rtxtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.rtxtMessage.ForeColor = System.Drawing.Color.Gray;
                this.rtxtMessage.Location = new System.Drawing.Point(24, 40);
                this.rtxtMessage.Name = "rtxtMessage";
                this.rtxtMessage.ReadOnly = true;
                this.rtxtMessage.Size = new System.Drawing.Size(280, 88);
                this.rtxtMessage.TabIndex = 2;
                this.rtxtMessage.Text = "";
                this.rtxtMessage.LinkClicked += new LinkClickedEventHandler(delegate(object sender, LinkClickedEventArgs e) {
                  System.Diagnostics.Process.Start(e.LinkText);
                });

                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.ClientSize = new System.Drawing.Size(328, 165);
                this.Controls.AddRange(new System.Windows.Forms.Control[] {
                        this.rtxtMessage,
                        this.btnOK,
                        this.picHeader});
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "ELNEROMessageBox";
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.ResumeLayout(false);
            }
        }
    }

}
