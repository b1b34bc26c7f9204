/*
 * Holds AWS region, credentials, bucket, secrets-manager and RDS connection values as settable
 * properties; every string starts as null through null!, so an unbound value reads as null.
 */
namespace TalriTor.API.Configuration;

public class AwsSettings
{
    public string Region { get; set; } = null!;
    public string AccessKey { get; set; } = null!;
    public string SecretKey { get; set; } = null!;
    public string S3Bucket { get; set; } = null!;
    public string SecretsManagerName { get; set; } = null!;
    public bool UseSecretsManager { get; set; }
    public string RdsEndpoint { get; set; } = null!;
    public string RdsDatabase { get; set; } = null!;
    public string RdsUsername { get; set; } = null!;
    public string RdsPassword { get; set; } = null!;
}
