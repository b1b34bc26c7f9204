/*
 * Defines request shapes for creating and updating a patient, plus an empty type used as a
 * resource kind. The create and update shapes carry the same identifier, name, telecom,
 * demographic, address and reference fields, and only the create shape has Id. Every text field is
 * nullable and has no validation attribute, while BirthDate is a non-nullable DateTime.
 */
using System;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// This class and UpdatePatientRequestDto share no base type, so a field added to one has to be
    /// added to the other by hand to keep the two aligned.
    /// </summary>
    public class CreatePatientRequestDto
    {
        /// <summary>
        /// Nullable, so a create request may omit it; nothing in this type assigns a value.
        /// </summary>
        public string? Id { get; set; }
        public string? MedicalRecordNumber { get; set; }
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }
        public string? NameUse { get; set; }
        public string? Prefix { get; set; }
        public string? GivenName { get; set; }
        public string? FamilyName { get; set; }
        public string? TelecomSystem { get; set; }
        public string? TelecomUse { get; set; }
        public string? TelecomValue { get; set; }
        public string? Gender { get; set; }
        public string? BloodGroup { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// Non-nullable, so a request without a birth date carries DateTime.MinValue, which cannot
        /// be told apart from a value deliberately set to that date.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string? AddressUse { get; set; }
        public string? AddressType { get; set; }
        public string? AddressLine { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? PostalCode { get; set; }
        public string? ManagingOrganizationId { get; set; }
        public string? GeneralPractitionerId { get; set; }
    }

    /// <summary>
    /// BirthDate is the only non-nullable field, so an omitted birth date arrives as
    /// DateTime.MinValue, while any omitted string arrives as null.
    /// </summary>
    public class UpdatePatientRequestDto
    {
        public string? MedicalRecordNumber { get; set; }
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }
        public string? NameUse { get; set; }
        public string? Prefix { get; set; }
        public string? GivenName { get; set; }
        public string? FamilyName { get; set; }
        public string? TelecomSystem { get; set; }
        public string? TelecomUse { get; set; }
        public string? TelecomValue { get; set; }
        public string? Gender { get; set; }
        public string? BloodGroup { get; set; }
        public string? Email { get; set; }
        public DateTime BirthDate { get; set; }
        public string? AddressUse { get; set; }
        public string? AddressType { get; set; }
        public string? AddressLine { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? PostalCode { get; set; }
        public string? ManagingOrganizationId { get; set; }
        public string? GeneralPractitionerId { get; set; }
    }

    /// <summary>
    /// The patient resource kind, as the type argument of ResourceService&lt;T&gt;.
    /// </summary>
    public class PatientDto
    {
    }
}
