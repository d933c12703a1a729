using System;
using System.Text.Json.Serialization;

namespace Garvora.RemoteSession.Coordinator;

/// Входящий запрос удалённого доступа (`IncomingRequest`), который видит
/// владелец устройства.
public sealed record IncomingRequest(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("rev")] int Rev,
    [property: JsonPropertyName("operatorName")] string OperatorName,
    [property: JsonPropertyName("operatorKind")] string OperatorKind,
    [property: JsonPropertyName("operatorFirm")] string OperatorFirm,
    [property: JsonPropertyName("scope")] string Scope,
    [property: JsonPropertyName("relation")] string Relation,
    [property: JsonPropertyName("self")] bool Self,
    [property: JsonPropertyName("expiresAt")] long ExpiresAt);

/// Ошибка ответа coordinator-а с машиночитаемым `Code`, HTTP-статусом
/// и необязательной задержкой перед повтором.
public sealed class RemoteHttpException : Exception
{
    public string Code { get; }       // server's machine-readable error code
    /// <summary>
    /// HTTP status of the coordinator response that rejected the call.
    /// </summary>
    public int Status { get; }
    /// <summary>
    /// Null when the coordinator's response gave no retry delay; otherwise the number of seconds to
    /// wait before retrying the call.
    /// </summary>
    public int? RetryAfterSec { get; }

    public RemoteHttpException(string code, int status, int? retryAfterSec)
        : base($"remote {code} (HTTP {status})") => (Code, Status, RetryAfterSec) = (code, status, retryAfterSec);
}
