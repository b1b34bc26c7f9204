/*
 * Central EF Core context. It exposes one DbSet per stored model and builds the model from every
 * entity configuration in the assembly. Both SaveChanges paths go through the same steps: each
 * tracked entity's type name is written to the console, audit fields are applied, and then the
 * base save runs.
 */
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Models;

namespace TalriTor.API.Data
{
    public partial class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each expression-bodied set calls Set&lt;T&gt;() on access, and all of them share this
        /// context's change tracker.
        /// </summary>
        public DbSet<Patient> Patient => Set<Patient>();
        public DbSet<Condition> Condition => Set<Condition>();
        public DbSet<Observation> Observation => Set<Observation>();
        public DbSet<AllergyIntolerance> AllergyIntolerance => Set<AllergyIntolerance>();
        public DbSet<MedicationRequest> MedicationRequest => Set<MedicationRequest>();
        public DbSet<Encounter> Encounter => Set<Encounter>();
        public DbSet<CarePlan> CarePlan => Set<CarePlan>();
        public DbSet<ServiceRequest> ServiceRequest => Set<ServiceRequest>();
        public DbSet<Organization> Organization => Set<Organization>();
        public DbSet<Location> Location => Set<Location>();
        public DbSet<Practitioner> Practitioner => Set<Practitioner>();
        public DbSet<PractitionerRole> PractitionerRole => Set<PractitionerRole>();
        public DbSet<RiskAssessment> RiskAssessment => Set<RiskAssessment>();
        public DbSet<CdsAlert> CdsAlert => Set<CdsAlert>();
        public DbSet<CdsRule> CdsRule => Set<CdsRule>();
        public DbSet<User> User => Set<User>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(ApplicationDbContext).Assembly);
            // The partial hook runs after the assembly configurations, so a partial implementation
            // can override them. With no implementation, the compiler drops this call.
            OnModelCreatingPartial(modelBuilder);
        }

        partial void OnModelCreatingPartial(ModelBuilder modelBuilder);

        /// <summary>
        /// EF Core's parameterless SaveChanges and SaveChangesAsync(token) both delegate to these
        /// overloads, so every save passes through them.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // 🔍 Print each entity being saved
            foreach (var entry in ChangeTracker.Entries())
            {
                Console.WriteLine($"➡️ Entity: {entry.Entity.GetType().Name}");
            }

            // ApplyAuditFields runs after the logging loop and before the base save, so values it
            // sets go out in the same save.
            ApplyAuditFields();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override async Task<int> SaveChangesAsync(
            bool acceptAllChangesOnSuccess,
            CancellationToken cancellationToken = default)
        {
            // 🔍 Async version
            foreach (var entry in ChangeTracker.Entries())
            {
                Console.WriteLine($"➡️ Entity: {entry.Entity.GetType().Name}");
            }

            ApplyAuditFields();
            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }
    }
}
