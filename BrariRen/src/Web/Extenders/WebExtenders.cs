/*
 * Attaches per-control text to ASP.NET Web Forms controls at design time and turns it into
 * client-side JavaScript when a page renders. The text is an alert message, a confirm prompt, a
 * keystroke mask or status-bar text. WebExtender keeps one Hashtable whose keys are control
 * objects (design mode, outside templates), control IDs (inside templates) or UniqueIDs (runtime),
 * and each provider exposes a typed Get/Set pair over it. ExtenderDesigner links the component to
 * the page or user control being designed and to the change service. ExtenderCodeDomSerializer
 * writes each table entry back as a Set<Property> or SetTemplateData call in generated code. At
 * runtime those calls refill the table, and the root control's PreRender walks the control tree,
 * calling ApplyExtenderData for each control that has data.
 */
namespace BrariRen.Web.Extenders
{
    using System;
    using System.Web;
    using System.CodeDom;
    using System.Drawing;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.Design;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Collections;
    using System.Text;
    using BrariRen.Licensing;
    
    /// <summary>
    /// This class is the base class for all WebExtenders.
    /// </summary>
    [LicenseProvider(typeof(ELNEROWebLicenseProvider)), ToolboxItem(false)]
    public class WebExtender : Component, BrariRen.Licensing.IProductInfo, IExtenderProvider
    {
         
        /// <summary>
        /// This extender attaches to the web controls.
        /// </summary>
        /// <param name="extendee">An object representing the control to extend.</param>
        /// <returns>
        /// True if the control accepts attributes and is not a template control, otherwise false.
        /// </returns>
        public virtual bool CanExtend(Object extendee)
        {
            // ApplyExtenderData writes through IAttributeAccessor, so only controls that implement
            // it qualify. Pages and user controls (TemplateControl) are excluded here, and
            // providers that want them override this method.
            return (extendee is IAttributeAccessor && !(extendee is TemplateControl));
        }
    
        /// <summary>
        /// Set by the constructor only when there is no current HttpContext; released and nulled in
        /// Dispose.
        /// </summary>
        private ELNEROLicense m_license = null;
        
        
        /// <summary>
        /// The page or user control whose PreRender event drives InitialiseExtenders; assign it
        /// only through the TemplateControl property so the event subscription follows it.
        /// </summary>
        private TemplateControl m_templateControl = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WebExtender"/> class.
        /// </summary>
        public WebExtender() : this(false) 
        {}
            
        /// <summary>
        /// Read-only view of the data table for ExtenderCodeDomSerializer, which enumerates its
        /// keys to generate setter calls.
        /// </summary>
        internal Hashtable ExtenderDataTable 
        {
            get { return this.m_extenderData; }
        }
                
        /// <summary>
        /// Set by ExtenderDesigner.Initialize. While it is non-null, every table edit in AddItem,
        /// SetItem and RemoveItem is bracketed with change notifications; at runtime it stays null
        /// and edits are silent.
        /// </summary>
        internal IComponentChangeService componentChangeService = null;
        
        /// <summary>
        /// Raised by RefreshRequired and cleared by the designer's LoadComplete handler after it
        /// raises changing/changed for the extender.
        /// </summary>
        internal bool refreshPending = false;
        
        /// <summary>
        /// Keys are Control objects, control IDs or UniqueIDs depending on mode; values are
        /// whatever the typed setters store, in practice strings.
        /// </summary>
        private Hashtable m_extenderData = null;
        
        /// <summary>
        /// Backing field for Enabled; when false, OnPreRender in the base class and the providers
        /// emits no script or attributes.
        /// </summary>
        private bool m_enable = true;
                                            
        /// <summary>
        /// Licensing runs only when HttpContext.Current is null, so not while serving a request.
        /// With register true, a provider instance that allows trial use is asked for a license,
        /// and any license it returns is disposed at once, leaving m_license null. With register
        /// false, which the parameterless constructor passes, LicenseManager.Validate is used; it
        /// throws a LicenseException when no valid license is granted, so construction fails before
        /// the table exists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public WebExtender(bool register)
        {
            if (HttpContext.Current == null)
            {
                if (register)
                {
                    ELNEROWebLicenseProvider elneroLicProvider = new ELNEROWebLicenseProvider();
                    elneroLicProvider.allowTrialUse = register;
                    this.m_license = (ELNEROLicense)elneroLicProvider.GetLicense(null, typeof(WebExtender), this, false);
                    if (m_license != null)
                    {
                        m_license.Dispose();
                        m_license = null;
                    }
                }
                else
                {
                    this.m_license = (ELNEROLicense)LicenseManager.Validate(typeof(WebExtender), this);
                }
            }
            // Created in every mode, so GetExtenderData and the setters can use the table without
            // a null check.
            this.m_extenderData = new Hashtable();
        }
                    
