using System.Text.Json.Nodes;
using DravaTra.Catalog;

namespace DravaTra.Controller;

/// <summary>
/// The shared-terminal mode of a location (one register, many waiters): saving a ticket parks it or keeps it as a bill,
/// what the kitchen gets on save (<c>stations</c>, <c>changes</c>, <c>ask</c>, <c>off</c>), and where the screen goes after.
/// </summary>
public sealed record PosSharedTerminal(bool On, string PrintOnSave, bool KeepOrder, string AfterSave)
{
    public static PosSharedTerminal Off { get; } = new(false, "stations", true, "stay");

    /// <summary>Reads <c>sharedTerminal</c> from the appearance settings.</summary>
    public static PosSharedTerminal Of(JsonObject? o) => o is null ? Off : new(
        ViewJson.Bool(o["on"]) ?? false,
        ViewJson.Str(o["printOnSave"]) is { } p && p is "stations" or "changes" or "ask" or "off" ? p : "stations",
        ViewJson.Bool(o["keepOrder"]) ?? false,
        ViewJson.Str(o["afterSave"]) is { } a && a is "stay" or "new" or "tables" ? a : "new");
}
