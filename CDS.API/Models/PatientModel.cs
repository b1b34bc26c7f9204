/*
 * Patient demographics: id, display name, age in whole years and gender.
 */
namespace CDS.API.Models;

public class PatientModel
{
    public string Id { get; set; }

    public string Name { get; set; }

    public int Age { get; set; }

    public string Gender { get; set; }
}
