namespace Garvora.Auth.Social;

/// <summary>What kind of start this is, for the startup timing log.</summary>
public enum PosStartKind
{
    /// <summary>Nothing of an earlier run is on this computer.</summary>
    First,
    /// <summary>The first start since the computer started: disk caches are cold.</summary>
    AfterBoot,
    /// <summary>Started again within <see cref="PosStartKinds.RestartWithin"/> of the last run.</summary>
    Restart,
    /// <summary>An earlier run of the same boot, longer ago.</summary>
    Warm,
}

/// <summary>Sorts a start by the traces of the last run and the time since the computer started.</summary>
public static class PosStartKinds
{
    public static readonly TimeSpan RestartWithin = TimeSpan.FromMinutes(5);

    /// <param name="returning">Files of an earlier run exist.</param>
    /// <param name="sinceLastRun">Time since the last run wrote its log; null when unknown.</param>
    /// <param name="sinceBoot">Time since the computer started.</param>
    public static PosStartKind Classify(bool returning, TimeSpan? sinceLastRun, TimeSpan sinceBoot) =>
        !returning ? PosStartKind.First
        : sinceLastRun is not { } last || last >= sinceBoot ? PosStartKind.AfterBoot
        : last <= RestartWithin ? PosStartKind.Restart
        : PosStartKind.Warm;

    /// <summary>The kind as the log writes it.</summary>
    public static string Name(PosStartKind kind) => kind switch
    {
        PosStartKind.First => "first",
        PosStartKind.AfterBoot => "boot",
        PosStartKind.Restart => "restart",
        _ => "warm",
    };
}
