namespace DravaTra.Service.AdScreen;

/// <summary>How sending ad-screen changes ended.</summary>
public abstract record AdOpsOutcome
{
    private AdOpsOutcome() { }

    public sealed record Done : AdOpsOutcome;

    /// <summary>The cloud refused: the HTTP status and its error code ("forbidden" when the person may only look).</summary>
    public sealed record Rejected(int Status, string? Code) : AdOpsOutcome;

    /// <summary>The cloud could not be reached.</summary>
    public sealed record Unavailable(string Detail) : AdOpsOutcome;
}
