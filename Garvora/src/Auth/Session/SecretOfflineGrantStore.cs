using System.Text.Json;
using Garvora.Platform;

namespace Garvora.Auth.Session;

/// <summary>The offline grant kept encrypted in the secret store under one name.</summary>
public sealed class SecretOfflineGrantStore(ISecretStore secrets, string name)
{
    public OfflineGrant? Load()
    {
        try { return secrets.Read(name) is { } json ? JsonSerializer.Deserialize<OfflineGrant>(json) : null; }
        catch (JsonException) { return null; }
    }

    public void Save(OfflineGrant grant) => secrets.Write(name, JsonSerializer.Serialize(grant));

    public void Clear() => secrets.Write(name, null);
}
