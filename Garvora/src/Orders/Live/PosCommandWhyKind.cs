namespace Garvora.Orders.Live;

/// <summary>Why a register command is unavailable right now.</summary>
public enum PosCommandWhyKind
{
    /// <summary>The command is available.</summary>
    None,
    /// <summary>No cash shift is open.</summary>
    ShiftClosed,
    /// <summary>A write-off while an order is open on the ticket.</summary>
    WriteoffBlocked,
    /// <summary>A write-off with no lines on the ticket to write off.</summary>
    WriteoffEmpty,
    /// <summary>No QR payment provider is set up for the location.</summary>
    NoQrProviders,
}
