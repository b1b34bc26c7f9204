using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Services.Interfaces;
using TalriTor.API.Models;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace TalriTor.API.Services
{
    public class CarePlanService : ICarePlanService
    {
        private readonly AppDbContext _db;
        private readonly IMedplumFhirService _fhir;
        public CarePlanService(AppDbContext db, IMedplumFhirService fhir)
        {
            _db = db;
            _fhir = fhir;
        }

        /// <summary>
        /// Saves the plan locally first, then pushes it to the FHIR server on a best-effort basis;
        /// FHIR failures are only logged and never fail the call.
        /// </summary>
        public async Task<CarePlanResultDto> CreateAsync(CreateCarePlanRequestDto request)
        {
            // Basic validation: ensure basedOn references exist
            var vaccCount = await _db.VaccinationRequests.CountAsync(v => request.BasedOnVaccinationIds.Contains(v.Id));
            // Distinct matches are counted, so a duplicate id in the request makes the count
            // differ and is rejected as invalid. Null id lists throw.
            var medCount = await _db.MedicationRequests.CountAsync(m => request.BasedOnMedicationIds.Contains(m.Id));
            
            if (vaccCount != request.BasedOnVaccinationIds.Count) 
                throw new ArgumentException("One or more vaccination request references are invalid");
            if (medCount != request.BasedOnMedicationIds.Count) 
                throw new ArgumentException("One or more medication request references are invalid");

            // BasedOn starts empty and is filled below as typed references, e.g. id 7 becomes
            // "ImmunizationRecommendation/7".
            var cp = new CarePlan
            {
                Status = request.Status,
                Intent = request.Intent,
                PatientId = request.PatientId,
                CareTeamId = request.CareTeamId,
                TitleNote = request.TitleNote,
                BasedOn = new List<string>(),
                Activities = request.Activities?.Select(a => new CarePlanActivity
                {
                    ActivityText = a.ActivityText,
                    ImmunizationResourceId = a.ImmunizationResourceId
                }).ToList() ?? new List<CarePlanActivity>()
            };

            // Add based-on links
            cp.BasedOn.AddRange(request.BasedOnVaccinationIds.Select(id => $"ImmunizationRecommendation/{id}"));
            cp.BasedOn.AddRange(request.BasedOnMedicationIds.Select(id => $"MedicationRequest/{id}"));

            _db.CarePlans.Add(cp);
            // The first save assigns the local Id used in the log line and the lookup below.
            await _db.SaveChangesAsync();

            // Send CarePlan to FHIR server (log errors)
            try
            {
                // An optional report file next to the binary is attached as raw input; a missing
                // or unreadable file leaves rawInput null.
                var reportPath = Path.Combine(AppContext.BaseDirectory, "AI", "parsed_report.json");
                string? rawInput = null;
                if (System.IO.File.Exists(reportPath))
                {
                    try
                    {
                        rawInput = await System.IO.File.ReadAllTextAsync(reportPath);
                    }
                    catch { }
                }

                var carePlanJson = CarePlanFhirConverter.ToFhirJson(cp, rawInput);
                // The converter result is serialized again here before sending.
                var fhirResponse = await _fhir.CreateCarePlanAsync(JsonSerializer.Serialize(carePlanJson));
                Console.WriteLine($"[CarePlan→FHIR] Sent CarePlan/{cp.Id} to FHIR server. Response length: {fhirResponse?.Length ?? 0}");

                // Best-effort: note the FHIR id of the local CarePlan for traceability
                var serverCarePlanId = cp.Id;
                try
                {
                    if (!string.IsNullOrWhiteSpace(fhirResponse))
                    {
                        using var doc = JsonDocument.Parse(fhirResponse);
                        if (doc.RootElement.TryGetProperty("id", out var idProp))
                        {
                            var fhirId = idProp.GetString();
                            if (!string.IsNullOrWhiteSpace(fhirId))
                            {
                                // The saved entity keeps its local key, which a tracked entity
                                // cannot change; the server id is used for the lookup below.
                                serverCarePlanId = fhirId;
                                Console.WriteLine($"[CarePlan→FHIR] Local CarePlan/{cp.Id} has FHIR id: {fhirId}");
                            }
                        }
                    }
                }
                catch (Exception parseEx)
                {
                    Console.WriteLine($"[CarePlan→FHIR WARN] Could not map FHIR id back to local CarePlan: {parseEx.Message}");
                }

                // Retrieve from server by ID (demonstrates FHIR server lookup)
                var cpFromServer = await _fhir.QueryCarePlanByIdAsync(serverCarePlanId);
                if (!string.IsNullOrWhiteSpace(cpFromServer))
                {
                    var serverJson = JsonSerializer.Deserialize<JsonDocument>(cpFromServer);
                    var serverId = serverJson?.RootElement.TryGetProperty("id", out var s1) == true ? s1.GetString() : null;
                    var serverStatus = serverJson?.RootElement.TryGetProperty("status", out var s2) == true ? s2.GetString() : null;
                    Console.WriteLine($"[CarePlan→FHIR] Server-side retrieval by ID: id={serverId}, status={serverStatus}");
                }
                else
                {
                    Console.WriteLine($"[CarePlan→FHIR WARN] Server-side retrieval by ID returned empty/has issues");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[CarePlan→FHIR ERROR] Failed to send CarePlan to FHIR server: {ex.Message}");
            }

            // The returned CarePlanId is the local id, the key of the saved row.
            return new CarePlanResultDto
            {
                CarePlanId = cp.Id,
                Status = cp.Status,
                PatientId = cp.PatientId,
                CareTeamId = cp.CareTeamId,
                TitleNote = cp.TitleNote
            };
        }

        /// <summary>
        /// Returns an empty list for an unknown patient; Activities are loaded eagerly.
        /// </summary>
        public async Task<List<CarePlan>> GetByPatientAsync(string patientId)
        {
            return await _db.CarePlans
                .Where(c => c.PatientId == patientId)
                .Include(c => c.Activities)
                .ToListAsync();
        }
    }
}
