namespace DravaTra.Service.LastCaller;

/// <summary>How reading the location's call journal ended.</summary>
public abstract record CallerLiveOutcome
{
    private CallerLiveOutcome() { }

    /// <summary>The journal's calls, newest first.</summary>
    public sealed record Done(IReadOnlyList<CallerCall> Calls) : CallerLiveOutcome;

    /// <summary>The location keeps no call journal (no telephony connected).</summary>
    public sealed record NoJournal : CallerLiveOutcome;

    /// <summary>The journal could not be read now.</summary>
    public sealed record Unavailable(string Detail) : CallerLiveOutcome;
}
