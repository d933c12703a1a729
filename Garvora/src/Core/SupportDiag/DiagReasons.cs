/*
 * Turns a delivery status or a bare code into a reason kind. The text after the first colon is
 * matched against known spellings, ignoring case. Only when no spelling matches does the HTTP
 * status decide, taken from the argument or from an embedded http_NNN code.
 */
namespace Garvora.Core.SupportDiag;

/// <summary>Разбор статусов отправки («sent», «failed:код», «unavailable:код») и кодов сервера по видам причин.</summary>
public static class DiagReasons
{
    /// <summary>Код из статуса: часть после «failed:»/«unavailable:», сам код — как есть; null для «sent» и пустого.</summary>
    public static string? CodeOf(string? status)
    {
        if (string.IsNullOrEmpty(status) || status == "sent") return null;
        var colon = status.IndexOf(':');
        // Without a colon the whole status is the code, so a bare code such as timeout passes
        // through; failed: with nothing after it gives null.
        var code = colon >= 0 ? status[(colon + 1)..] : status;
        return code.Length == 0 ? null : code;
    }

    /// <summary>Вид причины по статусу или коду; HTTP-статус решает, когда код ничего не говорит.</summary>
    public static DiagReasonKind Classify(string? statusOrCode, int httpStatus = 0)
    {
        // A null, empty or sent status becomes the empty string, which matches no spelling and
        // falls through to the HTTP status.
        var code = CodeOf(statusOrCode)?.ToLowerInvariant() ?? "";
        // Example: failed:http_503 with httpStatus 0 sets httpStatus to 503 and clears the code,
        // giving ServiceDisabled; a non-zero httpStatus argument wins over the embedded number.
        if (code.StartsWith("http_", StringComparison.Ordinal) && int.TryParse(code[5..], out var embedded))
        {
            if (httpStatus == 0) httpStatus = embedded;
            code = "";
        }
        // Some groupings are not obvious: not_found counts as Expired, and declined counts as
        // Cancelled.
        var byCode = code switch
        {
            "no_bridge" or "need_bridge" => DiagReasonKind.NeedBridge,
            "bridge_unreachable" or "bridge_outdated" or "bridge_error" or "bridge_auth"
                => DiagReasonKind.BridgeHttpIssue,
            "network" or "timeout" or "offline" or "dns" or "connect" or "connection_refused" => DiagReasonKind.Network,
            "unauthorized" or "forbidden" or "not_signed_in" => DiagReasonKind.Unauthorized,
            "rate_limited" or "too_many_requests" => DiagReasonKind.RateLimited,
            "wrong_region" => DiagReasonKind.WrongRegion,
            "disabled" or "service_disabled" => DiagReasonKind.ServiceDisabled,
            "too_large" or "payload_too_large" => DiagReasonKind.TooLarge,
            "expired" or "not_found" => DiagReasonKind.Expired,
            "cancelled" or "canceled" or "declined" => DiagReasonKind.Cancelled,
            "server_error" => DiagReasonKind.ServerIssue,
            "bad_request" or "invalid" or "server_reply" => DiagReasonKind.ServerReply,
            _ => DiagReasonKind.Unknown,
        };
        if (byCode != DiagReasonKind.Unknown) return byCode;
        // Arm order matters: 503 is caught before the general >= 500 arm, and the listed 4xx codes
        // before >= 400; 0 or anything below 400 gives Unknown.
        return httpStatus switch
        {
            401 or 403 => DiagReasonKind.Unauthorized,
            404 or 410 => DiagReasonKind.Expired,
            413 => DiagReasonKind.TooLarge,
            421 => DiagReasonKind.WrongRegion,
            429 => DiagReasonKind.RateLimited,
            503 => DiagReasonKind.ServiceDisabled,
            >= 500 => DiagReasonKind.ServerIssue,
            >= 400 => DiagReasonKind.ServerReply,
            _ => DiagReasonKind.Unknown,
        };
    }
}
