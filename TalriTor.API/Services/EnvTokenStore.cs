/*
 * Keeps access tokens and their expiry times as KEY=value lines in a .env-style text file.
 * SaveToken rewrites the whole file, replacing a matching line or appending one, and writes the
 * expiry in round-trip ("o") format. TryLoadToken scans the lines, skipping blanks and '#'
 * comments, and parses that format back. The Medplum wrappers fix the key pair.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Lightweight file-based token storage for .env.
    /// Persists access tokens so backend can reuse across restarts.
    /// </summary>
    public static class EnvTokenStore
    {
        public const string MedplumTokenKey = "MEDPLUM_ACCESS_TOKEN";
        public const string MedplumExpiresKey = "MEDPLUM_TOKEN_EXPIRES_AT";
        public const string ApiTokenKey = "API_ACCESS_TOKEN";
        public const string ApiExpiresKey = "API_ACCESS_TOKEN_EXPIRES_AT";

        public static void SaveToken(string envFilePath, string tokenKey, string expiresKey, string accessToken, DateTime expiresAtUtc)
        {
            // All existing lines are read first so unrelated entries survive the rewrite; a
            // missing file starts empty and is created by WriteAllLines.
            var lines = File.Exists(envFilePath)
                ? new List<string>(File.ReadAllLines(envFilePath))
                : new List<string>();

            SetOrAdd(lines, tokenKey, accessToken);
            // The "o" format keeps the DateTime Kind, so a UTC value reads back as UTC under
            // RoundtripKind.
            SetOrAdd(lines, expiresKey, expiresAtUtc.ToString("o"));

            File.WriteAllLines(envFilePath, lines);
        }

        public static (string? Token, DateTime? ExpiresAtUtc) TryLoadToken(string envFilePath, string tokenKey, string expiresKey)
        {
            if (!File.Exists(envFilePath))
                return (null, null);

            string? token = null;
            DateTime? expires = null;

            // If a key appears more than once, the last occurrence wins; an expiry that fails to
            // parse leaves any earlier value.
            foreach (var line in File.ReadAllLines(envFilePath))
            {
                var trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith('#'))
                    continue;

                int idx = trimmed.IndexOf('=');
                // idx <= 0 skips lines with no '=' or an empty key, such as "=abc".
                if (idx <= 0)
                    continue;

                var k = trimmed[..idx].Trim();
                var v = trimmed[(idx + 1)..].Trim();

                if (k == tokenKey) token = v;
                else if (k == expiresKey && DateTime.TryParse(v, null, System.Globalization.DateTimeStyles.RoundtripKind, out var dt))
                    expires = dt;
            }

            return (token, expires);
        }

        public static void SaveMedplumToken(string envFilePath, string accessToken, DateTime expiresAtUtc)
            => SaveToken(envFilePath, MedplumTokenKey, MedplumExpiresKey, accessToken, expiresAtUtc);

        public static (string? Token, DateTime? ExpiresAtUtc) TryLoadMedplumToken(string envFilePath)
            => TryLoadToken(envFilePath, MedplumTokenKey, MedplumExpiresKey);

        private static void SetOrAdd(List<string> lines, string key, string value)
        {
            string prefix = key + "=";
            // Matching is ordinal on the untrimmed line start, so "  KEY=x" or "KEY =x" is not
            // matched and a new line is appended instead.
            int idx = lines.FindIndex(l => l.StartsWith(prefix, StringComparison.Ordinal));
            string newLine = key + "=" + value;
            if (idx >= 0)
                lines[idx] = newLine; else lines.Add(newLine);
        }
    }
}
