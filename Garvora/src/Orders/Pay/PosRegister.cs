namespace Garvora.Orders.Pay;

/// <summary>The register's identity stamped on order actions: the device id and the register's name.</summary>
public sealed record PosRegisterId(string DeviceId, string? DeviceName);

/// <summary>Naming of the register (the cash desk) this device is.</summary>
public static class PosRegister
{
    /// <summary>The longest register name kept.</summary>
    public const int MaxName = 64;

    /// <summary>A register name as stored: control characters dropped, spaces collapsed, cut to <see cref="MaxName"/>; null when nothing is left.</summary>
    public static string? CleanName(string? raw)
    {
        if (raw is null) return null;
        var parts = new string(raw.Select(c => char.IsControl(c) ? ' ' : c).ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var name = string.Join(' ', parts);
        if (name.Length > MaxName) name = name[..MaxName].TrimEnd();
        return name.Length == 0 ? null : name;
    }

    /// <summary>The identity of this device's register under its (cleaned) name.</summary>
    public static PosRegisterId Of(string deviceId, string? name) => new(deviceId, CleanName(name));
}
