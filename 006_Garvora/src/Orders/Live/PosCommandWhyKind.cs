namespace Garvora.Orders.Live;

/// <summary>Why a register command is unavailable right now.</summary>
public enum PosCommandWhyKind
{
    /// <summary>The command is available.</summary>
    None,
    /// <summary>No cash shift is open.</summary>
    ShiftClosed,
    /// <summary>The order is blocked by a pending write-off.</summary>
    WriteoffBlocked,
    /// <summary>No QR payment provider is set up for the location.</summary>
    NoQrProviders,
}
