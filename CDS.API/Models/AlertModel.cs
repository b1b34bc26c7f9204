/*
 * One rule-engine alert: a fixed title and a severity label.
 */
namespace CDS.API.Models;

public class AlertModel
{
    public string Title { get; set; }

    public string Severity { get; set; }
}
