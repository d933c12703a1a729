using DravaTra.Catalog;
using DravaTra.Controller;

namespace DravaTra.OrderKitchen;

/// <summary>The kitchen module's facts for the command palette (rush, repeat to kitchen, combo set-up).</summary>
public static class PosKitchenCommands
{
    /// <summary>
    /// Adds <c>kitchen.connected</c> (the location has a kitchen), <c>kitchen.rush</c>, <c>kitchen.reprint</c>
    /// (the repeat can run) and <c>kitchen.combo</c> (a combo line is selected).
    /// </summary>
    public static PosCommandContext WithFacts(PosCommandContext c, TakingUi ui, PosKitchenSetup setup, bool comboTarget) =>
        c.With("kitchen.connected", setup.Connected(ui.Location?.Id))
            .With("kitchen.rush", ui.KitchenRush)
            .With("kitchen.reprint", PosKitchenReprint.WhyOff(ui) is null)
            .With("kitchen.combo", comboTarget);
}
