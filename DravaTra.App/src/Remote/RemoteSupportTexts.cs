/*
 * Turns remote-session values into display strings. Operator and requester labels fall back to an
 * unknown label. End reasons and failure codes map to fixed messages, with a catch-all for
 * anything unmatched. Now returns UTC Unix milliseconds, the unit that the countdown and extend
 * checks subtract from expiry times.
 */
using System;
using Garvora.RemoteSession;
using Garvora.UI.Strings;

namespace DravaTra.App.Remote;

// Pure text helpers for the remote-support views.
public static class RemoteSupportTexts
{
    public static string OperatorLabel(RemoteUiState.Hosting s)
    {
        // A blank or whitespace operator name shows the unknown label.
        var who = string.IsNullOrWhiteSpace(s.Operator) ? RemoteSupportStrings.SupportOperatorUnknown : s.Operator;
        // A "garvora" operator gets the branded label and never the firm suffix.
        if (s.OperatorKind == "garvora") return RemoteSupportStrings.SupportOperatorGarvora(who);
        return string.IsNullOrWhiteSpace(s.Firm) ? who : $"{who} · {s.Firm}";
    }

    public static string RequesterLabel(Garvora.RemoteSession.Coordinator.IncomingRequest r)
    {
        var who = r.OperatorName;
        // A "garvora" requester gets the branded label even without a name.
        if (r.OperatorKind == "garvora")
            return RemoteSupportStrings.SupportOperatorGarvora(string.IsNullOrWhiteSpace(who) ? RemoteSupportStrings.SupportOperatorUnknown : who);
        if (!string.IsNullOrWhiteSpace(who))
            return string.IsNullOrWhiteSpace(r.OperatorFirm) ? who : $"{who} · {r.OperatorFirm}";
        // A requester with no name shows the colleague label for the "account" kind and the
        // unknown label for any other kind.
        return r.OperatorKind == "account" ? RemoteSupportStrings.RequestColleague : RemoteSupportStrings.SupportOperatorUnknown;
    }

    public static string EndText(string reason) => reason switch
    {
        "offer_expired" => RemoteSupportStrings.SupportEndOfferExpired,
        "client_cancel" => RemoteSupportStrings.SupportEndClientCancel,
        "operator_end" => RemoteSupportStrings.SupportEndOperator,
        "expired" => RemoteSupportStrings.SupportEndExpired,
        "revoked" => RemoteSupportStrings.SupportEndRevoked,
        _ => RemoteSupportStrings.SupportEndOther
    };

    public static string FailText(string code) => code switch
    {
        "remote_busy" => RemoteSupportStrings.SupportFailBusy,
        "unauthorized" => RemoteSupportStrings.SupportFailSignin,
        "network" => RemoteSupportStrings.SupportFailNetwork,
        "request_gone" => RemoteSupportStrings.SupportFailRequestGone,
        _ => RemoteSupportStrings.SupportFailOther
    };

    /// <summary>
    /// Any scope other than "manage", null included, shows the read label.
    /// </summary>
    public static string Scope(string scope) => scope == "manage" ? RemoteSupportStrings.SupportScopeManage : RemoteSupportStrings.SupportScopeRead;

    public static string Mmss(long ms)
    {
        // Negative values clamp to zero, and partial seconds round up. For example, 61001 ms
        // becomes 62 s and shows "1:02", 1 ms shows "0:01", and minutes are not capped, so 3600000
        // ms shows "60:00".
        var sec = (Math.Max(0, ms) + 999) / 1000;
        return $"{sec / 60}:{sec % 60:00}";
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    /// <summary>
    /// Extending is offered only when CanExtend is set and less than 600,000 ms (ten minutes)
    /// remain; an expiry already passed also qualifies, since the difference is negative.
    /// </summary>
    public static bool ShowExtend(RemoteUiState.Hosting s, long now) => s.CanExtend && s.ExpiresAt - now < 600_000;
}
