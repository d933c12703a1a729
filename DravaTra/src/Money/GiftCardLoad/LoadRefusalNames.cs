namespace DravaTra.Money.GiftCardLoad;

/// <summary>The texts of a gift card read or load the server refused, by its reason or failure code.</summary>
public static class LoadRefusalNames
{
    /// <summary>The text of a refusal reason; the general refusal for an unknown one.</summary>
    public static string Message(string? reason, string wire, string posControl, string fiscalAsk, string fiscalOff,
        string refused, string refusedDaily, string limit, string last4Mismatch, string unsupported) => reason switch
    {
        "wire" or "network" => wire,
        "pos_control" => posControl,
        "fiscal_ask" => fiscalAsk,
        "fiscal_off" => fiscalOff,
        "daily" or "daily_limit" => refusedDaily,
        "limit" or "over_limit" or "max_balance" => limit,
        "last4" or "last4_mismatch" => last4Mismatch,
        "unsupported" => unsupported,
        _ => refused,
    };

    /// <summary>The text of a failed read: offline, no session, or the general failure.</summary>
    public static string FailureMessage(string? failure, PosGiftCardLoadTexts t) => failure switch
    {
        "offline" or "network" => t.ErrOffline,
        "session" or "no_session" => t.NoSession,
        _ => PosGiftCardLoad.ErrorText(t, failure, false),
    };
}
