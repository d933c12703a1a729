namespace Garvora.Core.Signal;

/// <summary>A kitchen reprint request carried by an order signal; <see cref="N"/> is the reprint's number for that order.</summary>
public sealed record KitchenReprint(int N);
