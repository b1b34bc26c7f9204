using System;
using System.IO;

namespace TalriTor.API.Services
{
    public static class EnvTokenStore
    {
        public const string MedplumTokenKey = "MEDPLUM_ACCESS_TOKEN";
        public const string MedplumExpiresKey = "MEDPLUM_TOKEN_EXPIRES_AT";
        public const string ApiTokenKey = "API_ACCESS_TOKEN";
        public const string ApiExpiresKey = "API_ACCESS_TOKEN_EXPIRES_AT";

        /// <summary>
        /// Updates or appends the two key lines and keeps every other line and its order.
        /// </summary>
        public static void SaveToken(string envFilePath, string tokenKey, string expiresKey, string accessToken, DateTime expiresAtUtc)
        {
            var lines = System.IO.File.Exists(envFilePath)
                ? System.IO.File.ReadAllLines(envFilePath).ToList()
                : new List<string>();

            void Upsert(string key, string value)
            {
                // This match is case-sensitive while TryLoadToken matches case-insensitively, so a
                // differently cased key is appended as a second line.
                int index = lines.FindIndex(l => l.StartsWith(key + "="));
                var line = $"{key}={value}";
                if (index >= 0) lines[index] = line; else lines.Add(line);
            }

            // Round-trip "O" format, e.g. 2024-01-01T10:00:00.0000000Z, which TryLoadToken parses
            // with RoundtripKind.
            var expiresIso = expiresAtUtc.ToUniversalTime().ToString("O");
            Upsert(tokenKey, accessToken.Trim());
            Upsert(expiresKey, expiresIso);

            // Rewrites the whole file with no lock, so concurrent saves can lose a write.
            System.IO.File.WriteAllLines(envFilePath, lines);
        }

        public static (string? token, DateTime? expiresAtUtc) TryLoadToken(string envFilePath, string tokenKey, string expiresKey)
        {
            try
            {
                if (!System.IO.File.Exists(envFilePath)) return (null, null);
                var lines = System.IO.File.ReadAllLines(envFilePath);
                string? token = null; string? expires = null;
                // Later matching lines override earlier ones.
                foreach (var line in lines)
                {
                    if (line.StartsWith(tokenKey + "=", StringComparison.OrdinalIgnoreCase))
                        token = line.Substring((tokenKey + "=").Length).Trim();
                    if (line.StartsWith(expiresKey + "=", StringComparison.OrdinalIgnoreCase))
                        expires = line.Substring((expiresKey + "=").Length).Trim();
                }

                DateTime? expiresAt = null;
                if (!string.IsNullOrWhiteSpace(expires) && DateTime.TryParse(expires, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
                    expiresAt = parsed.ToUniversalTime();

                // Returns a blank token as null; any read error yields (null, null).
                return (string.IsNullOrWhiteSpace(token) ? null : token, expiresAt);
            }
            catch
            {
                return (null, null);
            }
        }

        public static void SaveMedplumToken(string envFilePath, string accessToken, DateTime expiresAtUtc)
            => SaveToken(envFilePath, MedplumTokenKey, MedplumExpiresKey, accessToken, expiresAtUtc);

        public static (string? token, DateTime? expiresAtUtc) TryLoadMedplumToken(string envFilePath)
            => TryLoadToken(envFilePath, MedplumTokenKey, MedplumExpiresKey);
    }
}
