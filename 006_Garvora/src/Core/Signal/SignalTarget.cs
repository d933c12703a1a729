namespace Garvora.Core.Signal;

/// <summary>What a signal command is addressed to.</summary>
public abstract record SignalTarget
{
    private SignalTarget() { }

    /// <summary>An order: its id and the action (<c>create</c>, <c>update</c>, ...).</summary>
    public sealed record Order(string OrderId, string Action) : SignalTarget;

    /// <summary>Another record of the location (<c>reservation</c>, <c>folio</c>, ...): its kind, id and the action.</summary>
    public sealed record Entity(string Kind, string EntityId, string Action) : SignalTarget;
}
