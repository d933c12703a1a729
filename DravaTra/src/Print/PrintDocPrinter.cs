namespace DravaTra.Print;

/// <summary>Where a document prints: <c>role</c> (the printer of its role), <c>ask</c>, a printer <c>group</c>, one <c>device</c> or the <c>fiscal</c> register.</summary>
public sealed record PrintDocPrinter(string Mode, string? DeviceId, string? BridgeId, string? GroupId, string? Name)
{
    public static PrintDocPrinter Role { get; } = new("role", null, null, null, null);
}
