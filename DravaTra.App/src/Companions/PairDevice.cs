namespace DravaTra.App.Companions;

/// <summary>The login a device request asks for.</summary>
/// <param name="UserCode"><c>null</c> on a poll's pending answer.</param>
public sealed record PairDeviceLogin(string UserCode, string AppId, string Platform,
    IReadOnlyList<string> As, long ExpiresAt, string? Outcome = null, string? Reason = null)
{
    /// <summary>
    /// Overrides the record's generated ToString so the user code never reaches logs: it prints as
    /// "***", or "—" when null on a pending poll answer.
    /// </summary>
    public override string ToString() =>
        $"PairDeviceLogin({AppId}/{Platform}, code={(UserCode == null ? "—" : "***")}, outcome={Outcome ?? "—"})";
}

/// <summary>A request parked on the device, waiting to be decided.</summary>
public sealed record HandoffPair(string PairId, string App, string State, string Name,
    string ConfirmCode, long ExpiresAt, long DecideBy, string? DeviceId, string? Workplace,
    PairDeviceLogin? DeviceLogin);

/// <summary>A phone's question: who can it be, and where next.</summary>
public sealed record HandoffCard
{
    public required string State { get; init; }
    public string AppId { get; init; } = "";
    public string Platform { get; init; } = "";
    public string DeviceName { get; init; } = "";
    /// <summary>
    /// Empty by default, which makes both DeviceAllowed and SelfOk false until the list is set.
    /// </summary>
    public IReadOnlyList<string> As { get; init; } = [];
    public bool SelfAllowed { get; init; } = true;
    public string? SelfBlockedReason { get; init; }
    public IReadOnlyList<string> Locations { get; init; } = [];
    public string? Country { get; init; }
    public string? TargetPage { get; init; }

    /// <summary>Whether the server's switch allows a device to be counted.
    /// <c>null</c> when it didn't say — a server predating the switch.</summary>
    public bool? ServerDeviceAllowed { get; init; }

    /// <summary>Counting on this device is on, somewhere to put it — and the
    /// central isn't in the way.</summary>
    public bool DeviceAllowed =>
        As.Contains("device") is true && ServerDeviceAllowed is not false && Locations.Count > 0;

    /// <summary>
    /// All three must hold. SelfAllowed defaults to true, so a card that lists "self" and carries
    /// no blocked reason is allowed.
    /// </summary>
    public bool SelfOk => SelfAllowed && SelfBlockedReason is null && As.Contains("self");
}

/// <summary>The phone-login path's refusal — carries the server's one-word answer.</summary>
public sealed class PhoneLoginException(string code, int status = 0) : Exception(code)
{
    public string Code { get; } = code;
    /// <summary>
    /// 0 when the caller gave no status.
    /// </summary>
    public int Status { get; } = status;
}
