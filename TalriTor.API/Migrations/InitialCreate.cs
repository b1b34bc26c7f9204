/*
 * Reverts the database by dropping sixteen tables from the clinical_app schema, one DropTable call
 * per table. Entity Framework Core runs Down when this migration is rolled back. The operations
 * execute in the order they are written, so the order of calls is the order of the drops.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace TalriTor.API.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Order matters because PostgreSQL refuses to drop a table that another table still
            // references through a foreign key, unless cascading is requested, which these calls
            // do not do.
            migrationBuilder.DropTable(
                name: "AllergyIntolerance",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "CarePlan",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "CdsAlert",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "CdsRule",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "Condition",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "Encounter",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "MedicationRequest",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "Observation",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "PractitionerRole",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "RiskAssessment",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "ServiceRequest",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "User",
                schema: "clinical_app");

            // Patient, Organization, Practitioner and Location are dropped after every table
            // listed above them.
            migrationBuilder.DropTable(
                name: "Patient",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "Organization",
                schema: "clinical_app");

            migrationBuilder.DropTable(
                name: "Practitioner",
                schema: "clinical_app");

            // This is the last drop, so all sixteen tables are gone after it. The clinical_app
            // schema itself is left in place by this method.
            migrationBuilder.DropTable(
                name: "Location",
                schema: "clinical_app");
        }
    }
}
