namespace DravaTra.Remote.Identify;

/// <summary>What the identify badge needs from the register: who it is, where, and how to reach the cloud.</summary>
public sealed class PosIdentifyOptions
{
    public required string DeviceId { get; init; }
    public required string Platform { get; init; }
    public required string AppVersion { get; init; }
    public required Func<string?> LocationId { get; init; }
    /// <summary>The register's form as reported by the device report; passed through as is.</summary>
    public required Func<string?> Form { get; init; }
    public required Func<string?> Name { get; init; }
    public required Func<bool> Connected { get; init; }
    /// <summary>Sends one frame on the cloud socket; null when the register has no cloud socket.</summary>
    public required Func<string, CancellationToken, Task<bool>>? Send { get; init; }
    public required Action<string> Log { get; init; }
}
