using System.Text.Json.Nodes;
using Garvora.Orders.Data;
using Garvora.Orders.Pay;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>
    /// Pays a bill through the money API (<c>orders/pay</c>). <paramref name="progress"/> hears Sending, then Done or
    /// Failed. <paramref name="paid"/> runs once the server has booked the payment; after that the order list is read
    /// again and a ticket holding the order starts over. <paramref name="refused"/> gets the reason when the server
    /// refuses the payment or there is no connection. Any other failure is thrown.
    /// </summary>
    public async Task PayOrderAsync(PosPayRequest request, Action<PaymentProgress>? progress, Action paid, Action<string> refused,
        CancellationToken ct)
    {
        void Refuse(string why)
        {
            progress?.Invoke(new PaymentProgress.Failed(why));
            refused(why);
        }
        if (!Online) { Refuse(Words.Offline(_locale)); return; }
        progress?.Invoke(new PaymentProgress.Sending());
        var o = request.Order;
        var x = request.Extras;
        var body = new JsonObject
        {
            ["orderId"] = o.OrderId, ["locationId"] = o.LocationId, ["method"] = request.Method, ["amount"] = Math.Round(request.Amount, 2),
            ["currency"] = QrPayCurrency(o), ["tip"] = request.Tip ?? 0, ["cashReceived"] = request.CashReceived, ["shiftId"] = request.ShiftId,
            ["cashierSub"] = request.CashierSub ?? Actor().Sub, ["card"] = request.Card?.DeepClone(), ["split"] = request.Split?.DeepClone(),
            ["actor"] = ActorJson(), ["audit"] = AuditJson(request.Audit), ["giftCards"] = request.GiftCards?.DeepClone(),
            ["corporate"] = request.Corporate?.DeepClone(), ["stationId"] = _services.StationId,
            ["extras"] = x is null ? null : new JsonObject
            {
                ["tenderId"] = x.Custom?.Id, ["donation"] = x.Donation > 0 ? x.Donation : null, ["fund"] = x.Fund,
                ["fx"] = x.Fx is { } fx ? new JsonObject { ["code"] = fx.Code, ["rate"] = fx.Rate, ["received"] = fx.Received } : null,
            },
            ["clientPaymentId"] = Uuid7.Generate(NowMs()),
        };
        JsonObject reply;
        try { reply = await CallAsync("orders/pay", body, ct).ConfigureAwait(false); }
        catch (StaffApiException e) when (e.Status is >= 400 and < 500) { Refuse(e.ErrorCode ?? e.Message); return; }
        if (Str(reply["error"]) is { Length: > 0 } code) { Refuse(Str(reply["reason"]) ?? code); return; }
        var fiscal = reply["fiscal"] as JsonObject;
        progress?.Invoke(new PaymentProgress.Done(request.Amount, request.Method, request.Tip ?? 0, reply["receiptId"] is JsonValue,
            Str(fiscal?["text"]), DravaTra.Catalog.ViewJson.Bool(fiscal?["ok"])));
        paid();
        await PayLinkPaidAsync(o.OrderId).ConfigureAwait(false);
    }
}
