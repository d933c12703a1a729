/*
 * Stores each named secret as one encrypted file under the directory, which Write creates and Read
 * reads back. Seal and Unseal pick the method per platform: on Windows the user's DPAPI with the
 * purpose bytes as entropy, and elsewhere AES-GCM with the purpose bytes as associated data, under
 * a 32-byte key file made by the first Seal. A file sealed under one purpose does not open under
 * another, so Read returns null for it.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Garvora.Platform;

/// <summary>
/// Secrets as files in <c>dir</c>, one per name. On Windows each is sealed with DPAPI for the
/// current user (entropy = <c>purpose</c>); elsewhere with AES-GCM under a key file readable only
/// by the user.
/// </summary>
public sealed class DpapiSecretStore(string dir, string purpose) : ISecretStore
{
    public string? Read(string name)
    {
        var path = PathOf(name);
        if (!File.Exists(path)) return null;
        // A missing file and a failed decryption give the same null, so callers cannot tell them
        // apart.
        try { return Encoding.UTF8.GetString(Unseal(File.ReadAllBytes(path))); }
        catch (CryptographicException) { return null; }
    }

    public void Write(string name, string? value)
    {
        var path = PathOf(name);
        // A null value deletes the file; File.Delete does nothing when there is no such file.
        if (value is null) { File.Delete(path); return; }
        Directory.CreateDirectory(dir);
        // The secret is written to a side file and then moved over the real one, so a crash
        // mid-write leaves the old secret whole rather than a truncated file that would fail to
        // open.
        var tmp = path + ".tmp";
        File.WriteAllBytes(tmp, Seal(Encoding.UTF8.GetBytes(value)));
        File.Move(tmp, path, overwrite: true);
    }

    /// <summary>
    /// The file name is the first 32 hex characters (16 bytes) of SHA-256 over purpose + "/" +
    /// name, so the secret's name never appears on disk.
    /// </summary>
    private string PathOf(string name) =>
        Path.Combine(dir, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(purpose + "/" + name)))[..32] + ".bin");

    private byte[] Seal(byte[] plain)
    {
        if (OperatingSystem.IsWindows()) return Dpapi(plain, true);
        var nonce = RandomNumberGenerator.GetBytes(12);
        var tag = new byte[16];
        var cipher = new byte[plain.Length];
        using var aes = new AesGcm(Key(), 16);
        aes.Encrypt(nonce, plain, cipher, tag, Encoding.UTF8.GetBytes(purpose));
        // File layout: 12-byte nonce, 16-byte tag, then ciphertext as long as the plaintext; a
        // 5-byte secret makes a 33-byte file.
        return [.. nonce, .. tag, .. cipher];
    }

    private byte[] Unseal(byte[] sealedBytes)
    {
        if (OperatingSystem.IsWindows()) return Dpapi(sealedBytes, false);
        // 28 is the nonce plus the tag; anything shorter cannot hold a sealed secret.
        if (sealedBytes.Length < 28) throw new CryptographicException("secret file too short");
        var plain = new byte[sealedBytes.Length - 28];
        using var aes = new AesGcm(Key(), 16);
        aes.Decrypt(sealedBytes.AsSpan(0, 12), sealedBytes.AsSpan(28), sealedBytes.AsSpan(12, 16), plain, Encoding.UTF8.GetBytes(purpose));
        return plain;
    }

    [SupportedOSPlatform("windows")]
    private byte[] Dpapi(byte[] data, bool protect)
    {
        var entropy = Encoding.UTF8.GetBytes(purpose);
        return protect
            ? ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser)
            : ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser);
    }

    private byte[] Key()
    {
        var path = Path.Combine(dir, ".key");
        if (File.Exists(path)) return File.ReadAllBytes(path);
        Directory.CreateDirectory(dir);
        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(path, key);
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        return key;
    }
}
