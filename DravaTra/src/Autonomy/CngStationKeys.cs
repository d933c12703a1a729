/*
 * Keeps device keys as named, non-exportable P-256 keys in Windows CNG, trying the platform
 * provider before the software one. Open returns the first existing key by that name, Create makes
 * a key in the first provider that accepts it, and the nested Key wraps the CngKey to give its
 * public point as a JWK and ES256 signatures.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Garvora.Sync.Autonomy;

namespace DravaTra.Autonomy;

/// <summary>
/// Device keys in Windows CNG: P-256 keys persisted by name in the user's key storage provider
/// (the TPM-backed platform provider when present, else the software one), non-exportable.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class CngStationKeys : IStationKeyStore
{
    private static readonly CngProvider Platform = new("Microsoft Platform Crypto Provider");

    public IStationKey? Open(string name)
    {
        // A CryptographicException from one provider only moves the search to the next; the result
        // is null when neither provider has the name.
        foreach (var provider in new[] { Platform, CngProvider.MicrosoftSoftwareKeyStorageProvider })
        {
            try
            {
                if (CngKey.Exists(name, provider)) return new Key(CngKey.Open(name, provider));
            }
            catch (CryptographicException) { }
        }
        return null;
    }

    public IStationKey Create(string name)
    {
        // A platform-provider failure falls through to the software provider; a software failure
        // is not caught and propagates.
        foreach (var provider in new[] { Platform, CngProvider.MicrosoftSoftwareKeyStorageProvider })
        {
            try
            {
                if (CngKey.Exists(name, provider)) CngKey.Open(name, provider).Delete();
                var key = CngKey.Create(CngAlgorithm.ECDsaP256, name, new CngKeyCreationParameters
                {
                    Provider = provider,
                    ExportPolicy = CngExportPolicies.None,
                    KeyCreationOptions = CngKeyCreationOptions.OverwriteExistingKey,
                });
                return new Key(key);
            }
            catch (CryptographicException) when (provider == Platform) { }
        }
        throw new CryptographicException("no key storage provider could create " + name);
    }

    [SupportedOSPlatform("windows")]
    private sealed class Key(CngKey key) : IStationKey
    {
        public EcJwk Jwk
        {
            get
            {
                using var ec = new ECDsaCng(key);
                // Exports the public point only (false), giving the X and Y coordinates for the
                // JWK.
                var p = ec.ExportParameters(false);
                return new EcJwk(B64u.Encode(p.Q.X), B64u.Encode(p.Q.Y));
            }
        }

        public byte[] SignEs256(byte[] data)
        {
            using var ec = new ECDsaCng(key);
            // IEEE P1363 yields the fixed r||s concatenation (64 bytes for P-256) that ES256 uses,
            // rather than DER.
            return ec.SignData(data, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        }
    }
}
