/*
 * Opens a DI scope on the shared Api app and queries the database directly. It checks that startup
 * left the three seeded rule ids in CdsRules and that the Patient table can be queried.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using TalriTor.API.Data;

namespace TalriTor.API.Tests;

[Collection("api")]
public class DataLayerTests(Api api)
{
    [Fact]
    public async Task Start_creates_the_schema_and_seeds_the_cds_rules()
    {
        using var scope = api.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();

        var ruleIds = await db.CdsRules.Select(r => r.RuleId).ToListAsync();

        Assert.Contains("rule-allergy-aspirin-warfarin", ruleIds);
        Assert.Contains("rule-lab-high", ruleIds);
        Assert.Contains("rule-hypertension-bp-gap", ruleIds);
        Assert.True(await db.Patient.CountAsync() >= 0);
    }
}
