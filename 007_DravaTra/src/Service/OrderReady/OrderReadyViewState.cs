namespace DravaTra.Service.OrderReady;

/// <summary>
/// What the order-ready dialog shows: the number typed, the queue board (null until read), the error for that number,
/// the order being marked ready, and the actions (<see cref="Send"/> gives the number to call for the text typed).
/// </summary>
public sealed record OrderReadyViewState(string Number, PosQueueBoard? Board, bool BoardLoading, string? Error, string? Pending,
    Func<string, string> Send, Action Close);
