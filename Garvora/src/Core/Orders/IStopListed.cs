namespace Garvora.Core.Orders;

/// <summary>
/// A choice of a dish (variant, add-on, modifier option) that can be put on the stop list:
/// stopped until <see cref="StoppedUntil"/>, or until lifted when no end is set.
/// </summary>
public interface IStopListed
{
    bool Stopped { get; }
    DateTimeOffset? StoppedUntil { get; }
}
