using TalriTor.API.Models;

namespace TalriTor.API.Data;

/// <summary>
/// Seeding entry point; it adds no rows.
/// </summary>
public static class SeedData
{
    public static void Initialize(ApplicationDbContext context)
    {
        // Returns early once any patient exists, so calling it again is harmless.
        if (context.Patients.Any()) return;

        // No seed data - Medplum is the system of record
    }
}
