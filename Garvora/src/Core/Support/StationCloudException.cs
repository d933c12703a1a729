namespace Garvora.Core.Support;

/// <summary>Облако станции ответило ошибкой; <see cref="Status"/> — HTTP-статус.</summary>
public sealed class StationCloudException(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}
