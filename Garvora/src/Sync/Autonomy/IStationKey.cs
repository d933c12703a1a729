namespace Garvora.Sync.Autonomy;

/// <summary>This device's P-256 signing key: its public half as a JWK, and ES256 signatures (raw r‖s, 64 bytes) made with the private half.</summary>
public interface IStationKey
{
    EcJwk Jwk { get; }

    byte[] SignEs256(byte[] data);
}
