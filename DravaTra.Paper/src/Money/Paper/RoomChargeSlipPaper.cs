using System.Globalization;
using Garvora.Core.Support;
using Garvora.Orders.Bill;

namespace DravaTra.Money.Paper;

/// <summary>The room-charge slip: what was put on a hotel room's bill, for the guest to sign.</summary>
public static class RoomChargeSlipPaper
{
    /// <summary>The block switch that turns on printing the slip by itself after payment.</summary>
    public const string AutoBlock = "auto";

    /// <summary>True when the location's document settings turn the automatic print on.</summary>
    public static bool AutoOn(PrintDocApplied ap) => ap.Resolved && ap.Enabled && ap.Block(AutoBlock, false);

    /// <summary>A deterministic job key, so the same paid order prints once per device: "auto:kind:trigger:order:device:platform".</summary>
    public static string AutoOpId(string kind, string trigger, string orderId, string deviceId, string platform) =>
        string.Join(':', "auto", kind, trigger, orderId, deviceId, platform);

    /// <summary>The slip's language: the document's, else the guest's (unless the settings switch guest language off), else the till's; as a base code ("ru").</summary>
    public static string PaperLang(PrintDocApplied? ap, string? docLang, string? guestLang, string locale)
    {
        var guest = ap is null || ap.Block("guestLang", true) ? guestLang : null;
        var lang = new[] { docLang, guest, locale }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? "en";
        return lang.Split('-', '_')[0].ToLowerInvariant();
    }

    public static PrintDocument Build(RoomChargeSlipData d, PrintDocApplied? ap)
    {
        var ru = d.Lang == "ru";
        string M(double v) => v.ToString("N2", CultureInfo.InvariantCulture) + (d.Currency is null ? "" : "\u00A0" + d.Currency);
        var printed = DateTimeOffset.TryParse(d.PrintedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? ShiftPaper.InZone(at, d.TimeZone).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture) : d.PrintedAt;
        var sub = new List<string?> { d.HotelName, (ru ? "Номер " : "Room ") + d.Room, d.Guest,
            d.OrderNumber is null ? null : (ru ? "Заказ #" : "Order #") + d.OrderNumber, printed };
        return new PaperInput
        {
            Title = ru ? "Начисление на номер" : "Room charge",
            Subtitle = string.Join("\n", sub.Where(s => !string.IsNullOrWhiteSpace(s))),
            Items = d.Items.Select(i => new PaperItem(i.Name, M(i.Total), i.Quantity)).ToList(),
            Totals = [new PaperTotal(ru ? "Итого на номер" : "Charged to room", M(d.Amount), Large: true, Bold: true)],
            Footer = ru ? "\nПодпись гостя ____________" : "\nGuest signature ____________",
        }.Build(ap);
    }
}
