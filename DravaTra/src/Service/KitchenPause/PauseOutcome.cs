namespace DravaTra.Service.KitchenPause;

/// <summary>How a kitchen-pause read or change ended.</summary>
public abstract record PauseOutcome
{
    private PauseOutcome() { }

    /// <summary>The cloud answered with the pause as it stands now.</summary>
    public sealed record Done(PauseState State) : PauseOutcome;

    /// <summary>The cloud refused: the HTTP status and its error code ("forbidden" when the person may not).</summary>
    public sealed record Rejected(int Status, string? Code) : PauseOutcome;

    /// <summary>The cloud could not be reached.</summary>
    public sealed record Unavailable(string Detail) : PauseOutcome;
}
