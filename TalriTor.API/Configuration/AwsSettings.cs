namespace TalriTor.API.Configuration;

/// <summary>
/// Bound from configuration. Every string defaults to empty rather than null.
/// </summary>
public class AwsSettings
{
    /// <summary>
    /// Defaults to false, so the direct credentials below apply unless configuration turns Secrets
    /// Manager on.
    /// </summary>
    public bool UseSecretsManager { get; set; } = false;

    // Direct credentials (used when UseSecretsManager = false)
    public string Region { get; set; } = string.Empty;
    public string AccessKey { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
    public string S3Bucket { get; set; } = string.Empty;

    // Secrets Manager mode (UseSecretsManager = true)
    public string SecretsManagerName { get; set; } = string.Empty;
    public string RdsEndpoint { get; set; } = string.Empty;
    public string RdsDatabase { get; set; } = string.Empty;

    // Credentials fetched from Secrets Manager in this mode
    public string RdsUsername { get; set; } = string.Empty;
    public string RdsPassword { get; set; } = string.Empty;
}
