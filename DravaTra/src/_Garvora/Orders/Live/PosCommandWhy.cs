using DravaTra.Catalog;

namespace Garvora.Orders.Live;

/// <summary>Why a command of the taking screen is off, from the screen's facts.</summary>
public static class PosCommandWhy
{
    private static readonly HashSet<string> NeedShift = new(StringComparer.Ordinal)
    {
        "pay", "payButton", "payCash", "payCard", "fastCheckout", "xReport", "closeCashShift",
        "cashIn", "cashOut", "cashDrop", "cashDrawerOpen",
    };

    /// <summary>
    /// The reason: QR pay without a QR provider at the location, a write-off while an order is open or with no lines, a
    /// till command while no shift is open; <see cref="PosCommandWhyKind.None"/> when the facts name none.
    /// </summary>
    public static PosCommandWhyKind Of(string commandId, PosCommandContext ctx) => commandId switch
    {
        "qrPay" when ctx.Has("qr.providers") && !ctx.Flag("qr.providers") => PosCommandWhyKind.NoQrProviders,
        "posWriteoff" when ctx.HasOrder => PosCommandWhyKind.WriteoffBlocked,
        "posWriteoff" when !ctx.HasLines => PosCommandWhyKind.WriteoffEmpty,
        _ when NeedShift.Contains(commandId) && !ctx.ShiftOpen => PosCommandWhyKind.ShiftClosed,
        _ => PosCommandWhyKind.None,
    };
}
