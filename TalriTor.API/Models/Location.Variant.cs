/*
 * Holds one FHIR Location with its operational status, address and telecom flattened into columns,
 * plus a collection of linked organizations. For strings, [Required] fails validation when the
 * value is null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models
{
    public class Location : BaseEntity
    {
        [Required]
        public string LocationId { get; set; }

        [Required]
        public string ResourceType { get; set; }

        [Required]
        public string IdentifierSystem { get; set; }

        [Required]
        public string IdentifierValue { get; set; }

        [Required]
        public string Status { get; set; }
         
        // OperationalStatus
        public string OperationalStatusSystem { get; set; }
        public string OperationalStatusCode { get; set; }
        public string OperationalStatusDisplay { get; set; }


        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        [Required]
        public string City { get; set; }

        public string State { get; set; }

        [Required]
        public string PostalCode { get; set; }

        [Required]
        public string AddressUse { get; set; }

        [Required]
        public string AddressType { get; set; }


        public string Mode { get; set; }

        public string TypeSystem { get; set; }
        public string TypeCode { get; set; }
        public string TypeDisplay { get; set; }

        [Required]
        public string TelecomSystem { get; set; }

        [Required]
        public string TelecomUse { get; set; }

        [Required]
        public string TelecomValue { get; set; }

        /// <summary>
        /// Both coordinates are nullable, so a location can exist without a position, and nothing
        /// here requires the two to be set together.
        /// </summary>
        public double? Latitude { get; set; }

        public double? Longitude { get; set; }


        /// <summary>
        /// This is the collection side of the Organization.Location link, which has Location as its
        /// reference side.
        /// </summary>
        public ICollection<Organization> Organizations { get; set; }
    }
}
