/*
 * Practitioner role data in two forms. PractitionerRoleDto is a record with an init-only Id,
 * FHIR-style identifier, period, role and specialty codes, telecom and a not-available window.
 * PractitionerRoleListDto is a flat summary row that shows resolved names rather than ids.
 */
namespace TalriTor.API.DTOs;

/// <summary>
/// DTO for PractitionerRole data transfer
/// </summary>
public record PractitionerRoleDto
{
    /// <summary>
    /// Id can be set only in an object initializer or a `with` expression. The other properties
    /// stay mutable, and record equality compares all of them.
    /// </summary>
    public string? Id { get; init; }
    public string? IdentifierSystem { get; set; }
    public string? IdentifierValue { get; set; }
    
    /// <summary>
    /// The role period is non-nullable, so a missing bound reads as DateTime.MinValue. The
    /// not-available window below is nullable instead.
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
    public DateTime? NotAvailableStart { get; set; }
    public DateTime? NotAvailableEnd { get; set; }
}

/// <summary>
/// Summary DTO for PractitionerRole list view
/// </summary>
public class PractitionerRoleListDto
{
    /// <summary>
    /// List rows carry display names in place of the ids held by PractitionerRoleDto.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string RoleDisplay { get; set; } = string.Empty;
    public string PractitionerName { get; set; } = string.Empty;
    public string OrganizationName { get; set; } = string.Empty;
    public string LocationName { get; set; } = string.Empty;
    public string? SpecialtyDisplay { get; set; }
}
