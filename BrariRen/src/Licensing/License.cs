/*
 * Defines a System.ComponentModel license that carries a key string and a tier, alongside an
 * internal interface for product branding and link data and a parameterless callback delegate.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace BrariRen.Licensing
{
    public enum ELNEROLicenseType
    {
        Trial,
        Hloc,
        Full,
    }

    public class ELNEROLicense : License
    {
        string _key;
        ELNEROLicenseType _type;

        public ELNEROLicense(string key, ELNEROLicenseType type)
        {
            _key = key;
            _type = type;
        }

        public override string LicenseKey {
            get {return _key;}
        }

        public ELNEROLicenseType LicenseType {
            get {return _type;}
        }

        /// <summary>
        /// Only the key is cleared, so after disposal LicenseKey returns null while LicenseType
        /// still reports the tier.
        /// </summary>
        public override void Dispose()
        {
            _key = null;
        }
    }

    internal interface IProductInfo
    {
        Color GetDlgBackCol();

        Icon GetIcon();

        Bitmap GetLogo();

        Color GetLogoBackCol();

        Uri GetProductUri();

        int GetProductData();
    }

    internal delegate void LicenseCallback();
}
