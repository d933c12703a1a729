namespace DravaTra.Icons;

/// <summary>A table bill's clock: minutes since it was opened, minutes since its last change, and whether it has sat idle past the site's limit.</summary>
public sealed record PosBillTimer(int Minutes, int IdleMinutes, bool Idle);
