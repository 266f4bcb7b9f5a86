using System;
using System.IO;

namespace IxviVex.License
{
    /// <summary>
    /// A licence file. No licence format or key ships with the add-on, so no file is recognised:
    /// a missing file gives NoLicense, any other file Invalid, and the expiry date has already passed.
    /// </summary>
    public class License
    {
        public enum eLicenseState
        {
            Valid,
            Trial,
            Expired,
            Invalid,
            InvalidSerialNumber,
            NoLicense
        }

        private readonly string filename;

        public License(string licenseFilename)
        {
            filename = licenseFilename;
        }

        public DateTime ExpiryDate { get { return DateTime.MinValue; } }

        public string Notes { get { return ""; } }

        public eLicenseState GetLicenseState(Guid pluginId, string[] serialNumbers)
        {
            return File.Exists(filename) ? eLicenseState.Invalid : eLicenseState.NoLicense;
        }
    }
}
