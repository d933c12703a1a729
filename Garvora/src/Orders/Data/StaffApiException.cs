namespace Garvora.Orders.Data;

/// <summary>The staff API answered with an error: the HTTP status and the server's error code.</summary>
public sealed class StaffApiException(int status, string? errorCode, string message) : Exception(message)
{
    public int Status { get; } = status;
    public string? ErrorCode { get; } = errorCode;
}
