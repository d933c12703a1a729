namespace DravaTra.Bridge;

/// <summary>The bridge install's progress for the screen: step, download percent, why it failed and the location it pairs to.</summary>
public sealed record BridgeInstallState(BridgeInstallStep Step, int? Percent, BridgeInstallFailure Failure = BridgeInstallFailure.Install,
    string? LocationName = null)
{
    public static BridgeInstallState Idle { get; } = new(BridgeInstallStep.Offer, null);

    /// <summary>True while an install runs (not idle, not finished, not failed).</summary>
    public bool Busy => this != Idle && Step is not (BridgeInstallStep.Offer or BridgeInstallStep.Done
        or BridgeInstallStep.Finish or BridgeInstallStep.Failed or BridgeInstallStep.NeedOwner);
}
