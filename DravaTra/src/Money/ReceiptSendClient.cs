using System.Net.Http;
using System.Text.Json.Nodes;
using Garvora.Orders.Data;

namespace DravaTra.Money;

/// <summary>Sends an electronic copy of a recorded receipt through the money API (<c>POST receipts/send</c>).</summary>
public sealed class ReceiptSendClient(MoneyPost post)
{
    public const string Path = "receipts/send";

    /// <summary>
    /// Sends receipt <paramref name="receiptId"/> to <paramref name="to"/> (null for a link). The same
    /// <paramref name="opId"/> makes a retry idempotent. Throws <see cref="ReceiptSendFailure"/> when
    /// the server refuses or cannot be reached.
    /// </summary>
    public async Task<ReceiptSendResult> SendAsync(string? locationId, string receiptId, ReceiptSendChannel channel,
        string? to, string locale, string? opId, bool smsAllowed, CancellationToken ct)
    {
        var body = new JsonObject
        {
            ["locationId"] = locationId,
            ["receiptId"] = receiptId,
            ["channel"] = channel switch { ReceiptSendChannel.Email => "email", ReceiptSendChannel.Sms => "sms", _ => "link" },
            ["locale"] = locale,
            ["sms"] = smsAllowed,
        };
        if (to is not null) body["to"] = to;
        if (opId is not null) body["opId"] = opId;
        JsonNode? reply;
        try
        {
            reply = await post.PostAsync(Path, body, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e)
        {
            throw new ReceiptSendFailure(ErrorOf(e.Status, e.ErrorCode), e.Message, e);
        }
        catch (HttpRequestException e)
        {
            throw new ReceiptSendFailure(ReceiptSendError.Unavailable, e.Message, e);
        }
        if (reply?["delivered"] is JsonValue d && d.TryGetValue<bool>(out var delivered) && !delivered)
            throw new ReceiptSendFailure(ReceiptSendError.NotDelivered);
        var sent = reply?["sent"] is JsonValue s && s.TryGetValue<int>(out var n) ? n : 1;
        return new ReceiptSendResult(sent, reply?["toMasked"]?.GetValue<string>(), reply?["link"]?.GetValue<string>());
    }

    /// <summary>The failure reason for an error reply.</summary>
    public static ReceiptSendError ErrorOf(int status, string? code) => code switch
    {
        "invalid_contact" or "invalid_email" or "invalid_phone" => ReceiptSendError.InvalidContact,
        "limit" or "rate_limited" or "too_many" => ReceiptSendError.LimitReached,
        "not_found" => ReceiptSendError.NotFound,
        "no_link" => ReceiptSendError.LinkUnavailable,
        _ => status switch
        {
            404 => ReceiptSendError.NotFound,
            429 => ReceiptSendError.LimitReached,
            400 or 422 => ReceiptSendError.InvalidContact,
            >= 500 or 0 => ReceiptSendError.Unavailable,
            _ => ReceiptSendError.NotDelivered,
        },
    };
}
