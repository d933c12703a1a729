namespace DravaTra.Design.Model;

/// <summary>
/// Who edits a design and when: the platform, the device and its name, its form factor (<c>phone</c>, <c>touch</c>,
/// <c>desktop</c>) and the time the edit began (ISO text).
/// </summary>
public sealed record PosDesignContext
{
    public string Platform { get; init; } = "windows";
    public string? DeviceId { get; init; }
    public string DeviceName { get; init; } = "";
    public string? FormFactor { get; init; }
    public string Now { get; init; } = "";
}
