namespace DravaTra.Hall.Waitlist;

/// <summary>Reads the queue's ISO times.</summary>
public static class WaitlistCodec
{
    public static long? Ms(string? iso) => HallLogic.ParseIsoMillis(iso);
}
