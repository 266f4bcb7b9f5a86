using System;

namespace IxviVex.Register
{
    /// <summary>
    /// What the Settings (register) window shows and edits: the e-mail address and the serial number
    /// typed in, the product being registered, the registration in force and the token a successful
    /// request hands back.
    /// </summary>
    public class RegisterViewModel
    {
        public string emailAddress { get; set; }
        public string newSerialNumber { get; set; }
        public string productId { get; set; }
        public string productName { get; set; }
        public string installedVersion { get; set; }
        public Token currentRegistration { get; set; }
        public string newRegistrationToken { get; set; }

        /// <summary>
        /// A trial registration carries no serial number, only an e-mail address and an expiry date.
        /// </summary>
        public bool isInTrial
        {
            get { return currentRegistration != null && string.IsNullOrWhiteSpace(currentRegistration.serialNumber); }
        }

        public string registrationStatus
        {
            get
            {
                if (currentRegistration == null)
                    return productName + " " + installedVersion + " is not registered.";
                string status = productName + " " + installedVersion + (isInTrial ? " trial" : " registered") + " for " + currentRegistration.emailAddress;
                if (!isInTrial)
                    status += ", serial number " + currentRegistration.serialNumber;
                if (currentRegistration.expiryDate.HasValue)
                    status += (currentRegistration.expiryDate.Value < DateTime.Now ? ", expired on " : ", expires on ") + currentRegistration.expiryDate.Value.ToShortDateString();
                return status + ".";
            }
        }
    }
}