        /// <summary>
        /// This function returns the extender data associated with a control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the control to use.
        /// </param>
        /// <returns>The extender data stored for the control, or null.
        /// </returns>
        protected object GetExtenderData(Control control)
        {
            if (control != null)
            {
                // Lookup order is object key (design mode only), then ID, then UniqueID. Example:
                // a button with ID "Btn1" inside a template is stored at design time under "Btn1".
                // The serializer writes SetTemplateData("Btn1", text), so at runtime the ID branch
                // finds it.
                if (base.DesignMode && m_extenderData.Contains(control))
                {
                    return m_extenderData[control];
                }
                else if (control.ID != null && m_extenderData.Contains(control.ID))
                {
                    return m_extenderData[control.ID];
                }
                else if (control.UniqueID != null && m_extenderData.Contains(control.UniqueID))
                {
                    return m_extenderData[control.UniqueID];
                }
            }
            // Reached for a null control or when no key form matches. The typed getters cast this
            // null to string and return null.
            return null;
        }
        
        /// <summary>
        /// This function sets the extenderData associated with a web control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the web control to use.
        /// </param>
        /// <param name="extenderData"> 
        /// The data to store for the control; null or an empty string removes it.
        /// </param>
        protected void SetExtenderData(Control control, Object extenderData)
        {
            if (control != null)
            {
                // In design mode the key is normally the control object. If the template editing
                // service reports a non-empty containing template name, the control's ID is used
                // instead, so the serializer emits a string-keyed SetTemplateData call for it.
                if (base.DesignMode)
                {
                    Object controlKey = control;
                    if (!(control is TemplateControl))
                    {
                        ITemplateEditingService editService = (ITemplateEditingService)base.GetService(typeof(ITemplateEditingService));
                        if (editService != null)
                        {
                            String strTemplateName = editService.GetContainingTemplateName(control);
                            if (strTemplateName != null && strTemplateName != string.Empty){controlKey = control.ID;}
                        }
                    }
                    // For an existing key, a real value replaces the entry and null or "" removes
                    // it. The return skips the add branch, which would otherwise try to add a
                    // duplicate key.
                    if (this.m_extenderData.Contains(controlKey))
                    {
                        // For non-string data, "as string" yields null, which is not equal to "",
                        // so any non-null object counts as a value.
                        if (extenderData != null && extenderData as string != string.Empty)
                        {
                            this.SetItem(controlKey, extenderData);
                        }
                        else
                        {
                            this.RemoveItem(controlKey);
                        }
                        return;
                    }
                    else
                    {
                        // A new key with null or "" is ignored, so clearing a value never creates
                        // an entry.
                        if (extenderData != null && extenderData as string != string.Empty)
                        {
                            this.AddItem(controlKey, extenderData);
                        }
                    }
                }
                else
                {
                    // Outside design mode the entry is keyed by UniqueID through the same
                    // string-keyed path that generated code uses.
                    this.SetTemplateData(control.UniqueID, extenderData);
                }
            }                 
        }
        
        /// <summary>
        /// String-keyed store used both by generated code from ExtenderCodeDomSerializer and by
        /// SetExtenderData at runtime. A null controlID is ignored; otherwise it follows the same
        /// replace, remove and add rules as the design-mode branch.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public void SetTemplateData(string controlID, object extenderData)
        {    
            if (controlID != null)
            {
                if (this.m_extenderData.Contains(controlID))
                {
                    if (extenderData != null && extenderData as string != string.Empty)
                    {
                        this.SetItem(controlID, extenderData);
                    }
                    else
                    {
                        this.RemoveItem(controlID);
                    }
                    return;
                }
                
                if (extenderData != null && extenderData as string != string.Empty)
                {
                    this.AddItem(controlID, extenderData);
                }
            }
        }
                
        /// <summary>
        /// Hook that turns stored data into markup for one control; the base does nothing.
        /// InitialiseExtenders calls it only when the data is non-null.
        /// </summary>
        internal virtual void ApplyExtenderData(Control extendee, object extenderData)
        {}

        /// <summary>
        /// Depth-first walk over the children of parentControl; the control passed in is never
        /// handed to ApplyExtenderData itself. That is why the alert and status providers emit
        /// page-level text separately. The walk does not descend below nested TemplateControls such
        /// as user controls.
        /// </summary>
        private void InitialiseExtenders(Control parentControl)
        {
            Object extenderData;     
            foreach (Control control in parentControl.Controls)
            {
                if (control is IAttributeAccessor)
                {
                    extenderData = this.GetExtenderData(control);
                    if (extenderData != null)
                    {
                        this.ApplyExtenderData(control, extenderData);
                    }
                }
                if (!(control is TemplateControl))
                {
                    InitialiseExtenders(control);
                }
            }
        }
        
        /// <summary>
        /// Only sets the flag; the designer's LoadComplete handler performs the actual change
        /// notification.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]                
        public void RefreshRequired()
        {
            this.refreshPending = true;
        }
                        
