/*
 * Builds the guest's paper for a location from its print-document settings: settings for a
 * document kind, a printer target, and printer capabilities when they are needed. PrepareAsync
 * chains Applied, PrintDocPaper.Target and WithCapsAsync, and its settings and target are what
 * PrintAsync takes. PrintAsync prints copies either fiscally or through a printer route. Branding,
 * Langs and PayQrAsync supply the receipt's look, its languages and an optional payment QR line.
 * Failures while reading settings or building the QR are logged, and the paper is then printed
 * without them; cancellation is not caught.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using DravaTra.Money;
using DravaTra.Print;
using static Garvora.Orders.Bill.ReceiptLang;

namespace DravaTra.App.Session;

// Бумага гостя по настройкам документа точки: брендинг, шрифт, копии, печать
// (фискальная или по маршруту принтера) и QR оплаты в пречеке.
internal static class PosGuestPaper
{
    /// <summary>
    /// A blank location id gives no branding. Otherwise the appearance JSON of the location view is
    /// parsed, and a missing view passes null to the parser.
    /// </summary>
    public static ReceiptBranding Branding(PosSession s, string locationId) =>
        string.IsNullOrWhiteSpace(locationId)
            ? ReceiptBranding.None
            : ReceiptBrandingParser.ParseAppearance(s.Controller.ViewFor(locationId)?.AppearanceJson);

    /// <summary>
    /// Applies the document settings on top of the location's own branding.
    /// </summary>
    public static ReceiptBranding Branding(PosSession s, string locationId, PrintDocApplied ap) =>
        ap.Branding(Branding(s, locationId));

    public static PrintDocApplied Applied(PosSession s, string kind, string locationId, string? channel = null)
    {
        // A blank location id returns settings-free paper of the same kind without querying
        // PrintDocs.
        if (string.IsNullOrWhiteSpace(locationId)) return PrintDocApplied.None(kind);
        try
        {
            var resolved = s.PrintDocs.Resolve(kind, null, locationId);
            // When no settings resolve for the kind and location, the paper falls back to no
            // settings.
            return resolved is null ? PrintDocApplied.None(kind)
                : PosPrintDocPaper.FromResolved(resolved, s.PrintDocs.File(locationId),
                    channel: channel);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Сбой чтения настроек документа — бумага без настроек, как раньше.
            s.Log.Warn("print-docs", "настройки документа — бумага как раньше", ex);
            return PrintDocApplied.None(kind);
        }
    }

    // Возможности принтера нужны только нефискальной бумаге с особым шрифтом
    // или несколькими копиями.
    public static async Task<PrintDocApplied> WithCapsAsync(
        PosSession s, PrintDocApplied ap, PrinterTarget? target, CancellationToken ct) =>
        !ap.Resolved || target is { Fiscal: true } ||
        (ap.FontSize != "small" && ap.FontFace != "b" && ap.Copies <= 1)
            ? ap
            : ap.WithCaps(await PosBillPrinters.CapsAsync(s, target, ct).ConfigureAwait(false));

    // Настройки документа, адресат печати и возможности его принтера.
    public static async Task<(PrintDocApplied Ap, PrinterTarget? Target)> PrepareAsync(
        PosSession s, string kind, string locationId, string? channel = null,
        bool choiceMade = false, PrinterTarget? choice = null,
        PrinterTarget? devicePrinter = null, CancellationToken ct = default)
    {
        // The order matters here. The target depends on the resolved settings, and the capability
        // check depends on the target, so a fiscal target skips it.
        var ap = Applied(s, kind, locationId, channel);
        var target = PrintDocPaper.Target(ap, choiceMade, choice, devicePrinter);
        ap = await WithCapsAsync(s, ap, target, ct).ConfigureAwait(false);
        return (ap, target);
    }

    // Фискальный адресат — фискальная печать, иначе — по маршруту принтера;
    // каждая копия печатается отдельно.
    public static async Task<PrecheckOutcome> PrintAsync(PosSession s,
        PrintDocApplied ap, string locationId, PrintDocument doc,
        string opId, PrecheckText text, string? intent, PrinterTarget? target,
        CancellationToken ct)
    {
        var printer = s.SlipPrinter;
        if (target is { Fiscal: true })
        {
            // Fiscal texts follow the session locale. A fiscal device is taken from the target.
            var texts = FiscalPrintTexts.Of(s.Locale);
            var kkt = PrintDocPaper.FiscalOf(target);
            // PrintCopiesAsync calls the lambda with an id based on opId. The fiscal flag is true
            // only when the settings carry a fiscal section.
            return await PrintDocPaper.PrintCopiesAsync(ap, opId, id =>
                printer.PrintFiscalAsync(locationId, doc, id, ap.Kind,
                    ap.Fiscal is not null, kkt, text, texts, ct)
            ).ConfigureAwait(false);
        }
        // The route is resolved once, before any copy prints, so every copy goes through the same
        // route.
        var route = await PosBillPrinters.RouteAsync(s, target, ct).ConfigureAwait(false);
        return await PrintDocPaper.PrintCopiesAsync(ap, opId,
            id => printer.PrintAsync(locationId, doc, id, text, ct, intent, route)
        ).ConfigureAwait(false);
    }

    // Языки бумаги гостя с учетом настроек документа.
    public static Langs Langs(PosSession s, OrderSummary order, PrintDocApplied ap) =>
        PosPrintDocPaper.Langs(ap, PosBillLangs.For(s, order),
            ReceiptLang.GuestPrimary(s.Location(order.LocationId)), s.Locale,
            PosBillLangs.Guest(s, order),
            s.Controller.ViewFor(order.LocationId)?.ReceiptSecondLanguage);

    // Канал заказа — по типу заказа/источнику.
    public static string? Channel(OrderSummary? o) =>
        o is null ? null : ReceiptBrandingParser.ChannelOf(o.OrderType, o.Source);

    // Быстрые кнопки чаевых кассы: проценты из настроек точки, пусто — пустой список.
    public static IReadOnlyList<double> TipPresets(PosSession s, string locationId)
    {
        // A missing location, a null list or an empty list all give an empty array.
        var presets = s.Location(locationId)?.TipPresets;
        if (presets is not { Count: > 0 }) return Array.Empty<double>();
        var list = new List<double>();
        // The result is a new list of converted values, not the location's own collection.
        list.AddRange(presets.Select(x => (double)x));
        return list;
    }

    // Платежный QR в пречеке — только если у точки есть провайдеры онлайн-оплаты;
    // их наличие кэшируется на 5 минут.
    private static readonly ConcurrentDictionary<string, (DateTime Recorded, bool CardEcom)> Providers = new(StringComparer.Ordinal);
    /// <summary>
    /// Cached entries older than this are fetched again.
    /// </summary>
    private static readonly TimeSpan ProvidersTtl = TimeSpan.FromMinutes(5);

    public static async Task<PayQrLine?> PayQrAsync(
        PosSession s, OrderSummary order, ReceiptBranding branding, Langs langs)
    {
        // Both cheap checks come before any network call. With the QR disabled in branding, or
        // with the device offline, no QR is printed.
        if (!branding.QrOnPrecheck || !s.Network.IsOnline()) return null;
        var loc = s.Location(order.LocationId);
        if (loc is null) return null;
        try
        {
            // Entries are keyed by location id and shared across sessions. An entry recorded 6
            // minutes ago is older than the 5-minute TTL and is refreshed, while one from 3
            // minutes ago is reused.
            if (!Providers.TryGetValue(loc.Id, out var known) ||
                DateTime.UtcNow - known.Recorded > ProvidersTtl)
            {
                var enabled = loc.OnlinePaymentEnabled;
                var statuses = await s.Controller.PaymentStatusesAsync(loc.Id, s.Life);
                // The QR is possible when at least one online-payment provider comes out of the
                // enabled flag and the statuses.
                var cardEcom = QrPayFlow.Providers(enabled, statuses).Count > 0;
                known = (DateTime.UtcNow, cardEcom);
                Providers[loc.Id] = known;
            }
            // A negative result is cached as well. A location without providers therefore skips
            // the link request for up to 5 minutes.
            if (!known.CardEcom) return null;
            var link = await s.Controller.QrPayLinkAsync(order, s.Locale, s.Life, true);
            // A missing link or an empty URL means no QR line. Otherwise the caption follows the
            // paper's languages.
            return link?.Url is { Length: > 0 } u
                ? new PayQrLine(u, GuestPaper.PayQrCaption(langs))
                : null;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation, including a failed network call, prints the
            // precheck without a QR.
            s.Log.Warn("bill", "QR оплаты в пречеке — печать без QR", ex);
            return null;
        }
    }
}
