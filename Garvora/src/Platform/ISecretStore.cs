namespace Garvora.Platform;

/// <summary>Small named secrets (tokens, keys) kept encrypted on this computer for this user.</summary>
public interface ISecretStore
{
    /// <summary>The secret, or null when none is stored or it cannot be decrypted here.</summary>
    string? Read(string name);

    /// <summary>Stores the secret; null deletes it.</summary>
    void Write(string name, string? value);
}
