namespace DravaTra.Taking;

/// <summary>Keys of the payment sheet's live slots: one shared instance per key text, so an unchanged key compares equal at once.</summary>
public static class R
{
    public static string Get(string key) => string.Intern(key);
}
