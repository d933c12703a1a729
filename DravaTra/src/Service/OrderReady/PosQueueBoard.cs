namespace DravaTra.Service.OrderReady;

/// <summary>The location's queue board (the screen that calls ready orders): whether it is on, and whether delivery orders are called too.</summary>
public sealed record PosQueueBoard(bool Enabled, bool IncludeDelivery);
