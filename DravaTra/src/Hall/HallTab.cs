namespace DravaTra.Hall;

/// <summary>The tabs of the hall panel: the floor scheme, reservations and guest calls.</summary>
public static class HallTab
{
    public const string Scheme = "scheme";
    public const string Reservations = "reservations";
    public const string Calls = "calls";
}