        /// <summary>
        /// Re-keys an entry when a control moves into or out of a template. A control in a template
        /// but stored under its object moves to its ID. A control outside templates but stored
        /// under its ID moves to its object. Each value is read before it is added under the new
        /// key, and only then is the old key removed.
        /// </summary>
        internal void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            Control control = e.Component as Control;
            if (control != null && !(control is TemplateControl))
            {
                ITemplateEditingService editService = (ITemplateEditingService)base.GetService(typeof(ITemplateEditingService));
                if (editService != null)
                {
                    String strTemplateName = editService.GetContainingTemplateName(control);
                    if (strTemplateName != null && strTemplateName != string.Empty)
                    {
                        if (this.m_extenderData.Contains(control))
                        {
                            // In design mode GetExtenderData checks the object key first, so the
                            // value carried over is the object-keyed one.
                            this.AddItem(control.ID, GetExtenderData(control));
                            this.RemoveItem(control);
                        }
                    }
                    else
                    {
                        if (this.m_extenderData.Contains(control.ID))
                        {
                            // GetExtenderData reaches the ID entry here when no object-keyed entry
                            // exists.
                            this.AddItem(control, GetExtenderData(control));
                            this.RemoveItem(control.ID);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only object-keyed entries are removed here; entries stored under an ID or UniqueID are
        /// left in the table.
        /// </summary>
        internal void OnComponentRemoved(object sender, ComponentEventArgs e)
        {
            Control control = e.Component as Control;
            if (control != null && this.m_extenderData.Contains(control))
            {
                this.RemoveItem(control);
            }
        }
        
        /// <summary>
        /// Only entries of templated controls are stored under a name, so only those need moving
        /// from OldName to NewName. Object-keyed entries follow the object and need no change.
        /// </summary>
        internal void OnComponentRenamed(object sender, ComponentRenameEventArgs e)
        {
            Control control = e.Component as Control;
            if (control != null && !(control is TemplateControl))
            {
                ITemplateEditingService editService = (ITemplateEditingService)base.GetService(typeof(ITemplateEditingService));
                if (editService != null)
                {
                    String strTemplateName = editService.GetContainingTemplateName(control);
                    if (strTemplateName != null && strTemplateName != string.Empty)
                    {
                        if (this.m_extenderData.Contains(e.OldName))
                        {
                            this.AddItem(e.NewName, this.m_extenderData[e.OldName]);
                            this.RemoveItem(e.OldName);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// All table mutations go through AddItem, SetItem and RemoveItem. With a change service,
        /// the edit is wrapped in OnComponentChanging/OnComponentChanged for the extender as a
        /// whole (null member), so the designer sees the extender as changed. Hashtable.Add throws
        /// on a duplicate key, which is why callers check Contains first.
        /// </summary>
        private void AddItem(object key, object extenderData)
        {
            if (this.componentChangeService != null)
            {
                componentChangeService.OnComponentChanging(this, null);
                this.m_extenderData.Add(key, extenderData);
                componentChangeService.OnComponentChanged(this, null, null, null);
            }
            else {this.m_extenderData.Add(key, extenderData);}
        }
        
        /// <summary>
        /// The indexer adds the key if absent and replaces the value if present.
        /// </summary>
        private void SetItem(object key, object extenderData)
        {
            if (this.componentChangeService != null)
            {
                componentChangeService.OnComponentChanging(this, null);
                this.m_extenderData[key] = extenderData;
                componentChangeService.OnComponentChanged(this, null, null, null);
            }
            else {this.m_extenderData[key] = extenderData;}
        }
        
        /// <summary>
        /// Hashtable.Remove does nothing when the key is absent.
        /// </summary>
        private void RemoveItem(object key)
        {            
            if (this.componentChangeService != null)
            {
                componentChangeService.OnComponentChanging(this, null);
                this.m_extenderData.Remove(key);
                componentChangeService.OnComponentChanged(this, null, null, null);
            }
            else {this.m_extenderData.Remove(key);}
        }
        
        /// <summary>
        /// Subscribed to the root control's PreRender through the TemplateControl setter, and it
        /// reads HttpContext.Current, so it assumes a live request. It walks the tree once for each
        /// ProvidePropertyAttribute declared directly on the runtime type; every provider shown
        /// declares one, so the walk runs once.
        /// </summary>
        internal virtual void OnPreRender(object sender, EventArgs e)
        {        
            if (this.m_enable && HttpContext.Current.Request.Browser.JavaScript)
            {    
                Object[] attribs = this.GetType().GetCustomAttributes(false);
                foreach (Attribute attrib in attribs)
                {
                    if (attrib is ProvidePropertyAttribute)
                    {
                        this.InitialiseExtenders(this.m_templateControl);
                    }
                }
            }
        }
       
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public Color GetDlgBackCol()
        {
            return Color.White;
        }
        
        /// <summary>
        /// Each call creates a new Icon from a resource embedded in the runtime type's assembly;
        /// the caller owns and should dispose it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public Icon GetIcon()
        {
            return new Icon(this.GetType().Module.Assembly.GetManifestResourceStream("BrariRen.Web.Extenders.images.tmglogo.ico"));
        }
        
        /// <summary>
        /// Each call creates a new Bitmap from an embedded resource; the stream name must match the
        /// manifest resource name exactly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public Bitmap GetLogo()
        {
            return new Bitmap(this.GetType().Module.Assembly.GetManifestResourceStream("BrariRen.Web.Extenders.images.WebExtendersRegLogo.gif"));            
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Color GetLogoBackCol()
        {
            return Color.FromArgb(222, 231, 237);
        }
        
        /// <summary>
        /// Returns a fixed Uri for IProductInfo.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Uri GetProductUri()
        {
            return new Uri("http://www.productsite.example");
        }
        
        /// <summary>
        /// Returns a constant for IProductInfo; nothing in this code derives it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetProductData()
        {
            return 11003;
        }
        
        /// <summary>
        /// Enabled state of the component.
        /// </summary>
        [Category("Behavior"), Description("Enabled state of the component."), DefaultValue(true)]            
        public bool Enabled
        {
            get{return this.m_enable;}
            // Can be changed at any time before PreRender; only the PreRender handlers read it.
            set{this.m_enable = value;}
        }               

        /// <summary>
        ///		Dispose of resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Unhooks PreRender first so the page no longer calls into a disposed extender, then
            // releases any license. This runs whatever the disposing flag is.
            if (this.m_templateControl != null)
            {
                this.m_templateControl.PreRender -= new EventHandler(this.OnPreRender);
                this.m_templateControl = null;
            }            
            
            // Dispose of license.
            if (this.m_license != null)
            {
                this.m_license.Dispose();
                this.m_license = null;
            }
            
            base.Dispose(disposing);
        }
        
        [DefaultValue(null), Browsable(false)]
        public TemplateControl TemplateControl
        {
            get {return this.m_templateControl;}
            set
            {
                // The old subscription is removed before the field changes. Assigning the same
                // control again therefore unsubscribes and resubscribes, and the handler stays
                // attached once. Removal with a new delegate works because delegates with the same
                // target and method compare equal.
                if (this.m_templateControl != null){this.m_templateControl.PreRender -= new EventHandler(this.OnPreRender);}
                this.m_templateControl = value;
                if (this.m_templateControl != null){this.m_templateControl.PreRender += new EventHandler(this.OnPreRender);}
            }
        }
    }

    /// <summary>
    /// Shows a JavaScript alert when a button, hyperlink, image button or link button is clicked,
    /// or when the page itself loads. ProvideProperty("AlertText") is how designers learn about the
    /// AlertText property, and how the serializer builds the "SetAlertText" call name.
    /// </summary>
    [DesignerSerializer(typeof(BrariRen.Web.Extenders.Design.ExtenderCodeDomSerializer), typeof(CodeDomSerializer))]
    [ToolboxItem(true), ToolboxBitmap(typeof(AlertProvider), "images.AlertProvider.bmp")]
    [ToolboxItemFilter("System.Web.UI", ToolboxItemFilterType.Require), ProvideProperty("AlertText", typeof(Control))]
    [Designer(typeof(BrariRen.Web.Extenders.Design.ExtenderDesigner), typeof(IDesigner)), LicenseProvider(typeof(ELNEROWebLicenseProvider))]
    public sealed class AlertProvider : WebExtender
    {
    
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Runtime text for the page or user control itself. InitialiseExtenders never visits the
        /// root, so this text is emitted as a script block in OnPreRender rather than as an onclick
        /// attribute.
        /// </summary>
        private string m_preRenderData = null;
        
        /// <summary>
        /// Adding itself to the container lets the container dispose this component along with its
        /// other components.
        /// </summary>
        public AlertProvider(IContainer container) {container.Add(this);InitializeComponent();}
        
        public AlertProvider() {InitializeComponent();}
        
        private void InitializeComponent()
        { components = new System.ComponentModel.Container(); }
            
        /// <summary>
        /// This function returns the alert message associated with a control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the control to use.
        /// </param>
        /// <returns>The alert message to display when the control is clicked.
        /// </returns>
        [DefaultValue(null), Description("The alert message to display in the clients browser.")]
        public string GetAlertText(Control control)
        {
            return (string)GetExtenderData(control);
        }
        
        /// <summary>
        /// This function sets the alert message associated with a control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the control to use.
        /// </param>
        /// <param name="alertText"> 
        /// A string representing the alert message to display when
        /// the control is clicked.
        /// </param>
        public void SetAlertText(Control control, string alertText)
        {       
            // Null and unsupported controls fail every type test in CanExtend, so they are
            // silently ignored.
            if (this.CanExtend(control))            
            {   
                // At runtime a TemplateControl's text bypasses the table. At design time it is
                // stored under the root object, which the serializer writes as SetAlertText(this,
                // text).
                if (control is TemplateControl && !(base.DesignMode))
                {
                    this.m_preRenderData = alertText;
                    return;
                }
                this.SetExtenderData(control, alertText);
            }      
        }
                
        /// <summary>
        /// This extender attaches to clickable web controls and template controls.
        /// </summary>
        /// <param name="extendee">An object representing the control to apply the alert to.</param>
        /// <returns>
        /// True if the control is a button, hyperlink, image button, link button or template control, otherwise false.
        /// </returns>
        public override bool CanExtend(Object extendee)
        {
            // Unlike the base class, TemplateControl is included so a page-level alert can be set.
            return (extendee is Button || extendee is HyperLink || extendee is ImageButton || extendee is LinkButton || extendee is TemplateControl);
        }
             
        /// <summary>
        /// Example: text "Hello" gives onclick = alert("AlertProvider Trial: Hello"); an existing
        /// onclick value is replaced.
        /// </summary>
        internal override void ApplyExtenderData(Control extendee, object extenderData)
        {
            ((IAttributeAccessor)extendee).SetAttribute("onclick", string.Format("alert(\"{0} Trial: {1}\");", this.GetType().Name, extenderData.ToString()));
        }
        
        internal override void OnPreRender(object sender, EventArgs e)
        {
            // Disabled, or a browser without JavaScript, adds no script, as in the base class.
            // Null or empty text adds no script. The key is the type's full name, so only one
            // block of this type is added per page.
            if (this.Enabled && HttpContext.Current.Request.Browser.JavaScript && this.TemplateControl != null && this.m_preRenderData != null && this.m_preRenderData != string.Empty)
            {
                // Example: page text "Welcome" registers <script
                // language="javascript">alert("AlertProvider Trial: Welcome");</script>.
                this.TemplateControl.Page.RegisterClientScriptBlock(this.GetType().FullName, string.Format("<script language=\"javascript\">alert(\"{0} Trial: {1}\");</script>", this.GetType().Name, this.m_preRenderData));
            }
            // The base call then checks Enabled and JavaScript again and applies per-control
            // onclick attributes.
            base.OnPreRender(sender, e);
        }
    }
    
    /// <summary>
    /// Asks the user to confirm before a click on a button, hyperlink, image button or link button
    /// goes ahead. The generated handler returns the result of confirm().
    /// </summary>
    [DesignerSerializer(typeof(BrariRen.Web.Extenders.Design.ExtenderCodeDomSerializer), typeof(CodeDomSerializer))]
    [ToolboxItem(true), ToolboxBitmap(typeof(ConfirmProvider), "images.ConfirmProvider.bmp")]
    [ToolboxItemFilter("System.Web.UI", ToolboxItemFilterType.Require), ProvideProperty("ConfirmText", typeof(Control))]
    [Designer(typeof(BrariRen.Web.Extenders.Design.ExtenderDesigner), typeof(IDesigner)), LicenseProvider(typeof(ELNEROWebLicenseProvider))]    
    public sealed class ConfirmProvider : WebExtender
    {
        private System.ComponentModel.Container components = null;
        
        public ConfirmProvider(IContainer container) {container.Add(this);InitializeComponent();}
        
        public ConfirmProvider() {InitializeComponent();}
        
        private void InitializeComponent()
        { components = new System.ComponentModel.Container(); }
            
        /// <summary>
        /// This function returns the confirm message associated with a control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the control to use.
        /// </param>
        /// <returns>The confirm message to display when the control is clicked.
        /// </returns>
        [DefaultValue(null), Description("The confirm message to display when the control is clicked.")]
        public string GetConfirmText(Control control)
        {
            return (string)GetExtenderData(control);
        }
        
        /// <summary>
        /// This function sets the confirm message associated with a control.
        /// </summary>
        /// <param name="control"> 
        /// A <see cref="Control"/> representing the control to use.
        /// </param>
        /// <param name="confirmText"> 
        /// A string representing the confirm message to display when
        /// the control is clicked.
        /// </param>
        public void SetConfirmText(Control control, string confirmText)
        {       
            if (this.CanExtend(control))
            {   
                // Unlike AlertProvider, there is no page-level case, because CanExtend excludes
                // TemplateControl; all values go through the table.
                this.SetExtenderData(control, confirmText);
            }
        }
                       
        /// <summary>
        /// This extender attaches to clickable web controls.
        /// </summary>
        /// <param name="extendee">An object representing the control to apply the confirm prompt to.</param>
        /// <returns>
        /// True if the control is a button, hyperlink, image button or link button, otherwise false.
        /// </returns>
        public override bool CanExtend(Object extendee)
        {
            return (extendee is Button || extendee is HyperLink || extendee is ImageButton || extendee is LinkButton);
        }
             
        /// <summary>
        /// Example: "Delete?" gives onclick = return confirm("ConfirmProvider Trial: Delete?").
        /// Returning false from onclick cancels the click's default action in the browser.
        /// </summary>
        internal override void ApplyExtenderData(Control extendee, object extenderData)
        {
            ((IAttributeAccessor)extendee).SetAttribute("onclick", string.Format("return confirm(\"{0} Trial: {1}\");", this.GetType().Name, extenderData.ToString()));
        }
    }
}

namespace BrariRen.Web.Extenders.Design
{
    using System;
    using System.CodeDom;
    using System.ComponentModel;        
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Web.UI;
    
    
    /// <summary>
    /// Designer serializer named by each provider's DesignerSerializer attribute. It lets the
    /// default component serializer do the usual work and then appends one setter call per stored
    /// control entry.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]                    
    public class ExtenderCodeDomSerializer : CodeDomSerializer
    {    
        /// <summary>
        /// Deserialization is delegated to the serializer the manager supplies for WebExtender. Any
        /// exception is reported to the manager and null is returned instead of propagating.
        /// </summary>
        public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
        {
            // First, get the serializer from the base. This will do the initial work of deserializing
            // properties and fields into the resulting object.
            CodeDomSerializer baseClassSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(WebExtender), typeof(CodeDomSerializer));
            object retVal = null;
            try
            {
                retVal = baseClassSerializer.Deserialize(manager, codeObject);
            }
            catch(Exception ex){manager.ReportError(ex);}
            return retVal;
        }
                
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            // BaseType is Component. Asking for the provider's own type would return this
            // serializer again through its DesignerSerializer attribute, and Serialize would call
            // itself.
            CodeDomSerializer baseClassSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(WebExtender).BaseType, typeof(CodeDomSerializer));
            
            object codeObject = null;
            WebExtender extender = null;
                                    
            // Since we have a baseclass serializer, invoke its Serialize method first.
            // This will do the work of generically serializing the object.

            if (baseClassSerializer != null)
            {
                // extender is assigned only alongside codeObject. When there is no base
                // serializer, codeObject stays null and the block below, which dereferences
                // extender, is skipped.
                codeObject = baseClassSerializer.Serialize(manager, value);
                extender = (WebExtender)value;
            }
                                                
            // Serialize the extender data stored for each control.
            if (codeObject is CodeStatementCollection)
            {
                // Only a statement collection can be extended; any other result is returned
                // unchanged.
                CodeStatementCollection statements = (CodeStatementCollection)codeObject;
                    
                // Next, find out the variable name that was assigned when serialization the object. We
                // create a reference to the variable instead.
                CodeExpression refExpression = base.SerializeToReferenceExpression(manager, value);
                
                // Without a reference to the extender's variable no setter call can be written, so
                // nothing is appended.
                if (refExpression != null)
                {
                    CodeThisReferenceExpression thisExpressionVal = new CodeThisReferenceExpression();
                    
                    Object[] attribs = extender.GetType().GetCustomAttributes(false);
                    foreach (Attribute attrib in attribs)
                    {
                        if (attrib is ProvidePropertyAttribute)
                        {
                            // Example: ProvideProperty("MaskExpression") gives the method name
                            // "SetMaskExpression".
                            String strMethodToCall = "Set" + ((ProvidePropertyAttribute)attrib).PropertyName;
                    
                            // Keys are design-mode Control objects or string IDs of templated
                            // controls; the two branches below handle them.
                            foreach (object componentKey in extender.ExtenderDataTable.Keys)
                            {
                                // Controls outside templates become a call such as
                                // Set<Property>(this.<ID>, value), which goes back through the
                                // typed setter and its CanExtend check. The page being designed
                                // becomes Set<Property>(this, value); other template controls are
                                // skipped.
                                if (componentKey is Control && (!(componentKey is TemplateControl) || componentKey == extender.TemplateControl))
                                {   
                                    // Example: a TextBox "txtZip" on a page with a provider
                                    // referenced as maskProvider1 yields
                                    // maskProvider1.SetMaskExpression(this.txtZip, value), while
                                    // the page itself yields SetMaskExpression(this, value).
                                    CodeExpression key = (componentKey == extender.TemplateControl) ? (CodeExpression)thisExpressionVal : new CodeFieldReferenceExpression(thisExpressionVal, ((Control)componentKey).ID);
                                    // CodePrimitiveExpression expects a primitive or string value,
                                    // which the typed setters store.
                                    CodePrimitiveExpression extenderValue = new CodePrimitiveExpression(extender.ExtenderDataTable[componentKey]);
                                    
                                    CodeMethodInvokeExpression serializeMethodInvoke =
                                        new CodeMethodInvokeExpression(
                                            refExpression, // reference to the Extender component
                                            strMethodToCall,
                                            new CodeExpression[] {key, extenderValue}
                                        );
                                    
                                    statements.Add(serializeMethodInvoke);
                                }
                                else if (componentKey is string)
                                {
                                    // Example: key "txtZip" yields
                                    // maskProvider1.SetTemplateData("txtZip", value). At runtime
                                    // this stores the value under that ID, and GetExtenderData
                                    // matches it through control.ID.
                                    CodePrimitiveExpression key = new CodePrimitiveExpression(componentKey);
                                    CodePrimitiveExpression extenderValue = new CodePrimitiveExpression(extender.ExtenderDataTable[componentKey]);
                                    
                                    CodeMethodInvokeExpression serializeMethodInvoke =
                                        new CodeMethodInvokeExpression(
                                            refExpression, // reference to the Extender component
                                            "SetTemplateData",
                                            new CodeExpression[] {key, extenderValue}
                                        );
                                    
                                    statements.Add(serializeMethodInvoke);
                                }
                            }
                        }
                    }
                }
            }

            return codeObject;
        }
    }

    /// <summary>
    /// Design-time companion that connects each extender to the designer host and change service,
    /// and detaches the change handlers on dispose.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]            
    public class ExtenderDesigner : ComponentDesigner
    {
        /// <summary>
        /// base.Initialize must run first so GetService and Component work.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            WebExtender webExtender = component as WebExtender;
            
            IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
            if (host != null)
            {
                // Setting this property subscribes the extender to the root page or user control's
                // PreRender, the same link InitialiseExtenders relies on.
                if (host.RootComponent is TemplateControl && webExtender != null)
                {webExtender.TemplateControl = (TemplateControl)host.RootComponent;}                
                    
                // Runs after the document loads. If RefreshRequired was called, change
                // notifications are raised through the designer so the host treats the extender as
                // modified, and then the flag is cleared.
                host.LoadComplete += new EventHandler((sender, e) =>
                {
                    WebExtender extender = (WebExtender)this.Component;
                    if (extender != null && extender.refreshPending)
                    {
                        base.RaiseComponentChanging(null);
                        base.RaiseComponentChanged(null, null, null);
                        extender.refreshPending = false;
                    }
                });
            }
            
            // These handlers keep table keys in step with control moves, renames and deletions.
            IComponentChangeService cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
            if (cs != null)
            {
                cs.ComponentChanged += new ComponentChangedEventHandler(webExtender.OnComponentChanged);
                cs.ComponentRemoved += new ComponentEventHandler(webExtender.OnComponentRemoved);
                cs.ComponentRename += new ComponentRenameEventHandler(webExtender.OnComponentRenamed);
                // Giving the extender the service turns on change notifications for every table
                // edit.
                webExtender.componentChangeService = cs;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The change service outlives this designer, so its handlers are detached here.
            IComponentChangeService cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
            WebExtender webExtender = this.Component as WebExtender;
            // Removing new delegates with the same target and methods detaches the ones added in
            // Initialize.
            if (disposing && cs != null && webExtender != null)
            {
                cs.ComponentChanged -= new ComponentChangedEventHandler(webExtender.OnComponentChanged);
                cs.ComponentRemoved -= new ComponentEventHandler(webExtender.OnComponentRemoved);
                cs.ComponentRename -= new ComponentRenameEventHandler(webExtender.OnComponentRenamed);
            }
            base.Dispose(disposing);
        }
    }
}

namespace BrariRen.Web.Extenders
{
    using System;
    using System.Web;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Drawing;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using BrariRen.Licensing;

    /// <summary>
    /// Restricts which characters can be typed into a TextBox. The stored mask is a regular
    /// expression tested against each key press by a shared JavaScript function that is registered
    /// once per page.
    /// </summary>
    [DesignerSerializer(typeof(BrariRen.Web.Extenders.Design.ExtenderCodeDomSerializer), typeof(CodeDomSerializer))]
    [ToolboxItem(true), ToolboxBitmap(typeof(MaskProvider), "images.MaskProvider.bmp")]
    [ToolboxItemFilter("System.Web.UI", ToolboxItemFilterType.Require), ProvideProperty("MaskExpression", typeof(Control))]
    [Designer(typeof(BrariRen.Web.Extenders.Design.ExtenderDesigner), typeof(IDesigner)), LicenseProvider(typeof(ELNEROWebLicenseProvider))]
    public sealed class MaskProvider : WebExtender
    {
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Set only when OutputMaskRoutine runs and read in ApplyExtenderData to pick the call
        /// form. If the script block is already registered under the type's name, this instance
        /// keeps its current value.
        /// </summary>
        private bool     m_isMicrosoft = false;
        
        public MaskProvider(IContainer container) {container.Add(this);InitializeComponent();}
        
        public MaskProvider() {InitializeComponent();}
        
        private void InitializeComponent()
        { components = new System.ComponentModel.Container(); }
                        
        [DefaultValue(null), Description("The mask expression to apply when the control is edited.")]
        public string GetMaskExpression(Control control)
        {
            return (string)GetExtenderData(control);
        }
        
        /// <summary>
        /// Only a TextBox passes CanExtend; any other control, or null, is ignored.
        /// </summary>
        public void SetMaskExpression(Control control, string maskExpression)
        {
            if (this.CanExtend(control))
            {   
                this.SetExtenderData(control, maskExpression);
            }
        }
        
        /// <summary>
        /// Builds MaskKeyStroke, which tests the single typed character against regEx and returns
        /// true to allow the key or false to block it. The Internet Explorer form takes (regEx) and
        /// reads the global event.keyCode; the other form takes (event, regEx) and reads
        /// event.which.
        /// </summary>
        private void OutputMaskRoutine()
        {
            // The browser name from the request's capabilities is searched for "IE",
            // case-sensitively.
            m_isMicrosoft = HttpContext.Current.Request.Browser.Browser.IndexOf("IE") != -1;
            
            System.Text.StringBuilder strScript =
                new StringBuilder("<script language=\"javascript\">");
            strScript.Append("function MaskKeyStroke(");
            if (this.m_isMicrosoft){strScript.Append("regEx){var key = String.fromCharCode(event.keyCode);");}
            else {strScript.Append("event,regEx){var key = String.fromCharCode(event.which);");}
            // match returns null when the character does not match, so the function returns false
            // and the key is suppressed.
            strScript.Append("return (key.match(regEx)!=null);}</script>");
            // The registration key is the type's full name, the same key ApplyExtenderData checks
            // before emitting.
            this.TemplateControl.Page.RegisterClientScriptBlock(this.GetType().FullName,
                strScript.ToString());    
        }
                           
        public override bool CanExtend(Object extendee)
        {
            return (extendee is TextBox);
        }
        
        internal override void ApplyExtenderData(Control extendee, object extenderData)
        {
            // The first masked TextBox on the page emits the script. TemplateControl is non-null
            // here because OnPreRender, which leads here, is attached only through it.
            if (!this.TemplateControl.Page.IsClientScriptBlockRegistered(this.GetType().FullName)) {OutputMaskRoutine();}
            // Regex.Escape backslash-escapes characters such as \, * and [. Example: mask \d
            // becomes \\d, which the single-quoted JavaScript literal reads back as \d for match.
            string regExpression = Regex.Escape(extenderData.ToString());
            // Example: mask \d gives onkeypress = return MaskKeyStroke('\\d'); in the non-IE form
            // the event object is passed first.
            if (this.m_isMicrosoft){((IAttributeAccessor)extendee).SetAttribute("onkeypress", string.Format("return MaskKeyStroke('{0}');", regExpression));}
            else {((IAttributeAccessor)extendee).SetAttribute("onkeypress", string.Format("return MaskKeyStroke(event,'{0}');", regExpression));}              
        }
    }

    /// <summary>
    /// Sets the browser's status-bar text while the pointer is over a supported control, and sets
    /// the window's default status text for the page.
    /// </summary>
    [DesignerSerializer(typeof(BrariRen.Web.Extenders.Design.ExtenderCodeDomSerializer), typeof(CodeDomSerializer))]
    [ToolboxItem(true), ToolboxBitmap(typeof(StatusProvider), "images.StatusProvider.bmp")]
    [ToolboxItemFilter("System.Web.UI", ToolboxItemFilterType.Require), ProvideProperty("StatusText", typeof(Control))]
    [Designer(typeof(BrariRen.Web.Extenders.Design.ExtenderDesigner), typeof(IDesigner)), LicenseProvider(typeof(ELNEROWebLicenseProvider))]
    public sealed class StatusProvider : WebExtender
    {
    
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Runtime status text for the Page itself. The root is never visited by
        /// InitialiseExtenders, so this text becomes a defaultStatus script block instead of an
        /// attribute.
        /// </summary>
        private string m_preRenderData = null;
        
        public StatusProvider(IContainer container) {container.Add(this);InitializeComponent();}
        
        public StatusProvider() {InitializeComponent();}
        
        private void InitializeComponent()
        { components = new System.ComponentModel.Container(); }

            
        [DefaultValue(null), Description("The text to display in the status bar of the clients browser.")]
        public string GetStatusText(Control control)
        {
            return (string)GetExtenderData(control);
        }
        
        public void SetStatusText(Control control, string statusText)
        {       
            if (this.CanExtend(control))
            {
                // Page is the only TemplateControl that CanExtend accepts here, so the check names
                // Page directly.
                if (control is Page && !(base.DesignMode))
                {
                    this.m_preRenderData = statusText;
                    return;
                }
                this.SetExtenderData(control, statusText);
            }
        }
        
        public override bool CanExtend(Object extendee)
        {
            // ImageButton derives from Image and is excluded explicitly; Page is included for the
            // page-level default status text.
            return (extendee is AdRotator || extendee is Calendar || extendee is DataGrid || extendee is HyperLink || (extendee is System.Web.UI.WebControls.Image && !(extendee is ImageButton)) || extendee is LinkButton || extendee is Panel || extendee is Page || extendee is Table);
        }
             
        /// <summary>
        /// Example: "Home" gives onmouseover = status="StatusProvider Trial: Home";return true, and
        /// onmouseout clears it. Returning true keeps the assigned status from being replaced by
        /// the link's own text.
        /// </summary>
        internal override void ApplyExtenderData(Control extendee, object extenderData)
        {
            ((IAttributeAccessor)extendee).SetAttribute("onmouseover",
                string.Format("status=\"{0} Trial: {1}\";return true",
                this.GetType().Name, extenderData.ToString()));
            ((IAttributeAccessor)extendee).SetAttribute("onmouseout",
                "status=''");            
        }
        
        internal override void OnPreRender(object sender, EventArgs e)        
        {
            // Disabled, or a browser without JavaScript, adds no script, as in the base class.
            // The block is registered only once per page, under the type's full name, even if
            // PreRender is raised more than once.
            if (this.Enabled && HttpContext.Current.Request.Browser.JavaScript && this.TemplateControl != null && this.m_preRenderData != null && this.m_preRenderData != string.Empty && !(this.TemplateControl.Page.IsClientScriptBlockRegistered(this.GetType().FullName)))
            {
                // Example: page text "Ready" registers defaultStatus="StatusProvider Trial: Ready"
                // as the window's default status text.
                this.TemplateControl.Page.RegisterClientScriptBlock(this.GetType().FullName,
                string.Format("<script language=\"javascript\">defaultStatus=\"{0} Trial: {1}\"</script>",
                this.GetType().Name, this.m_preRenderData));
            }
            
            // The base call then applies per-control mouse attributes through the tree walk.
            base.OnPreRender(sender, e);
        }
    }
}
