/// <summary>
/// Flat list-row shape for a medication order; every field is a string, so status, intent and
/// priority carry no enum check.
/// </summary>
public class MedicationListDto
{
    public string Id { get; set; }
    public string PatientId { get; set; }
    public string PatientName { get; set; }
    public string MedicationCode { get; set; }
    public string MedicationDisplay { get; set; }
    public string Status { get; set; }
    public string Intent { get; set; }
    public string Priority { get; set; }
}
