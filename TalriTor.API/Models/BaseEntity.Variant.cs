/*
 * Base for the clinical entities: a string key, creation, update and deletion audit fields, and a
 * version id with its last-updated time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TalriTor.API.Models
{
    public class BaseEntity
    {
        [Key]
        public string Id { get; set; }

        public bool IsActive { get; set; }

        [Required]
        [StringLength(100)]
        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        [StringLength(100)]
        public string? UpdatedBy { get; set; }

        public DateTime? UpdatedDate { get; set; }

        /// <summary>
        /// IsDelete and IsActive are separate flags, and neither is set from the other here.
        /// </summary>
        public bool IsDelete { get; set; }

        [StringLength(100)]
        public string? DeletedBy { get; set; }

        public DateTime? DeletedDate { get; set; }

        [StringLength(100)]
        public string? VersionId { get; set; }

        public DateTime? LastUpdated { get; set; }
    }
}
