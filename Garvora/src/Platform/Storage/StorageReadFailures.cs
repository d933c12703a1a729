using System.Net;

namespace Garvora.Platform.Storage;

/// <summary>Why reading a file from cloud storage failed.</summary>
public enum StorageReadFailure { NotFound, Denied, Network, Other }

/// <summary>Sorts storage read errors: a missing key is an answer (no such file), not an outage.</summary>
public static class StorageReadFailures
{
    public static StorageReadFailure Classify(Exception error) => error switch
    {
        FileNotFoundException => StorageReadFailure.NotFound,
        HttpRequestException { StatusCode: HttpStatusCode.NotFound } => StorageReadFailure.NotFound,
        HttpRequestException { StatusCode: HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized } => StorageReadFailure.Denied,
        UnauthorizedAccessException => StorageReadFailure.Denied,
        HttpRequestException or IOException or TaskCanceledException => StorageReadFailure.Network,
        _ => StorageReadFailure.Other,
    };
}
