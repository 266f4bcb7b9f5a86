using System;
using Act.Shared.Collections;

namespace IxviVex.Models
{
    /// <summary>
    /// Represents a registered license.
    /// </summary>
    public class Registration
    {
        /// <summary>
        /// Gets or sets the registered email address.
        /// </summary>
        public string emailAddress { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string serialNumber { get; set; }

        /// <summary>
        /// Gets or sets whether the the user had a trial serial number.
        /// </summary>
        public bool? hadTrial { get; set; }

        /// <summary>
        /// Gets or sets the expiry date for a serial number.
        /// </summary>
        public DateTime? expiryDate { get; set; }

        /// <summary>
        /// Gets or sets the support contact name.
        /// </summary>
        public string supportContact { get; set; }

        /// <summary>
        /// Gets or sets the support company name.
        /// </summary>
        public string supportCompany { get; set; }

        /// <summary>
        /// Gets or sets the support email address.
        /// </summary>
        public string supportEmail { get; set; }
        
        /// <summary>
        /// Gets or sets whether the registration is active.
        /// </summary>
        public bool isActive { get; set; }

        /// <summary>
        /// Gets or sets the date of the last email notification that was sent
        /// to the user informing them of status nearing expiration.
        /// </summary>
        public DateTime? lastNotificationSentDate { get; set; }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        public string error { get; set; }

    }
}
