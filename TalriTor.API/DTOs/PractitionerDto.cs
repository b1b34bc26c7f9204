/*
 * The practitioner record sent to and from PractitionersController, combining identity, licence,
 * contact, workload and notification choices in one flat shape. Only the names and the phone
 * default to empty; other text, the licence expiry and the qualifications may be null, and every
 * boolean starts false.
 */
using System;
using System.Collections.Generic;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// The practitioner fields PractitionersController sends and takes back; Id is optional on
    /// create.
    /// </summary>
    public class PractitionerDto
    {
        public string? Id { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string? License { get; set; }
        /// <summary>
        /// This may be null rather than empty, so readers must check it before iterating.
        /// </summary>
        public List<string>? Qualifications { get; set; }
        public bool LicenseValid { get; set; }
        public DateTime? LicenseExpiry { get; set; }
        public string? Status { get; set; }
        public string? Role { get; set; }
        public string? Department { get; set; }
        public string? Email { get; set; }
        public string Phone { get; set; } = string.Empty;
        public string? MedplumId { get; set; }
        public int AssignedPatients { get; set; }
        public bool MfaEnabled { get; set; }
        public string? PreferredChannel { get; set; }
        public bool NotifyDrPerforms { get; set; }
        public bool NotifyCriticalLab { get; set; }
        public bool NotifyCdsAlert { get; set; }
        public bool NotifyPatientFollowup { get; set; }
    }
}
