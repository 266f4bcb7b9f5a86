using System;
using Act.Shared.Collections;

namespace IxviVex.Models
{
    /// <summary>
    /// Represents a serial number.
    /// </summary>
    public class SerialNumber
    {
        /// <summary>
        /// Creates a new instance of a SerialNumber.
        /// </summary>
        public SerialNumber()
        {
            // A new serial number starts without an expiry date. Null means no value has been
            // assigned yet, so readers must check HasValue before using expiryDate.
            this.expiryDate = null;
            // createDate also stays null until set, as does durationMonths by default.
            this.createDate = null;
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        public string domain { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string serialNumber { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        public DateTime? expiryDate { get; set; }

        /// <summary>
        /// Gets or sets the number of months the serial number is valid for.
        /// </summary>
        public int? durationMonths { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        public DateTime? createDate { get; set; }

        /// <summary>
        /// Gets or sets whether the serial number is active.
        /// </summary>
        public bool isActive { get; set; }

        /// <summary>
        /// Gets or sets an error message.
        /// </summary>
        public string error { get; set; }
    }
}
