/*
 * Creates a template environment settings file on first run and leaves any existing file at that
 * path as it is. The template covers the database, JWT, authentication, OAuth, PKCE, Keycloak and
 * Medplum, with placeholder secrets and empty entries for runtime tokens.
 */
namespace TalriTor.API.Services
{
    public static class EnvFileInitializer
    {
        public static void EnsureExists(string path)
        {
            // An existing file is never overwritten, so local edits persist; deleting the file
            // makes the next call write these defaults again.
            if (File.Exists(path))
                return;

            // CONNECTION_STRING repeats the DB_* values as literal text, so editing one in the
            // written file does not change the other; values beginning REPLACE_WITH must be
            // replaced before use.
            var content = @"# ============================================
# DATABASE
# ============================================

DB_HOST=localhost
DB_PORT=5432
DB_NAME=talritordb2
DB_USERNAME=dbuser
DB_PASSWORD=REPLACE_WITH_DB_PASSWORD

CONNECTION_STRING=Host=localhost;Port=5432;Database=talritordb2;Username=dbuser;Password=REPLACE_WITH_DB_PASSWORD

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

            // Encoding.UTF8 makes File.WriteAllText write a byte order mark first; the call throws
            // if the directory in path does not exist.
            File.WriteAllText(path, content, System.Text.Encoding.UTF8);
        }
    }
}
