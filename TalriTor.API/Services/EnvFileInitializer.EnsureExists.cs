/*
 * Creates a default environment-variable file of database, token, sign-in and external-service
 * settings at the given path when no file is there, and leaves any existing file as it is. One
 * static method checks for the file and, only if it is absent, writes one fixed text block in a
 * single call.
 */
using System.IO;
using System.Text;

namespace TalriTor.API.Services
{
    public static class EnvFileInitializer
    {
        /// <summary>
        /// Relative paths resolve against the process's current directory, and the parent directory
        /// must already exist or the write throws.
        /// </summary>
        public static void EnsureExists(string path)
        {
            if (File.Exists(path))
            {
                // Never overwrite existing local configuration
                return;
            }

            // The verbatim string keeps its line breaks, blank lines and section headers exactly
            // as typed, and keys with nothing after the equals sign are written with empty values.
            var content =
            @"# ============================================
# DATABASE
# ============================================

DB_HOST=localhost
DB_PORT=5432
DB_NAME=talritordb2
DB_USERNAME=clinic_user
DB_PASSWORD=REPLACE_WITH_DB_PASSWORD

CONNECTION_STRING=Host=localhost;Port=5432;Database=talritordb2;Username=clinic_user;Password=REPLACE_WITH_DB_PASSWORD

# ============================================
# JWT
# ============================================

JWT_ISSUER=TalriTor
JWT_AUDIENCE=TalriTorClients
JWT_KEY=REPLACE_WITH_A_STRONG_SECRET_KEY_AT_LEAST_32_CHARACTERS

# ============================================
# AUTH
# ============================================

AUTH_PROVIDER=Local

# ============================================
# OAUTH
# ============================================

OAUTH_CLIENT_ID=
OAUTH_CLIENT_SECRET=

# ============================================
# PKCE
# ============================================

PKCE_ENABLED=true
PKCE_REDIRECT_URI=http://localhost:5000/callback.html

# ============================================
# KEYCLOAK
# ============================================

KEYCLOAK_ENABLED=false

KEYCLOAK_AUTHORITY=http://localhost:8080/realms/talritor

KEYCLOAK_CLIENT_ID=talritor-app

KEYCLOAK_CLIENT_SECRET=

KEYCLOAK_AUDIENCE=account

KEYCLOAK_REDIRECT_URI=http://localhost:5000/callback.html

KEYCLOAK_REQUIRE_HTTPS=false

KEYCLOAK_AUTH_URL=http://localhost:8080/realms/talritor/protocol/openid-connect/auth

KEYCLOAK_TOKEN_URL=http://localhost:8080/realms/talritor/protocol/openid-connect/token

KEYCLOAK_USERINFO_URL=http://localhost:8080/realms/talritor/protocol/openid-connect/userinfo

# ============================================
# MEDPLUM
# ============================================

MEDPLUM_BASE_URL=http://localhost:3000

MEDPLUM_TOKEN_URL=http://localhost:3000/oauth2/token

MEDPLUM_CLIENT_ID=

MEDPLUM_CLIENT_SECRET=

MEDPLUM_USE_LIVE=false

# ============================================
# RUNTIME GENERATED TOKENS
# ============================================

API_ACCESS_TOKEN=

API_ACCESS_TOKEN_EXPIRES_AT=

MEDPLUM_ACCESS_TOKEN=

MEDPLUM_TOKEN_EXPIRES_AT=";

            // Encoding.UTF8 writes a byte order mark ahead of the text, so readers of this file
            // must accept one.
            File.WriteAllText(path,content,Encoding.UTF8);
        }
    }
}
