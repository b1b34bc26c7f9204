/*
 * Declares the tracked entity sets, makes Username unique in the model, and stamps audit times on
 * patients. Each DbSet property calls Set<T>() on every access instead of holding a field.
 * ApplyAuditFields only sets values on tracked entities, so it has to run before changes are saved
 * for the times to reach the database.
 */
using TalriTor.API.Models;
using Microsoft.EntityFrameworkCore;

namespace TalriTor.API.Data;

public partial class ApplicationDbContext
{
    public DbSet<Patient> Patients => Set<Patient>();
    public DbSet<Condition> Conditions => Set<Condition>();
    public DbSet<Observation> Observations => Set<Observation>();
    public DbSet<AllergyIntolerance> Allergies => Set<AllergyIntolerance>();
    public DbSet<MedicationRequest> Medications => Set<MedicationRequest>();
    public DbSet<Encounter> Encounters => Set<Encounter>();
    public DbSet<CarePlan> CarePlans => Set<CarePlan>();
    public DbSet<ServiceRequest> ServiceRequests => Set<ServiceRequest>();
    public DbSet<RiskAssessment> RiskAssessments => Set<RiskAssessment>();
    public DbSet<CdsAlert> CdsAlerts => Set<CdsAlert>();
    public DbSet<CdsRule> CdsRules => Set<CdsRule>();
    public DbSet<User> Users => Set<User>();

    partial void OnModelCreatingPartial(ModelBuilder modelBuilder)
    {
        // With a unique index, saving a second user with an existing username fails at the
        // database.
        modelBuilder.Entity<User>()
            .HasIndex(u => u.Username)
            .IsUnique();
    }

    private void ApplyAuditFields()
    {
        // Only patients being added or modified are stamped. Other entities and deleted patients
        // are left alone.
        var entries = ChangeTracker.Entries()
            .Where(e => e.Entity is Patient && (e.State == EntityState.Added || e.State == EntityState.Modified));

        foreach (var entry in entries)
        {
            var patient = (Patient)entry.Entity;
            // A new patient gets the current UTC time in both CreatedDate and UpdatedDate. A
            // modified patient only has UpdatedDate moved forward, so its creation time is kept.
            if (entry.State == EntityState.Added)
            {
                patient.CreatedDate = DateTime.UtcNow;
                patient.UpdatedDate = DateTime.UtcNow;
            }
            else
            {
                patient.UpdatedDate = DateTime.UtcNow;
            }
        }
    }
}
