/*
 * Keeps secrets on disk encrypted with Windows DPAPI in CurrentUser scope, under a folder in the
 * current user's local application data, so only the same Windows user can decrypt them. There are
 * three separate stores: one file per key for named secrets, one file for a username/password
 * pair, and one file for a PAT name/token pair. Each record is two strings joined by "|||",
 * encoded as UTF-8 and then encrypted. The static class keeps no state beyond the three fixed
 * paths.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Secure storage for API tokens/passwords using Windows DPAPI.
/// </summary>
public static class CredentialStore
{
    /// <summary>
    /// Named secrets go in this folder, one file per key, named by PathForKey.
    /// </summary>
    private static readonly string secretsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TabWeaver", "secrets");

    private static readonly string credFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TabWeaver", "credentials.dat");

    private static readonly string patFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TabWeaver", "pat_credentials.dat");

    // === Key-value secret API (DPAPI-encrypted per key) ===

    /// <summary>Save a secret using DPAPI (CurrentUser scope).</summary>
    public static void SetSecret(string key, string value)
    {
        // Get and Delete reject blank keys in the same way, so PathForKey never hashes a blank
        // key.
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException("key");
        // A null or empty value deletes the stored entry, so GetSecret afterwards returns null
        // rather than an empty string.
        if (string.IsNullOrEmpty(value))
        {
            DeleteSecret(key);
            return;
        }

        Directory.CreateDirectory(secretsDir);
        string path = PathForKey(key);
        // The key is encrypted together with the value so that GetSecret can check the file really
        // holds this key. For example, key "api" with value "x" encrypts "api|||x".
        string combined = key + "|||" + value;
        byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(combined), null, DataProtectionScope.CurrentUser);
        // This replaces any earlier value saved for the same key.
        File.WriteAllBytes(path, protectedBytes);
    }

    /// <summary>Retrieve a secret decrypted with DPAPI or return null if not present or invalid.</summary>
    public static string GetSecret(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException("key");

        string path = PathForKey(key);
        if (!File.Exists(path)) return null;

        try
        {
            byte[] protectedBytes = File.ReadAllBytes(path);
            // Unprotect throws for data that another Windows user protected, and the catch below
            // turns that into null.
            byte[] clearBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
            string combined = Encoding.UTF8.GetString(clearBytes);

            var parts = combined.Split(new[] { "|||" }, StringSplitOptions.None);
            // Decrypted text with no separator counts as invalid and yields null.
            if (parts.Length < 2) return null;
            // The comparison is ordinal, so a key that differs only in case counts as a different
            // key.
            if (!string.Equals(parts[0], key, StringComparison.Ordinal)) return null;
            return parts[1];
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Delete a stored secret by key (no-op if missing).</summary>
    public static void DeleteSecret(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException("key");

        string path = PathForKey(key);
        if (File.Exists(path))
        {
            // Errors from Delete are swallowed, so a locked file stays on disk without an
            // exception.
            try { File.Delete(path); }
            catch { }
        }
    }

    private static string PathForKey(string key)
    {
        // Hashing turns any key into a fixed, filesystem-safe name. The 32-byte SHA-256 digest
        // becomes 64 lowercase hex characters, followed by ".bin".
        string hash = Sha256Hex(key);
        return Path.Combine(secretsDir, hash + ".bin");
    }

    private static string Sha256Hex(string input)
    {
        using (var sha = SHA256.Create())
        {
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = sha.ComputeHash(bytes);
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    // === Username/Password API ===
    public static void SaveCredentials(string username, string password)
    {
        // This creates the parent folder shared by both single-file stores.
        Directory.CreateDirectory(Path.GetDirectoryName(credFilePath));

        // Combine username and password
        string combined = username + "|||" + password;

        // Encrypt with DPAPI
        byte[] encrypted = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(combined),
            null,
            DataProtectionScope.CurrentUser
        );

        // There is one pair per user, and each save replaces the previous one.
        File.WriteAllBytes(credFilePath, encrypted);
    }

    /// <summary>
    /// Returns null only when the file is absent. Decryption and parsing errors reach the caller,
    /// unlike in GetSecret.
    /// </summary>
    public static (string username, string password)? LoadCredentials()
    {
        if (!File.Exists(credFilePath))
            return null;

        byte[] encrypted = File.ReadAllBytes(credFilePath);

        byte[] decrypted = ProtectedData.Unprotect(
            encrypted,
            null,
            DataProtectionScope.CurrentUser
        );

        string combined = Encoding.UTF8.GetString(decrypted);
        string[] parts = combined.Split(new[] { "|||" }, StringSplitOptions.None);

        // The first piece is the username and the second is the password.
        return (parts[0], parts[1]);
    }

    public static void DeleteCredentials()
    {
        if (File.Exists(credFilePath))
            File.Delete(credFilePath);
    }

    // === PAT (Personal Access Token) API ===
    public static void SavePAT(string patName, string patToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(patFilePath));

        // Combine PAT name and token
        string combined = patName + "|||" + patToken;

        // Encrypt with DPAPI
        byte[] encrypted = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(combined),
            null,
            DataProtectionScope.CurrentUser
        );

        File.WriteAllBytes(patFilePath, encrypted);
    }

    /// <summary>
    /// Works like LoadCredentials but on its own file, so a PAT and a username/password pair can
    /// exist side by side.
    /// </summary>
    public static (string patName, string patToken)? LoadPAT()
    {
        if (!File.Exists(patFilePath))
            return null;

        byte[] encrypted = File.ReadAllBytes(patFilePath);

        byte[] decrypted = ProtectedData.Unprotect(
            encrypted,
            null,
            DataProtectionScope.CurrentUser
        );

        string combined = Encoding.UTF8.GetString(decrypted);
        string[] parts = combined.Split(new[] { "|||" }, StringSplitOptions.None);

        return (parts[0], parts[1]);
    }

    /// <summary>
    /// Removes only the PAT file and leaves the other stores untouched.
    /// </summary>
    public static void DeletePAT()
    {
        if (File.Exists(patFilePath))
            File.Delete(patFilePath);
    }
}
