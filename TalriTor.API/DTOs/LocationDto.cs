/*
 * Carries the location fields a client sends. LocationService copies them onto a Location by
 * matching names, so a renamed member here stops that value from being saved without any error.
 * Any field the client omits keeps the default shown.
 */
namespace TalriTor.API.DTOs
{
    /// <summary>
    /// The location fields a client sends, named and defaulted as in the Location model, whose
    /// values LocationService copies by name.
    /// </summary>
    public class LocationDto
    {
        public string IdentifierSystem { get; set; } = string.Empty;
        public string IdentifierValue { get; set; } = string.Empty;
        /// <summary>
        /// This is the value used when the client omits a status, as with the other string defaults
        /// below.
        /// </summary>
        public string Status { get; set; } = "active";
        public string Name { get; set; } = string.Empty;
        public string? OperationalStatusSystem { get; set; }
        public string? OperationalStatusCode { get; set; }
        public string? OperationalStatusDisplay { get; set; }
        public string? Description { get; set; }
        public string? TypeSystem { get; set; }
        public string? TypeCode { get; set; }
        public string? TypeDisplay { get; set; }
        /// <summary>
        /// City, State and PostalCode default to empty rather than null, so a Location gets empty
        /// text when they are omitted.
        /// </summary>
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string AddressUse { get; set; } = "work";
        public string AddressType { get; set; } = "postal";
        /// <summary>
        /// The two coordinates are optional and independent; either may be null.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string Mode { get; set; } = "instance";
        public string TelecomSystem { get; set; } = "phone";
        public string TelecomUse { get; set; } = "work";
        public string TelecomValue { get; set; } = string.Empty;
    }
}
