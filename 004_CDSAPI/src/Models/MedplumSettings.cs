namespace CDS.API.Models;

public class MedplumSettings
{
    public string BaseUrl { get; set; }

    public string AccessToken { get; set; }
}
