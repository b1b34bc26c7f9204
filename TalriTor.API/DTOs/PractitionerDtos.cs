/*
 * Defines a full practitioner shape, a practitioner role shape, and a flattened role row for
 * lists. The role shape links a practitioner, organization, location and healthcare service
 * through id strings. The list row carries display names for those links in place of ids and keeps
 * only its own Id. Neither full shape has an Id property.
 */
using System;

namespace TalriTor.API.DTOs
{
    /// <summary>
    /// Identifier, name, telecom, address, photo, qualification and communication are each held as
    /// one flat set of fields, so a practitioner carries at most one of each.
    /// </summary>
    public class PractitionerDto
    {
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }
        public string? NameUse { get; set; }
        public string? Prefix { get; set; }
        public string? GivenName { get; set; }
        public string? FamilyName { get; set; }
        public string? Suffix { get; set; }
        public string? TelecomSystem { get; set; }
        public string? TelecomUse { get; set; }
        public string? TelecomValue { get; set; }
        public string? AddressUse { get; set; }
        public string? AddressType { get; set; }
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? PostalCode { get; set; }
        public string? Gender { get; set; }
        /// <summary>
        /// Non-nullable, so an omitted birth date becomes DateTime.MinValue.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string? PhotoContentType { get; set; }
        public string? PhotoUrl { get; set; }
        public string? PhotoTitle { get; set; }
        public string? QualificationSystem { get; set; }
        public string? QualificationCode { get; set; }
        public string? QualificationDisplay { get; set; }
        /// <summary>
        /// Both qualification dates are nullable, so a qualification with no end can leave
        /// QualificationEnd null.
        /// </summary>
        public DateTime? QualificationStart { get; set; }
        public DateTime? QualificationEnd { get; set; }
        public string? CommunicationCode { get; set; }
        public string? CommunicationDisplay { get; set; }
    }

    public class PractitionerRoleDto
    {
        public string? IdentifierSystem { get; set; }
        public string? IdentifierValue { get; set; }
        /// <summary>
        /// Unlike the NotAvailable dates, PeriodStart and PeriodEnd are non-nullable, so a role
        /// without an end still carries a PeriodEnd, which is DateTime.MinValue if omitted.
        /// </summary>
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
        public string? PractitionerId { get; set; }
        public string? OrganizationId { get; set; }
        public string? LocationId { get; set; }
        public string? RoleSystem { get; set; }
        public string? RoleCode { get; set; }
        public string? RoleDisplay { get; set; }
        public string? SpecialtyCode { get; set; }
        public string? SpecialtyDisplay { get; set; }
        public string? HealthcareServiceId { get; set; }
        public string? TelecomSystem { get; set; }
        public string? TelecomUse { get; set; }
        public string? TelecomValue { get; set; }
        public string? NotAvailableDescription { get; set; }
        /// <summary>
        /// The unavailability window is optional, and either end may be null on its own.
        /// </summary>
        public DateTime? NotAvailableStart { get; set; }
        public DateTime? NotAvailableEnd { get; set; }
    }

    public class PractitionerRoleListDto
    {
        /// <summary>
        /// Id, RoleDisplay and SpecialtyDisplay use the null-forgiving initializer, so the compiler
        /// treats them as non-null though they hold null until assigned.
        /// </summary>
        public string Id { get; set; } = null!;
        public string RoleDisplay { get; set; } = null!;
        public string SpecialtyDisplay { get; set; } = null!;
        /// <summary>
        /// The three name fields are nullable, so a row can stand for a role whose linked
        /// practitioner, organization or location has no name.
        /// </summary>
        public string? PractitionerName { get; set; }
        public string? OrganizationName { get; set; }
        public string? LocationName { get; set; }
    }
}
