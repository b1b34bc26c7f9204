/*
 * Holds one organization with a single address and a single System, Use and Value contact, shaped
 * like the telecom fields of Location. It also has an optional link to a Location and the same
 * Medplum fields that Observation has.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TalriTor.API.Models
{
    public class Organization : BaseEntity
    {
        [Required]
        public string OrganizationId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Alias { get; set; }

        [Required]
        public string Identifier { get; set; }

        [Required]
        public string Line { get; set; }

        [Required]
        public string City { get; set; }

        [Required]
        public string State { get; set; }

        [Required]
        public string PostalCode { get; set; }

        [Required]
        public string System { get; set; }

        [Required]
        public string Use { get; set; }

        [Required]
        public string Value { get; set; }

        public string LocationId { get; set; }

        /// <summary>
        /// LocationId carries no [Required], unlike most fields above. This navigation is the
        /// reference side of Location.Organizations.
        /// </summary>
        [ForeignKey("LocationId")]
        public Location Location { get; set; }


        public string MedplumId { get; set; }
        public DateTime? MedplumLastSyncedAt { get; set; }

    }
}
