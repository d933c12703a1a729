using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Display;

/// <summary>A demonstration of the customer screen (the <c>--customer-screen-preview theme·phase</c> switch): made-up settings and a made-up ticket.</summary>
public static class CustomerScreenDemo
{
    public static IReadOnlyList<string> Phases { get; } = ["idle", "ticket", "payment", "thanks"];

    /// <summary>The theme and phase of a spec such as <c>dark·payment</c> (also <c>dark:payment</c>, <c>dark/payment</c>); the phase defaults to <c>ticket</c>; null for an empty spec or an unknown phase.</summary>
    public static (string Theme, string Phase)? ParseSpec(string spec)
    {
        var parts = spec.Split(['·', ':', '/', ',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length is 0 or > 2) return null;
        var phase = parts.Length == 2 ? parts[1].ToLowerInvariant() : "ticket";
        return Phases.Contains(phase) ? (parts[0].ToLowerInvariant(), phase) : null;
    }

    /// <summary>Settings for the demonstration: the theme, the ticket column's side, the idle screen (JSON text) and the name shown.</summary>
    public static CustomerScreenSiteSource Site(string theme, string side, string idleJson, string? name)
    {
        JsonObject? idle;
        try { idle = JsonNode.Parse(idleJson) as JsonObject; }
        catch (JsonException) { idle = null; }
        return CustomerScreenSiteSource.Read(new JsonObject
        {
            ["customerScreen"] = new JsonObject
            {
                ["v"] = 1, ["rev"] = 1, ["enabled"] = true, ["layout"] = new JsonObject { ["side"] = side },
                ["theme"] = new JsonObject { ["mode"] = theme }, ["idle"] = idle ?? new JsonObject { ["mode"] = "logo" },
                ["thanks"] = new JsonObject { ["seconds"] = 5 }, ["name"] = name,
            },
        });
    }

    /// <summary>A made-up ticket in <paramref name="phase"/>: two items, a discount and the total (none when idle; paid in cash when thanked).</summary>
    public static CustomerScreenInput Input(CustomerScreenSiteSource site, string phase)
    {
        static string Money(double v) => Garvora.Orders.Bill.BillMoney.Format(v, null);
        IReadOnlyList<string> lines = phase == "idle" ? []
            : [$"Cappuccino × 2  {Money(7)}", $"Croissant × 1  {Money(3.2)}", $"Discount · 10%  −{Money(1.02)}", $"Total  {Money(9.18)}"];
        var change = phase == "thanks" ? CustomerScreenInput.ChangeOf(20, 10.82, Money, "Received", "Change {amount}") : null;
        return CustomerScreenInput.Of(lines, phase == "thanks", phase == "payment", site, null, "Garvora", "en", null, change);
    }

    /// <summary>The demonstration's picture in <paramref name="theme"/> (its base from <paramref name="baseOf"/>, else <paramref name="fallbackBase"/>).</summary>
    public static CustomerScreenPicture Picture(string theme, string phase, string platform, Func<string, string?> baseOf, string fallbackBase) =>
        CustomerScreenPictures.Build(Input(Site(theme, "right", new JsonObject { ["mode"] = "text" }.ToJsonString(), null), phase), phase,
            platform, theme, baseOf(theme) ?? fallbackBase, baseOf, "Thank you!");
}
