using System.Runtime.CompilerServices;
using DravaTra.Controller;

namespace DravaTra.Service.LastCaller;

/// <summary>
/// The ticket started from a call, one per taking screen: the call and location, and the order once the ticket became one.
/// The screen reports the call's outcome (the order) when the ticket is sent, and drops the link when the ticket changes.
/// </summary>
public sealed class CallerLinks
{
    /// <summary>A call linked to the ticket; <see cref="OrderId"/> is null until the ticket is an order.</summary>
    public sealed record Link(string CallId, string LocationId, string? OrderId);

    private static readonly ConditionalWeakTable<PosOrderController, CallerLinks> ByController = new();
    private readonly Func<string?> _orderId;
    private readonly object _gate = new();
    private Link? _link;

    private CallerLinks(Func<string?> orderId) => _orderId = orderId;

    /// <summary>The links of this controller's ticket (the same object on every call).</summary>
    public static CallerLinks Of(PosOrderController ctl) =>
        ByController.GetValue(ctl, c => new CallerLinks(() => c.Taking.Value.TargetOrder?.OrderId));

    /// <summary>The link, with the order filled in once the ticket has one; null when no call is linked.</summary>
    public Link? Current
    {
        get
        {
            lock (_gate)
            {
                if (_link is { OrderId: null } l && _orderId() is { Length: > 0 } id) _link = l with { OrderId = id };
                return _link;
            }
        }
    }

    /// <summary>Links the call to the (new) ticket.</summary>
    public void Start(string callId, string locationId)
    {
        lock (_gate) _link = new Link(callId, locationId, null);
    }

    public void Clear()
    {
        lock (_gate) _link = null;
    }

    /// <summary>Drops the link only if it is still <paramref name="link"/> (a newer one stays).</summary>
    public void ClearIf(Link link)
    {
        lock (_gate)
            if (_link is { } l && l.CallId == link.CallId && l.LocationId == link.LocationId) _link = null;
    }
}
