using Garvora.Platform.Storage;

namespace Garvora.Auth.Storage;

/// <summary>Storage error checks for the session's reads.</summary>
public static class StorageErrors
{
    /// <summary>True when the error means the key does not exist in the bucket.</summary>
    public static bool IsNotFound(Exception error) => StorageReadFailures.Classify(error) == StorageReadFailure.NotFound;
}
