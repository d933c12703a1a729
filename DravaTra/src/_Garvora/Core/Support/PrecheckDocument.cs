using Garvora.Orders.Bill;
using DravaTra.Money;

namespace Garvora.Core.Support;

/// <summary>
/// Бумажный пречек (счёт гостю до оплаты): логотип, заголовок, заказ, стол и время, строки с выбором,
/// суммы и итог, под ними штрихкод счёта, чтобы отсканировать его обратно на кассе.
/// </summary>
public static class PrecheckDocument
{
    /// <summary>
    /// Строки пречека. <paramref name="text"/> — подписи на языке (или языках) бумаги, <paramref name="time"/> —
    /// время, как его печатать; <paramref name="branding"/> — логотип и крупный итог точки (null — без брендинга);
    /// <paramref name="billCode"/> — штрихкод счёта (null — без него). Нулевые суммы (скидка, сборы, чаевые)
    /// не печатаются, подытог — только когда итог от него отличается.
    /// </summary>
    public static PrintDocument Build(BillData bill, PrecheckText text, string time, ReceiptBranding? branding,
        BillCodeLine? billCode)
    {
        var lines = new List<PrintLine>();
        if (!string.IsNullOrEmpty(branding?.LogoPng))
            lines.Add(new PrintLine { Type = "image", Image = branding.LogoPng, Align = "center" });
        lines.Add(new PrintLine { Type = "text", Text = text.Title, Align = "center", Bold = true, Size = 2 });
        if (!string.IsNullOrWhiteSpace(bill.OrderNumber)) lines.Add(Cols(text.OrderLabel, bill.OrderNumber));
        if (!string.IsNullOrWhiteSpace(bill.TableName)) lines.Add(Cols(text.TableLabel, bill.TableName));
        lines.Add(Cols(text.DateLabel, time));
        lines.Add(new PrintLine { Type = "rule" });
        foreach (var l in bill.Lines)
        {
            var qty = l.Qty == 1 ? "" : Math.Round(l.Qty, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + " × ";
            lines.Add(Cols(qty + l.Name, Money(l.Amount, bill.Currency)));
            lines.AddRange(l.Options.Where(o => !string.IsNullOrWhiteSpace(o))
                .Select(o => new PrintLine { Type = "text", Text = "  + " + o }));
        }
        lines.Add(new PrintLine { Type = "rule" });
        if (Math.Abs(bill.Total - bill.Subtotal) >= 0.005) lines.Add(Cols(text.Subtotal, Money(bill.Subtotal, bill.Currency)));
        foreach (var (label, amount) in new[]
                 {
                     (text.Discount, -Math.Abs(bill.Discount)), (text.ServiceFee, bill.ServiceFee),
                     (text.DeliveryFee, bill.DeliveryFee), (text.PackagingFee, bill.PackagingFee), (text.Tip, bill.Tip),
                 })
            if (Math.Abs(amount) >= 0.005) lines.Add(Cols(label, Money(amount, bill.Currency)));
        lines.Add(Cols(text.Total, Money(bill.Total, bill.Currency)) with
        {
            Bold = true, Size = branding?.BigTotal == true ? 2 : null,
        });
        if (billCode is not null)
        {
            lines.Add(new PrintLine { Type = "feed", Count = 1 });
            lines.Add(new PrintLine { Type = "barcode", Code = billCode.Code, Symbology = "code128", Align = "center" });
            if (!string.IsNullOrWhiteSpace(billCode.Caption))
                lines.Add(new PrintLine { Type = "text", Text = billCode.Caption, Align = "center" });
        }
        return new PrintDocument(lines);
    }

    internal static PrintLine Cols(string left, string right) => new() { Type = "cols", Left = left, Right = right };

    internal static string Money(double amount, string currency) => BillMoney.Format(amount, currency);
}
