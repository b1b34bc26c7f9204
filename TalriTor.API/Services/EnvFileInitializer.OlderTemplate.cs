using System.IO;

namespace TalriTor.API.Services
{
    public static class EnvFileInitializer
    {
        public static void EnsureExists(string path)
        {
            // Never overwrites an existing file, so new template keys do not reach older installs.
            if (!System.IO.File.Exists(path))
            {
                var template =
@"JWT__SECRETKEY=replace-with-strong-random-secret
MEDPLUM__BASEURL=https://api.medplum.com
MEDPLUM__ACCESSTOKEN=
MEDPLUM_ACCESS_TOKEN=
MEDPLUM_TOKEN_EXPIRES_AT=
API_ACCESS_TOKEN=
API_ACCESS_TOKEN_EXPIRES_AT=
";
                System.IO.File.WriteAllText(path, template);
            }
        }
    }
}
