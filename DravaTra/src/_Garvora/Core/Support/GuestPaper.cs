using Garvora.Orders.Bill;
using DravaTra.Money;

namespace Garvora.Core.Support;

/// <summary>
/// Пречек гостю по настройкам документа точки: основа <see cref="PrecheckDocument"/> плюс подсказка
/// чаевых, QR оплаты, строки брендинга для канала заказа, пометка «не фискальный» и код подвала.
/// </summary>
public static class GuestPaper
{
    /// <summary>Подписи пречека по языку бумаги: QR оплаты и подсказка чаевых.</summary>
    private static (string PayQr, string Tips) Words(string lang) =>
        (lang ?? "").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => ("Отсканируйте, чтобы оплатить", "Чаевые на ваш выбор"),
            "ka" => ("დაასკანერეთ გადასახდელად", "თიპი თქვენი არჩევით"),
            _ => ("Scan to pay", "Suggested tip"),
        };

    /// <summary>Подпись под QR оплаты на языках бумаги («Отсканируйте… / Scan to pay»).</summary>
    public static string PayQrCaption(ReceiptLang.Langs langs) =>
        ReceiptLang.DualBlock(Words(langs.Primary).PayQr, langs.Second is { } s ? Words(s).PayQr : null)!;

    /// <summary>
    /// Пречек гостя. Блоки документа (<paramref name="ap"/>): <c>logo</c>, <c>tips</c>, <c>payQr</c>,
    /// <c>footer</c> — по умолчанию печатаются. Чаевые по процентам <paramref name="tipPresets"/> считаются от
    /// подытога; <paramref name="notFiscal"/> — напечатать пометку «не является фискальным документом».
    /// Код подвала — документа, иначе брендинга, с подставленными номером заказа, итогом, точкой и временем.
    /// </summary>
    public static PrintDocument Precheck(BillData bill, PrecheckText text, string time, ReceiptBranding branding,
        string? channel, ReceiptLang.Langs langs, BillCodeLine? billCode, string locationId,
        IReadOnlyList<double>? tipPresets = null, PayQrLine? payQr = null, bool notFiscal = false,
        PrintDocApplied? ap = null)
    {
        bool On(string block) => ap?.Block(block, true) ?? true;
        var shown = On("logo") ? branding : branding with { LogoPng = null };
        var lines = PrecheckDocument.Build(bill, text, time, shown, billCode).Lines.ToList();
        var tips = (tipPresets ?? []).Where(p => p > 0).Distinct().ToList();
        if (tips.Count > 0 && On("tips"))
        {
            lines.Add(new PrintLine { Type = "feed", Count = 1 });
            lines.Add(new PrintLine
            {
                Type = "text", Align = "center",
                Text = ReceiptLang.DualBlock(Words(langs.Primary).Tips, langs.Second is { } s ? Words(s).Tips : null),
            });
            foreach (var p in tips)
            {
                var tip = (double)Math.Round((decimal)bill.Subtotal * (decimal)p / 100m, 2, MidpointRounding.AwayFromZero);
                lines.Add(PrecheckDocument.Cols(p.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%",
                    PrecheckDocument.Money(tip, bill.Currency)));
            }
        }
        if (payQr is not null && On("payQr"))
        {
            lines.Add(new PrintLine { Type = "feed", Count = 1 });
            lines.Add(new PrintLine { Type = "qr", Code = payQr.Url, Align = "center" });
            lines.Add(new PrintLine { Type = "text", Text = payQr.Caption, Align = "center" });
        }
        if (On("footer"))
            lines.AddRange(branding.LinesFor(channel).Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => new PrintLine { Type = "text", Text = l, Align = "center" }));
        if (notFiscal && !string.IsNullOrWhiteSpace(text.PaperNotFiscal))
            lines.Add(new PrintLine { Type = "text", Text = text.PaperNotFiscal, Align = "center" });
        var code = ReceiptFooterCodes.Expand(ap is null ? branding.FooterCode : ap.FooterCode(branding.FooterCode), "original",
            new ReceiptFooterCodeVars(bill.OrderNumber, null, bill.Total, null, locationId, null, time), null);
        if (code is { Length: > 0 }) lines.Add(new PrintLine { Type = "qr", Code = code, Align = "center" });
        return new PrintDocument(lines);
    }
}
