using Microsoft.EntityFrameworkCore;
using TalriTor.API.Models;

namespace TalriTor.API.Data
{
    public class ApplicationDbContext : DbContext
    {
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
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // 🔍 Print detailed debug info for JSON fields
            foreach (var entry in ChangeTracker.Entries())
            {
                Console.WriteLine($"➡️ Entity: {entry.Entity.GetType().Name}");

                switch (entry.Entity)
                {
                    case Patient p:
                        Console.WriteLine("   ↳ PatientJson: " + p.PatientJson);
                        break;

                    case AllergyIntolerance a:
                        Console.WriteLine("   ↳ AllergyJson: " + a.AllergyJson);
                        break;

                    case Condition c:
                        Console.WriteLine("   ↳ ConditionJson: " + c.ConditionJson);
                        break;

                    case Encounter e:
                        Console.WriteLine("   ↳ EncounterJson: " + e.EncounterJson);
                        break;

                    case CarePlan cp:
                        Console.WriteLine("   ↳ CarePlanJson: " + cp.CarePlanJson);
                        break;

                    case CdsAlert al:
                        Console.WriteLine("   ↳ AlertJson: " + al.AlertJson);
                        break;

                    case CdsRule r:
                        Console.WriteLine("   ↳ RuleJson: " + r.RuleJson);
                        break;

                    case MedicationRequest m:
                        Console.WriteLine("   ↳ MedicationRequestJson: " + m.MedicationRequestJson);
                        break;

                    case Observation o:
                        Console.WriteLine("   ↳ ObservationJson: " + o.ObservationJson);
                        break;

                    case Practitioner pr:
                        Console.WriteLine("   ↳ PractitionerJson: " + pr.PractitionerJson);
                        break;

                    case PractitionerRole pro:
                        Console.WriteLine("   ↳ PractitionerRoleJson: " + pro.PractitionerRoleJson);
                        break;

                    case RiskAssessment ra:
                        Console.WriteLine("   ↳ RiskAssessmentJson: " + ra.RiskAssessmentJson);
                        break;

                    case ServiceRequest sr:
                        Console.WriteLine("   ↳ ServiceRequestJson: " + sr.ServiceRequestJson);
                        break;

                    case Location l:
                        Console.WriteLine("   ↳ LocationJson: " + l.LocationJson);
                        break;

                    case Organization org:
                        Console.WriteLine("   ↳ OrganizationJson: " + org.OrganizationJson);
                        break;

                    default:
                        Console.WriteLine("   (No known Json property found)");
                        break;
                }
            }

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

                switch (entry.Entity)
                {
                    case Patient p:
                        Console.WriteLine("   ↳ PatientJson: " + p.PatientJson);
                        break;

                    case AllergyIntolerance a:
                        Console.WriteLine("   ↳ AllergyJson: " + a.AllergyJson);
                        break;

                    case Condition c:
                        Console.WriteLine("   ↳ ConditionJson: " + c.ConditionJson);
                        break;

                    case Encounter e:
                        Console.WriteLine("   ↳ EncounterJson: " + e.EncounterJson);
                        break;

                    case CarePlan cp:
                        Console.WriteLine("   ↳ CarePlanJson: " + cp.CarePlanJson);
                        break;

                    case CdsAlert al:
                        Console.WriteLine("   ↳ AlertJson: " + al.AlertJson);
                        break;

                    case CdsRule r:
                        Console.WriteLine("   ↳ RuleJson: " + r.RuleJson);
                        break;

                    case MedicationRequest m:
                        Console.WriteLine("   ↳ MedicationRequestJson: " + m.MedicationRequestJson);
                        break;

                    case Observation o:
                        Console.WriteLine("   ↳ ObservationJson: " + o.ObservationJson);
                        break;

                    case Practitioner pr:
                        Console.WriteLine("   ↳ PractitionerJson: " + pr.PractitionerJson);
                        break;

                    case PractitionerRole pro:
                        Console.WriteLine("   ↳ PractitionerRoleJson: " + pro.PractitionerRoleJson);
                        break;

                    case RiskAssessment ra:
                        Console.WriteLine("   ↳ RiskAssessmentJson: " + ra.RiskAssessmentJson);
                        break;

                    case ServiceRequest sr:
                        Console.WriteLine("   ↳ ServiceRequestJson: " + sr.ServiceRequestJson);
                        break;

                    case Location l:
                        Console.WriteLine("   ↳ LocationJson: " + l.LocationJson);
                        break;

                    case Organization org:
                        Console.WriteLine("   ↳ OrganizationJson: " + org.OrganizationJson);
                        break;

                    default:
                        Console.WriteLine("   (No known Json property found)");
                        break;
                }
            }

            return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }
    }
}
