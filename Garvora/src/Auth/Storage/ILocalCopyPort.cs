using Garvora.Core.Platform;

namespace Garvora.Auth.Storage;

/// <summary>
/// The local copy as the storage sees it: files named <c>bucket/key</c>, kept in the scope of whoever
/// is on the register now (the session's copy port binds the scope).
/// </summary>
public interface ILocalCopyPort
{
    /// <summary>The kept copy of <paramref name="name"/>; null when none is kept for the current scope.</summary>
    LocalCopyFile? Read(string name);

    /// <summary>Keeps <paramref name="body"/>, just read from the cloud at <paramref name="fetchedAtMs"/>.</summary>
    void Write(string name, string body, long fetchedAtMs);
}
