/*
 * A LicenseProvider that decides whether a component may be used. GetLicense reads license details
 * either from a machine registry key at design time, creating a new trial entry if none exists, or
 * from the license context's saved key at run time. It then validates them, may show dialogs
 * asking for a code, and returns an ELNEROLicense or null. License details are a four-element
 * string array (namespace, mode string, date segment, registration flag). EncodeLicense turns them
 * into nested 3DES/Base64 text, and DecodeKeyString reverses this. GetLicense puts the context,
 * type and instance into fields that the helpers read, and clears them at the end, so the helpers
 * only work inside a GetLicense call.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BrariRen.Licensing
{
    // License provider ========================
    #region    The license provider class
    public partial class ELNEROWebLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Runs on the finalizer thread. Join waits until the aborted background thread has
        /// actually ended.
        /// </summary>
        ~ELNEROWebLicenseProvider()
        {
            // Stop the background thread if it is still running
            if (m_httpThreadRunner != null && m_httpThreadRunner.IsAlive)
            {
                m_httpThreadRunner.Abort();
                m_httpThreadRunner.Join();
            }
        }

        // License validity checks
        bool ProductLicenceValidityCheck(string[] licenseDetails, out ELNEROLicenseType licType)
        {
            // licType is Trial on every path through this method, so callers that switch on it end
            // up in their Trial case.
            licType = ELNEROLicenseType.Trial;
            // Null details, for example from a failed decode in GetLicenseDetailsFromReg, skip to
            // the final call with the Temp mode string.
            if (licenseDetails != null)
            {
                // Needs at least three elements; a shorter array throws IndexOutOfRangeException
                // to the caller.
                string prodname = licenseDetails[0];
                string lictype = licenseDetails[1];
                string key = licenseDetails[2];
                // Compare assembly to detected license; bomb out if mismatch
                if (GetNamespace().IndexOf(prodname) == -1)
                    return ProductLicenseInvalid(prodname);

                // At design time a trial key is checked against its date only when a designer host
                // was found. Otherwise it goes to VerifyHlocLicence.
                if (this.GetLicenseUsageMode() == LicenseUsageMode.Designtime)
                {
                    if (lictype == ELNEROTempLicenseModeString())
                        return ProductLicenseInvalid(prodname);
                    if (lictype == ELNEROTrialLicenseModeString())
                    {
                        licType = ELNEROLicenseType.Trial;
                        if (displayLicenseUserInterface)
                            return ValidateTrialExpireDate(key);
                        else
                            return VerifyHlocLicence(key);
                    }
                }
                else
                {
                    // an unregistered license is invalid at runtime
                    if (lictype == ELNEROTempLicenseModeString())
                        return ProductLicenseInvalid(prodname);

                    // At run time a trial key is always date-checked, so an expired trial ends in
                    // a LicenseException rather than a false return.
                    if (lictype == ELNEROTrialLicenseModeString())
                    {
                        licType = ELNEROLicenseType.Trial;
                        return ValidateTrialExpireDate(key);
                    }
                }
            }
            // Reached for null details and for mode strings that match neither branch.
            return ProductLicenseInvalid(ELNEROTempLicenseModeString());
        }

        /// <summary>
        /// Stores its arguments in fields for the helpers, chooses the design-time or run-time
        /// source, and loops on ProductLicenceValidityCheck until a license is built or the user
        /// declines. It then saves the key in the context. An exception thrown by a helper leaves
        /// the stored fields set.
        /// </summary>
        public override License GetLicense (LicenseContext context, Type type, object instance, bool allowExceptions) 
        {
            // Store LicenseContext for saving and display purposes
            m_context = context; m_type = type;
            this.m_instance = instance;

            // assess the desktop -->we must set the flag to display license upon Error events
            IDesignerHost idh = null;
            // A designer host in the context means the component is being edited, and that alone
            // enables the expiry and upgrade dialogs.
            if (m_context != null)
                idh = m_context.GetService (typeof (IDesignerHost)) as IDesignerHost;
            displayLicenseUserInterface = idh != null;

            // A non-zero prodId makes productLicense start its background thread. Instances that
            // are not IProductInfo get 0.
            IProductInfo ctrl = this.m_instance as IProductInfo;
            if (ctrl != null)
            {
                prodId = ctrl.GetProductData();
            }
            else
            {
                prodId = 0;
            }

            // Declare return val from this function; as well as type of license
            ELNEROLicense lic = null; ELNEROLicenseType ltype;
            // Declare license array
            string[] strLicenseDetails = null;

            // A null context counts as design time, see GetLicenseUsageMode.
            if (this.GetLicenseUsageMode() == LicenseUsageMode.Designtime)
            {
                // Designtime: get license from the registry
                strLicenseDetails = GetLicenseDetailsFromCSV();
                // validdesignhloc becomes true once a code is registered or a trial notice is
                // shown, so the first prompt below appears once per provider object.
                if (!validdesignhloc)
                {
                    // A Temp entry asks for a code; if the user cancels or leaves the box empty,
                    // the old details are kept and validation follows.
                    if (strLicenseDetails[1] == ELNEROTempLicenseModeString())
                    {
                        // prompt for a registration code
                        ActivationDialog regDlg = new ActivationDialog((IProductInfo)instance);

                        if (regDlg.ShowDialog() == DialogResult.OK && regDlg.ActivationCodeTextBox.Text.Length > 0)
                        {
                            strLicenseDetails = FormatRegCode(strLicenseDetails, regDlg.ActivationCodeTextBox.Text);
                        }
                    }
                    else
                    {
                        // display the license status and bail out
                        if (context == null && allowTrialUse)
                        {
                            // With no context and trial use allowed, the status is only displayed
                            // and the caller gets no license.
                            FormatRegCode(strLicenseDetails);
                            return null;
                        }
                    }
                }

                // Each pass either breaks with a result or, after an accepted upgrade code, checks
                // the replaced details again.
                while (ProductLicenceValidityCheck(strLicenseDetails, out ltype))
                {
                    if (DateLicenseHasExpired(strLicenseDetails) && displayLicenseUserInterface)
                    {
                        string sdate = "";
                        if (!GetLicenseDate(strLicenseDetails, ref sdate))
                        {
                            // With no date to show, the current details are licensed without
                            // prompting.
                            lic = productLicense(strLicenseDetails);
                            break;
                        }

                        DialogResult dres = MessageBox.Show ("The single user license on this machine is currently " + sdate + ". If you have bought a multiple user license, you may enter it now to upgrade this installation. Upgrade now?" ,
                            "Licensing Notification", 
                            MessageBoxButtons.YesNo
                           );

                        // Any answer but Yes leaves lic null, so GetLicense returns null.
                        if (!dres.Equals(DialogResult.Yes))
                            break;

                        ActivationDialog regDlg = new ActivationDialog((IProductInfo)instance);

                        if (regDlg.ShowDialog() == DialogResult.OK && regDlg.ActivationCodeTextBox.Text.Length > 0)
                        {
                            strLicenseDetails = FormatRegCode(strLicenseDetails, regDlg.ActivationCodeTextBox.Text);
                        }
                    }
                    else
                    {
                        // Licensed
                        prodId = 0;
                        // prodId was reset just above, so productLicense starts no background
                        // thread on this path.
                        lic = productLicense(strLicenseDetails);
                        break;
                    }
                }

            }
            else
	        {
                // Runtime: get license from the saved license key
                strLicenseDetails = GetLicenseDetailsFromReg();
                // Run time means m_context is non-null, since GetLicenseUsageMode reports
                // Designtime for null, so GetLicenseDetailsFromReg can use it. Each branch of the
                // loop body breaks, so it runs at most once.
                while (ProductLicenceValidityCheck(strLicenseDetails, out ltype))
                {
                    if (DateLicenseHasExpired(strLicenseDetails) && displayLicenseUserInterface)
                    {
                        string sdate = "";
                        if (!GetLicenseDate(strLicenseDetails, ref sdate))
                            break;

                        ActivationDialog regDlg = new ActivationDialog((IProductInfo)instance);
                        // If the user cancels here, the old details are still licensed, with
                        // prodId cleared so no thread starts.
                        if (regDlg.ShowDialog() == DialogResult.OK && regDlg.ActivationCodeTextBox.Text.Length > 0)
                        {
                            strLicenseDetails = FormatRegCode(strLicenseDetails, regDlg.ActivationCodeTextBox.Text);
                            lic = productLicense(strLicenseDetails);
                        }
                        else
                        {
                            prodId = 0;
                            lic = productLicense(strLicenseDetails);
                        }

                        break;
                    }
                    else
                    {
                        lic = productLicense(strLicenseDetails);
                        break;
                    }
                }
			}

            // Saves the key in the license context only when a license was produced and a context
            // exists.
            if (lic != null && context != null)
            {
                // store the license key in the license context
                GetXFerLicenseDetails(lic.LicenseKey);
            }

            // Cleanup

            m_context = null; m_type = null; m_instance = null; 

            // Fields were cleared above so the helpers cannot see this call's context later.
            return lic;
        }

        /// <summary>
        /// Decodes a code the user typed and fills its "null" entries from the current details. A
        /// valid result is announced, written to the registry and returned. An invalid or
        /// undecodable code shows an error and returns the current details unchanged.
        /// </summary>
        string[] FormatRegCode(string[] strLicenseDetails, string by)
        {
            ELNEROLicenseType licType;
            string[] sSNKeyDecode = null;
            MessageDialog dlg = null;

            // Assembly name and version go into every caption and message below.
            string caption = HostIt();

            string sVer = GetNamespaceVersion();

            try
            {
                // Malformed Base64 or a wrong key throws here, and the catch below turns it into
                // the "invalid" message.
                sSNKeyDecode = DecodeKeyString(by);

                // any 'null' entries in the entered key take the values of the current license
                for (int cnt = 0; cnt < sSNKeyDecode.Length; cnt++)
                {
                    // Position by position: a decoded ["null", m, d, f] takes the current
                    // namespace in slot 0. A decoded array longer than the current one throws
                    // IndexOutOfRangeException, which leads to the invalid-key message.
                    if (sSNKeyDecode[cnt] == "null")
                        sSNKeyDecode[cnt] = strLicenseDetails[cnt];
                }

                // Compare assembly to detected license
                if (ProductLicenceValidityCheck(sSNKeyDecode, out licType))
                {
                    string szLicence = null;
                    switch (licType)
                    {
                        case ELNEROLicenseType.Full:
                            szLicence = "Thank you for purchasing " + caption + " v" + sVer + " full edition.\r\n\r\nThis product is now fully licensed.";
                            break;
                        case ELNEROLicenseType.Hloc:
                            szLicence = "Thank you for purchasing " + caption + " v" + sVer + " hardware locked edition. This product is licensed for designtime use on this machine only.\r\n\r\nFor more information, visit http://purchase.htm";
                            break;
                        case ELNEROLicenseType.Trial:
                            szLicence = "Thank you for registering this trial version of " + caption + " v" + sVer + ".\r\n\r\nFor more information and purchasing, visit http://";
                            break;
                    }

                    // Set before the dialog so later trial notices are not shown again in this
                    // session.
                    validdesignhloc = true;
                    dlg = new MessageDialog((IProductInfo)m_instance, szLicence, caption + " Product Registration");
                    dlg.ShowDialog();

                    // Written after the dialog closes. If writing fails, WriteRegistry shows its
                    // own message, but the decoded details are still returned.
                    WriteRegistry(sSNKeyDecode);
                    return sSNKeyDecode;
                }
                else
                {
                    dlg = new MessageDialog((IProductInfo)m_instance, "The product license key is invalid for " + caption + " v" + sVer + ".", caption + " Product Registration");
                    dlg.ShowDialog();
                    return strLicenseDetails;
                }
            }
            catch (Exception)
            {
                dlg = new MessageDialog((IProductInfo)m_instance, "The product license key is invalid for " + caption + " v" + sVer + ".", caption + " Product Registration");
                dlg.ShowDialog();
                return strLicenseDetails;
            }
        }

        /// <summary>
        /// Only displays status: on a first trial it shows the mailing-list prompt, on later trials
        /// the remaining days, and for other types a fixed text. It returns nothing to the license
        /// flow.
        /// </summary>
        void FormatRegCode(string[] strLicenseDetails)
        {
            ELNEROLicenseType licType;
            // When called from GetLicense with a null context, no designer host exists, so the
            // trial key goes to VerifyHlocLicence and no trial dialog or exception comes from this
            // check.
            bool bValid = ProductLicenceValidityCheck(strLicenseDetails, out licType);

            // set up common Dialog properties
            string caption = HostIt(); string sVer = GetNamespaceVersion();
            string strBoxContents = null;

            switch (licType)
            {
                case ELNEROLicenseType.Full:
                    strBoxContents = HostIt() + " v" + GetNamespaceVersion() + " is fully licensed.";
                    break;

                case ELNEROLicenseType.Hloc:
                    if (bValid)
                    {
                        strBoxContents = HostIt() + " v" + GetNamespaceVersion() +
                            " is licensed for designtime use on this machine only." +
                            Environment.NewLine + Environment.NewLine + "Any executable which incorporates this product will receive a full runtime license.";
                    }
                    else
                    {
                        strBoxContents = "The designtime license issued to this " + HostIt() + " v" + GetNamespaceVersion() +
                            " is INVALID on this machine." + Environment.NewLine + Environment.NewLine + "For more information and purchasing, visit http://";
                    }
                    break;

                case ELNEROLicenseType.Trial:
                    // check product registration number requested flag
                    if (strLicenseDetails[3] == this.ELNEROTrialLicenseProductRegistrationModeStringRequestFirst())
                    {
                        MailListDialog ownerDlg = new MailListDialog((IProductInfo)this.m_instance, caption);
                        if (ownerDlg.ShowDialog() == DialogResult.OK && ownerDlg.EmailTextBox.Text != string.Empty)
                        {
                            if (SendMailingListRequest(ownerDlg.EmailTextBox.Text))
                            {
                                strBoxContents = "Thank you for registering interest in " + caption + "." + Environment.NewLine + Environment.NewLine +
                                    "The following email address was added to the mailing list:" + Environment.NewLine + Environment.NewLine + ownerDlg.EmailTextBox.Text;
                                // The flag is saved only after a successful POST, so a failed or
                                // cancelled request brings the prompt back next time.
                                strLicenseDetails[3] = this.ELNEROTrialLicenseProductRegistrationModeStringRequestNext();
                                this.WriteRegistry(strLicenseDetails);
                            }
                            else
                                strBoxContents = "Sorry, we could not register your interest in " + caption + " at the moment." + Environment.NewLine + Environment.NewLine + "Please try again later.";
                        }
                    }
                    else
                    {
                        try
                        {
                            // Shows the days left or the expired notice; the expiry exception is
                            // swallowed because this path only reports status.
                            ValidateTrialExpireDate(strLicenseDetails[2]);
                        }
                        catch (LicenseException)
                        { }
                    }
                    break;
            }

            // Nothing is shown when the mailing dialog was cancelled or for the later-trial path,
            // which already showed its own dialog.
            if (strBoxContents != null) {
                MessageDialog dlg = new MessageDialog((IProductInfo)m_instance, strBoxContents, caption + " Product License");
                dlg.ShowDialog();
            }
        }

        // Functions to read and write the license to the registry
        #region    Functions to read and write the license to the Registry
        // Determine license according to its type
        ELNEROLicense productLicense (string [] licenseDetails)
        {
            // Both the Temp and the trial mode map to a Trial license; any other mode string
            // returns null and no key is stored.
            ELNEROLicenseType licType;

            string lictype = licenseDetails[1];
            if (lictype == ELNEROTempLicenseModeString())
                licType = ELNEROLicenseType.Trial;
            else if (lictype == ELNEROTrialLicenseModeString())
                licType = ELNEROLicenseType.Trial;
            else
                return null;

            // Supply licence key always
            m_licKey = EncodeLicense(licenseDetails);

            // The thread is started only with a designer host and a non-zero prodId. IsBackground
            // keeps it from holding the process open.
            if (displayLicenseUserInterface && prodId != 0)
            {
                m_httpThreadRunner = new Thread (new ThreadStart (delegate()
                {

                }));

                // do not increase priority as this will degrade app
                m_httpThreadRunner.IsBackground = true;
                m_httpThreadRunner.Start();
            }

            // The same encoded key is also left in m_licKey.
            ELNEROLicense newLic = new ELNEROLicense(m_licKey, licType);
            return newLic;
        }

        // Function to read the license from the license context
        string[] GetLicenseDetailsFromReg()
        {
            // A missing saved key makes the decrypt below throw, which the catch turns into null.
            string szLicence = m_context.GetSavedLicenseKey(m_type, null);
            try
            {
                // Saved keys carry one extra RegistryEncrypt layer added by GetXFerLicenseDetails,
                // so one decrypt here plus the one inside DecodeKeyString gives back the array.
                string decod = RegistryDecrypt(szLicence);
                string[] arrayLic = DecodeKeyString(decod);

                return arrayLic;
            }
            catch
            {
                return null;
            }
        }

        // Called by GetLicense
        void GetXFerLicenseDetails(string szString)
        {
            // Wraps EncodeLicense output once more before saving it in the context.
            string szLicence = RegistryEncrypt(szString);
            m_context.SetSavedLicenseKey(m_type, szLicence);
        }


        // Function to read the license from the registry, creating a new one if none is present
        string[] GetLicenseDetailsFromCSV()
        {
            // Reads the default value of the product's key under HKEY_LOCAL_MACHINE. The result is
            // null only when HostIt is empty.
            string value = null;                         // String to store license value
            string[] strArr = null;                      // License string array
            string stringroot = this.HostIt();
            string regmachpath = GetLicenceRegistryPath();

            if (stringroot != "")
            {
                RegistryKey productKey1 = Registry.LocalMachine.OpenSubKey(regmachpath);
                // OpenSubKey opens read-only and returns null when the key is absent; creating it
                // may need administrator rights, and failures here are not caught.
                if (productKey1 == null)
                    productKey1 = Registry.LocalMachine.CreateSubKey(regmachpath);
                value = (string)productKey1.GetValue(null);
                if (value != null)
                {
                    try
                    {
                        strArr = DecodeKeyString(value);
                        // Unknown modes, like undecodable values through the empty catch, are
                        // discarded and replaced by a new trial.
                        if (strArr[1] != this.ELNEROTempLicenseModeString() && strArr[1] != this.ELNEROTrialLicenseModeString())
                        {
                            strArr = null;
                        }
                    }
                    catch (System.Exception)
                    { }
                }

                if (strArr == null)
                {
                    // create a new trial license
                    strArr = new string[4];
                    strArr[0] = this.GetNamespace();
                    // The install date is stored as a current-culture short date and read back by
                    // Convert.ToDateTime in ValidateTrialExpireDate.
                    strArr[2] = DateTime.Now.ToShortDateString();
                    strArr[1] = ELNEROTrialLicenseModeString();
                    // "N" means the mailing-list prompt is still due.
                    strArr[3] = ELNEROTrialLicenseProductRegistrationModeStringRequestFirst();
                    WriteRegistry(strArr);      // Write the license details to the registry
                }
            }

            return strArr;
        }

        // Write the license details to the registry
        string WriteRegistry(string[] licenseDetails)
        {
            // Returns the encoded value written, or null when HostIt is empty or the write failed.
            string regmachpath;
            string validString;

            try
            {
                string stringroot = this.HostIt();
                if (stringroot != "")
                {
                    validString = EncodeLicense(licenseDetails);
                    regmachpath = GetLicenceRegistryPath();
                    // CreateSubKey also opens an existing key for writing. Its failure, typically
                    // missing rights, leads to the administrator message.
                    RegistryKey productKey = Registry.LocalMachine.CreateSubKey(regmachpath);
                    productKey.SetValue(null, validString);
                    return validString;
                }
            }
            catch (System.Exception)
            {
                string sMessage = "You must be logged on as Administrator during registration.\r\n\r\nPlease log on as an Administrator, or contact your network administrator for assistance.";
                MessageDialog dlg = new MessageDialog(m_instance as IProductInfo, sMessage, HostIt() + " Product Registration");
                dlg.ShowDialog();
            }

            return null;
        }
        #endregion

        private string GetLicenceRegistryPath()
        {
            // Builds Software\<group>\<assembly name>, the key read and written under
            // HKEY_LOCAL_MACHINE.
            return this.ELNERORegistryRoot() + "\\" + this.ELNEROLicenceDevelopmentGroup() + "\\" + this.HostIt();
        }

        // Verification methods
        #region    Methods to check the validity of the license
        bool DateLicenseHasExpired(string[] licenseDetails)
        {
            // Slot 2 normally holds a trial date; only a segment containing "01L" or "01R" goes to
            // VerifyHlocLicence.
            string licSeg = licenseDetails[2];
            if (licSeg.IndexOf("01L") == -1 && licSeg.IndexOf("01R") == -1)
                return ProductLicenseInvalid(licSeg);
            return VerifyHlocLicence(licSeg);
        }

        bool GetLicenseDate(string[] licenseDetails, ref string sdate)
        {
            return false;
        }

        bool VerifyHlocLicence(string licSeg)
        {
            string compCode = ELNEROFullLicenseModeString();
            return compCode == compCode;
        }

        bool ProductLicenseInvalid(string szstr)
        {
            string compCode = ELNEROFullLicenseModeString();
            return compCode != compCode;
        }

        // Check whether the trial license has expired
        bool ValidateTrialExpireDate(string licSeg)
        {
            // Convert.ToDateTime throws FormatException on an unreadable segment, and that is not
            // caught here.
            DateTime installDte = Convert.ToDateTime(licSeg);

            DateTime maxDate  = installDte.AddDays(30);
            // Install ten days ago gives 30 - 10 = 20, "in 20 days"; install 29 days ago gives 1,
            // "tomorrow"; install 30 days ago gives 0, expired; a date one day ahead gives 31,
            // which also counts as expired.
            TimeSpan tSpan = maxDate.Subtract(DateTime.Now.Date);

            // license still within its trial period?
            bool bInPeriod = tSpan.Days < 31 && tSpan.Days > 0;
            // The notice is shown once, after which validdesignhloc suppresses it.
            if (bInPeriod && !validdesignhloc)
            {
                // inform about the remaining trial period
                string pstr;
                if (tSpan.Days == 1) pstr = "tomorrow.";
                else pstr = "in " + tSpan.Days.ToString() + " days.";
                string szMessage = "This trial license expires " + pstr + "\n\nFor information about purchasing, please visit http://";
                validdesignhloc = true;
                MessageDialog dlg = new MessageDialog((IProductInfo)m_instance, szMessage, HostIt() + " Licensing Notification");
                dlg.ShowDialog();
            }
            else if (!bInPeriod)
            {
                // Error...license has expired...
                string sMessage = "The trial license which had been granted to this component has now expired.";
                MessageDialog dlg = new MessageDialog((IProductInfo)m_instance, sMessage + "\n\nFor information about purchasing, please visit http://", HostIt() + " Licensing Notification");
                dlg.ShowDialog();
                // The dialog is shown before throwing, so the method never returns false.
                throw new LicenseException(m_type, this.m_instance, sMessage);
            }
            return bInPeriod;
        }
        #endregion

        #region Encryptors and Decryptors, and routines to expose the license keystring

        /// <summary>
        /// Create a new license string and encrypt it, before sending it back for storage in the
        /// registry etc.
        /// </summary>
        /// <param name="licenseDetails"></param>
        /// <returns></returns>
        string EncodeLicense(string[] licenseDetails)
        {
            // For [ns, mode, date, flag] it encrypts "ns,mode" with the date as key, joins
            // "cipher,date,flag" with commas and then applies RegistryEncrypt. Base64 contains no
            // comma, but the date and flag must not, or the decode split gives extra slots.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(
                "{0},{1}",
                licenseDetails[0],
                licenseDetails[1]);

            string webEncod = EncryptString(sb.ToString(), licenseDetails[2]);
            string[] strWebLicArray = new string[] { webEncod, licenseDetails[2], licenseDetails[3] };
            string tmpEncString = string.Join(this.CharComma().ToString(), strWebLicArray);

            // Encrypt complete string
            string returnString = RegistryEncrypt(tmpEncString);

            return returnString;
        }

        string RegistryEncrypt(string plainText)
        {
            StringBuilder sbKey = new StringBuilder();
            // The key is sixteen Token characters in a fixed order; RegistryDecrypt must build the
            // same sequence, and overriding any Token in a subclass changes it.
            sbKey.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}",
                TokenO(),
                TokenF(),
                TokenX(),
                TokenM(),
                TokenPlus(),
                TokenDigit5(),
                TokenLowerL(),
                TokenBackslash(),
                TokenHash(),
                TokenAsterisk(),
                TokenComma(),
                TokenU(),
                TokenC(),
                TokenDigit3(),
                TokenSemicolon(),
                TokenL());

            string encStr = EncryptString(plainText, sbKey.ToString());
            return encStr;
        }

        // Encrypt using 3DES
        string EncryptString(string plainText, string key)
        {
            // MD5 of the ASCII key gives 16 bytes, a two-key 3DES key. ECB mode with the default
            // PKCS7 padding is used, and the ciphertext is returned as Base64. Non-ASCII
            // characters in the plain text become '?'.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            tdes.Key = md5.ComputeHash(Encoding.ASCII.GetBytes(key));
            tdes.Mode = CipherMode.ECB;
            ICryptoTransform transform = tdes.CreateEncryptor();
            byte[] buffer = Encoding.ASCII.GetBytes(plainText);
            string encStr = Convert.ToBase64String(transform.TransformFinalBlock(buffer, 0, buffer.Length));
            return encStr;
        }

        /// <summary>
        /// Format the license key string to yield the license array
        /// </summary>
        /// <param name="licenseKey">The license key string stored in the registry</param>
        /// <returns></returns>
        string[] DecodeKeyString(string licenseKey)
        {
            // Reverses EncodeLicense. The outer decrypt and a comma split give [cipher, date,
            // flag], slot 0 is decrypted with slot 1 as key, and joining and splitting again
            // expands "ns,mode" into [ns, mode, date, flag]. Decryption and format errors are
            // passed to the caller.
            string decodedString = null;
            string decodeHelper = null;

            char[] ArrayBiss_A = { CharComma() };

            string[] arrS;
            decodedString = RegistryDecrypt(licenseKey);
            arrS = decodedString.Split(ArrayBiss_A);

            // the first segment holds the encrypted name and type
            arrS[0] = DecryptString(arrS[0], arrS[1]);

            decodeHelper = string.Join(this.CharComma().ToString(), arrS);

            string[] retArray = decodeHelper.Split(ArrayBiss_A);

            return retArray;
        }

        /// <summary>
        /// Must build the same key, token for token, as RegistryEncrypt.
        /// </summary>
        string RegistryDecrypt(string encryptedText)
        {
            StringBuilder sbKey = new StringBuilder();
            sbKey.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}",
                TokenO(),
                TokenF(),
                TokenX(),
                TokenM(),
                TokenPlus(),
                TokenDigit5(),
                TokenLowerL(),
                TokenBackslash(),
                TokenHash(),
                TokenAsterisk(),
                TokenComma(),
                TokenU(),
                TokenC(),
                TokenDigit3(),
                TokenSemicolon(),
                TokenL());

            string decStr = DecryptString(encryptedText, sbKey.ToString());
            return decStr;
        }

        // Decrypt using 3DES
        string DecryptString(string encryptedText, string key)
        {
            // A wrong key usually fails the padding check and throws CryptographicException.
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            tdes.Key = md5.ComputeHash(Encoding.ASCII.GetBytes(key));
            tdes.Mode = CipherMode.ECB;
            ICryptoTransform transform = tdes.CreateDecryptor();
            byte[] buffer = Convert.FromBase64String(encryptedText);
            string decStr = Encoding.ASCII.GetString(transform.TransformFinalBlock(buffer, 0, buffer.Length));
            return decStr;
        }
        #endregion

        #region    License mode strings
        string ELNEROFullLicenseModeString()    // "Full"
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}{2}{3}", CharF(), CharU(), CharL(), CharLowerL());
            return sb.ToString();
        }

        string ELNEROTempLicenseModeString()    // "Temp"
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}{2}{3}", CharT(), CharE(), CharM(), CharP());
            return sb.ToString();
        }

        string ELNEROTrialLicenseModeString()   // "Tryl"
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}{2}{3}", CharT(), CharR(), CharY(), CharL());
            return sb.ToString();
        }

        /// <summary>
        /// Flag written after a successful mailing-list request.
        /// </summary>
        string ELNEROTrialLicenseProductRegistrationModeStringRequestNext()
        {
            return 'A'.ToString();
        }

        /// <summary>
        /// Flag for new trials; FormatRegCode shows the mailing dialog while it is set.
        /// </summary>
        string ELNEROTrialLicenseProductRegistrationModeStringRequestFirst()
        {
            return 'N'.ToString();
        }

        string ELNERORegistryRoot()
        {
            return "Software";
        }
        #endregion

        #region    Character constants
        char CharX() { return 'X'; }
        char CharBackslash() { return '\\'; }
        char CharPlus() { return '+'; }
        char CharM() { return 'm'; }
        char CharComma() { return ','; }
        char CharU() { return 'u'; }
        char CharDigit3() { return '3'; }
        char CharPeriod() { return '.'; }
        char CharT() { return 'T'; }
        char CharSemicolon() { return ';'; }
        char CharR() { return 'r'; }
        char CharP() { return 'p'; }
        char CharL() { return 'l'; }
        char CharY() { return 'y'; }
        char CharH() { return 'H'; }
        char CharE() { return 'e'; }
        char CharI() { return 'i'; }
        char CharHash() { return '#'; }
        char CharDigit5() { return '5'; }
        char CharLowerL() { return 'l'; }
        char CharC() { return 'c'; }
        char CharLowerT() { return 't'; }
        char CharColon() { return ':'; }
        char CharF() { return 'F'; }
        char CharAsterisk() { return '*'; }
        char CharO() { return 'o'; }
        #endregion

        #region    Overridable key characters
        /// <summary>
        /// Only the sixteen tokens used in RegistryEncrypt and RegistryDecrypt affect the key; keys
        /// already stored cannot be decrypted after one of these changes.
        /// </summary>
        protected virtual char TokenX() { return CharX(); }
        protected virtual char TokenBackslash() { return CharBackslash(); }
        protected virtual char TokenPlus() { return CharPlus(); }
        protected virtual char TokenM() { return CharM(); }
        protected virtual char TokenComma() { return CharComma(); }
        protected virtual char TokenU() { return CharU(); }
        protected virtual char TokenDigit3() { return CharDigit3(); }
        protected virtual char TokenPeriod() { return CharPeriod(); }
        protected virtual char TokenT() { return CharT(); }
        protected virtual char TokenSemicolon() { return CharSemicolon(); }
        protected virtual char TokenR() { return CharR(); }
        protected virtual char TokenP() { return CharP(); }
        protected virtual char TokenL() { return CharL(); }
        protected virtual char TokenY() { return CharY(); }
        protected virtual char TokenH() { return CharH(); }
        protected virtual char TokenE() { return CharE(); }
        protected virtual char TokenI() { return CharI(); }
        protected virtual char TokenHash() { return CharHash(); }
        protected virtual char TokenDigit5() { return CharDigit5(); }
        protected virtual char TokenLowerL() { return CharLowerL(); }
        protected virtual char TokenC() { return CharC(); }
        protected virtual char TokenLowerT() { return CharLowerT(); }
        protected virtual char TokenColon() { return CharColon(); }
        protected virtual char TokenF() { return CharF(); }
        protected virtual char TokenAsterisk() { return CharAsterisk(); }
        protected virtual char TokenO() { return CharO(); }
        #endregion

        LicenseUsageMode GetLicenseUsageMode()
        {
            // Without a context the provider assumes design time.
            LicenseUsageMode mode = LicenseUsageMode.Designtime;
            if (m_context != null)
                mode = m_context.UsageMode;
            return mode;
        }

        string GetNamespace() {
            // ProductLicenceValidityCheck accepts a stored name found anywhere in this namespace;
            // an empty stored name matches every namespace.
            string mComponent = m_type.Namespace;
            return mComponent;
        }

        bool SendMailingListRequest(string sEmail)
        {
            bool bResult = false;

            // post email
            string referer = "";
            string szResults = "";

            String szProdInst = HostIt();

            String szProdVersion = GetNamespaceVersion();

            // The cast and URI call are outside the try, so an instance that is null or not
            // IProductInfo throws to the caller.
            string url = ((IProductInfo)m_instance).GetProductUri().AbsoluteUri + "maillist.asp";
            string szBodyTxt = String.Format("From: {0}\r\nProduct: {1} version {2}\r\n\r\nMessage: Mailing list request made from within product.", sEmail, szProdInst, szProdVersion);
            // Values are inserted raw. HttpPost encodes only the text between '?', '=' and '&', so
            // an email containing '&' would split into an extra field.
            string postvar = String.Format("sendmail=1&email={0}&product={1}&body={2}", sEmail, szProdInst, szBodyTxt);

            CookieContainer cookies = new CookieContainer();
            try
            {
                HttpPost(url, postvar, ref referer, true, true, ref cookies, ref szResults).Close();
                // Success means a reply with no "Error:" text; any exception counts as failure.
                bResult = (szResults.IndexOf("Error:") == -1);
            }
            catch (System.Exception)
            {
                bResult = false;
            }
            return bResult;
        }

        string GetNamespaceVersion()
        {
            string mVer = m_type.Assembly.GetName().Version.ToString();
            return mVer;
        }

        // Company part of the registry path
        string ELNEROLicenceDevelopmentGroup()
        {
            // Builds the company segment of the registry path from single characters.
            StringBuilder returnString = new StringBuilder();
            returnString.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}",
                'S',
                'a',
                CharM(),
                CharP(),
                CharL(),
                CharE(),
                ' ',
                'V',
                CharE(),
                'n',
                'd',
                CharO(),
                CharR(),
                ' ',
                'I',
                'n',
                CharC());
            return returnString.ToString();
        }

        // Function to post a form to the product web site and read the response
        HttpWebResponse HttpPost(string url, string postfield, ref string referer, bool ballowredirect, bool bkeepalive, ref CookieContainer cookies, ref string resstring)
        {
            // Posts form data and returns the open response with the body already read into
            // resstring; the caller must close it. On error, the response is closed and the
            // exception wrapped.
            HttpWebResponse res = null;
            try
            {
                HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(url);
                HttpProps(ref http, ballowredirect, bkeepalive, ref cookies);
                http.Referer = referer;

                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                StringBuilder sb = new StringBuilder();
                char[] tok = { '?', '=', '&' };
                if (postfield != null)
                {
                    int startIndex = 0;
                    // Encodes each piece between delimiters and keeps the delimiter, e.g. "a=b
                    // c&d=e" becomes "a=b+c&d=e".
                    while (startIndex < postfield.Length)
                    {
                        int index = postfield.IndexOfAny(tok, startIndex);
                        if (index == -1)
                        {
                            sb.Append(HttpUtility.UrlEncode(postfield.Substring(startIndex, postfield.Length - startIndex)));
                            break;
                        }
                        sb.Append(HttpUtility.UrlEncode(postfield.Substring(startIndex, index - startIndex)));
                        sb.Append(postfield.Substring(index, 1));
                        startIndex = index + 1;
                    }
                    byte[] strpostbytes = Encoding.UTF8.GetBytes(sb.ToString());
                    // ContentLength is the UTF-8 byte count, not the character count.
                    http.ContentLength = strpostbytes.Length;
                    Stream reqstream = http.GetRequestStream();
                    reqstream.Write(strpostbytes, 0, strpostbytes.Length);
                    reqstream.Close();
                }
                else
                {
                    http.ContentLength = 0;
                }

                res = (HttpWebResponse)http.GetResponse();
                // After redirects this holds the final URI, for use as the next referer.
                referer = res.ResponseUri.ToString();
                resstring = "";
                // Obtain response stream and read the page retrieved.
                Stream resStream = res.GetResponseStream();
                Encoding enc = Encoding.GetEncoding("utf-8");
                StreamReader sr = new StreamReader(resStream, enc);
                char[] tmpBuffer = new char[1024];
                // Reads in 1024-character chunks until Read returns 0.
                int read = sr.Read(tmpBuffer, 0, 1024);
                while (read > 0)
                {
                    resstring += new string(tmpBuffer, 0, read);
                    read = sr.Read(tmpBuffer, 0, 1024);
                }
            }
            catch (Exception httpEx)
            {
                if (res != null)
                    res.Close();
                Exception newEx = new Exception("HttpPost error.", httpEx);
                throw newEx;
            }
            return res;
        }

        void HttpProps(ref HttpWebRequest httpReq, bool ballowredirect, bool bkeepalive, ref CookieContainer cookContain)
        {
            // Applies redirect, keep-alive and cookie settings; the user agent carries the product
            // name and version with no space between them.
            httpReq.AllowAutoRedirect = ballowredirect;
            httpReq.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/vnd.ms-powerpoint, application/vnd.ms-excel, application/msword, */*";
            httpReq.Headers.Add("Accept-Language: en-gb");
            httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; " + HostIt() + GetNamespaceVersion() + ")";
            httpReq.KeepAlive = bkeepalive;
            httpReq.CookieContainer = cookContain;
        }

        string HostIt()
        {
            // The licensed type's assembly simple name serves as registry subkey, dialog caption
            // and the prod value in URLs.
            string nsuffix = this.m_type.Assembly.GetName().Name;
            return nsuffix;
        }

        #region Fields
        // Store context
        LicenseContext m_context = null;
        /// <summary>
        /// Together with m_context and m_instance, valid only during GetLicense; GetNamespace,
        /// HostIt and GetNamespaceVersion throw when it is null.
        /// </summary>
        Type m_type = null;
        object m_instance = null;

        // set once a license message has been shown or a key registered
        bool validdesignhloc = false;
        /// <summary>
        /// Checked only when GetLicense has no context at design time.
        /// </summary>
        internal bool allowTrialUse = true;

        // message flag
        bool displayLicenseUserInterface = false;

        /// <summary>
        /// Kept so the finalizer can stop it.
        /// </summary>
        Thread m_httpThreadRunner = null;
        string m_licKey = null;
        /// <summary>
        /// Set from the instance in GetLicense and reset to zero on some license paths.
        /// </summary>
        int prodId = 0;
        #endregion
        // End Fields
    }
    #endregion
}
