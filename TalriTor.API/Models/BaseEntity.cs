/*
 * Base class for the clinical models, giving each one a string primary key plus audit, version and
 * soft-delete columns.
 */
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models;

public class BaseEntity
{
    /// <summary>
    /// Each new instance gets a fresh GUID string as its key, so callers need not assign one.
    /// </summary>
    [Key]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public bool IsActive { get; set; } = true;

    [Required, StringLength(100)]
    public string CreatedBy { get; set; } = string.Empty;

    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

    [StringLength(100)]
    public string? UpdatedBy { get; set; }

    public DateTime? UpdatedDate { get; set; }

    [StringLength(100)]
    public string? DeletedBy { get; set; }

    public DateTime? DeletedDate { get; set; }

    /// <summary>
    /// Soft-delete flag, kept apart from IsActive, so a new row starts active and not deleted.
    /// </summary>
    public bool IsDelete { get; set; } = false;

    [StringLength(100)]
    public string VersionId { get; set; } = string.Empty;

    // FHIR-style global metadata properties
    public DateTime? LastUpdated { get; set; }
}
