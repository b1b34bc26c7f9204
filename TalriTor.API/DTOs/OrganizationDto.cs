namespace TalriTor.API.DTOs;

/// <summary>
/// The organization fields a client sends; the defaults are those of the Organization model.
/// </summary>
public class OrganizationDto
{
    public string Name { get; set; } = string.Empty;
    public string? Alias { get; set; }
    public string Identifier { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
    public string System { get; set; } = "phone";
    public string Use { get; set; } = "work";
    public string Value { get; set; } = string.Empty;
    public string? LocationId { get; set; }
}
