namespace Garvora.Core.Signal;

/// <summary>What a signal command is addressed to.</summary>
public abstract record SignalTarget
{
    private SignalTarget() { }

    /// <summary>
    /// An order: its id, the action (<c>create</c>, <c>update</c>, ...) and, when the sender knows it, the folder its
    /// file lives in (<c>users/{owner}/locations/{location}/orders</c>).
    /// </summary>
    public sealed record Order(string OrderId, string Action, string? DomainFolder = null) : SignalTarget;

    /// <summary>Another record of the location (<c>reservation</c>, <c>folio</c>, ...): its kind, id and the action.</summary>
    public sealed record Entity(string Kind, string EntityId, string Action) : SignalTarget;
}
