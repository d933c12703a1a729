/*
 * Covers the pure rules behind the sale screen's layout. Each test feeds JSON or plain values into
 * a static resolver, with no controller involved. The rules are: resolving a saved zone layout
 * against defaults, choosing the workspace for a device and cashier, command state with badges,
 * the screen size class, and fitting a row of tiles with a "more" overflow.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Draft;
using DravaTra.Design.Model;

namespace DravaTra.Tests.Catalog;

public sealed class ScreenRulesTests
{
    [Fact]
    public void A_layout_keeps_an_id_in_its_first_zone_drops_hidden_ones_and_fills_the_rest_with_defaults()
    {
        // "discount" appears twice in one zone and "pay" sits in two zones, so both kinds of
        // duplicate are tested; "precheck" is both placed and hidden.
        var field = JsonNode.Parse("""{"zones":{"functionPad":["discount","pay","discount"],"ticketBar":["pay","precheck"]},"hidden":["precheck"]}""")!.AsObject();
        // Traced: functionPad [discount, pay, discount] loses its second discount. The default
        // splitBill, placed nowhere else, is appended, giving [discount, pay, splitBill].
        // ticketBar loses pay, which already stands in its first zone, and precheck, which is
        // hidden, so the empty zone is dropped. The id check rejects only "ghost".
        var r = PosDesignLayout.Resolve(field, id => id != "ghost", PosPadMode.Compact, [("splitBill", "functionPad"), ("precheck", "ticketBar")], false);
        Assert.Equal(["discount", "pay", "splitBill"], r.Zones["functionPad"]);
        Assert.False(r.Zones.ContainsKey("ticketBar"));                     // pay stands in its first zone, precheck is hidden
        Assert.Equal("functionPad", r.Placement["pay"]);
        // A layout with no zones sanitizes to null, so an empty saved layout counts as none.
        Assert.Null(PosDesignLayout.SanitizeLayout(JsonNode.Parse("""{"zones":{}}""")));
    }

    [Fact]
    public void The_workspace_follows_the_cashier_then_the_device_route_then_the_form_and_skips_other_devices_profiles()
    {
        // d1 is routed to "mine", but "mine" carries d2's device profile. Touch forms route to
        // "bar", and anything else falls back to "hall".
        var file = JsonNode.Parse("""
            {"workspaces":{
               "bar":{"name":"Bar","layout":{"base":{"zones":{}}}},
               "hall":{"name":"Hall","layout":{"base":{"zones":{}}}},
               "mine":{"name":"Till 2","layout":{"base":{"zones":{}}},"deviceProfile":{"deviceId":"d2"}}},
             "workspaceRouting":{"defaultWorkspaceId":"hall","byDevice":{"d1":"mine"},"byForm":{"touch":"bar"}}}
            """)!.AsObject();
        var set = PosWorkspaces.Read(file);
        PosActiveWorkspace Pick(string dev, string? chosen, PosFormFactor ff) =>
            PosWorkspaces.Resolve(set, new PosWorkspaceContext(dev, chosen, null, ["d1", "d2"], "pos", ff));
        // Traced: for d1 on touch, the route to "mine" is rejected as d2's profile and the form
        // route gives "bar". d2 gets "mine". A cashier's choice of "hall" beats the routes. The
        // unknown d3 on desktop matches no route and falls to the default "hall", where switching
        // is allowed.
        Assert.Equal("bar", Pick("d1", null, PosFormFactor.Touch).Workspace!.Id);           // d1's route is d2's profile
        Assert.Contains("mine", Pick("d1", null, PosFormFactor.Touch).Rejected);
        Assert.Equal("mine", Pick("d2", null, PosFormFactor.Touch).Workspace!.Id);
        Assert.Equal("hall", Pick("d1", "hall", PosFormFactor.Touch).Workspace!.Id);
        Assert.Equal("hall", Pick("d3", null, PosFormFactor.Desktop).Workspace!.Id);
        Assert.True(Pick("d3", null, PosFormFactor.Desktop).CanSwitch);
    }

    [Fact]
    public void A_module_command_exists_only_with_its_module_and_ticket_commands_follow_the_ticket()
    {
        // The shift is open, checkout is reached and the ticket has lines, so pay is enabled until
        // HasLines is turned off.
        var ctx = new PosCommandContext { Taking = true, ShiftOpen = true, Checkout = true, HasLines = true };
        // skuPick is a module command: without its sku.screen fact it is null, and with the fact
        // it is shown but still off in this context.
        Assert.Null(PosScreenCommands.State("skuPick", ctx));
        Assert.False(PosScreenCommands.State("skuPick", ctx.With("sku.screen", true))!.Enabled);
        Assert.True(PosScreenCommands.State("pay", ctx)!.Enabled);
        Assert.False(PosScreenCommands.State("pay", ctx with { HasLines = false })!.Enabled);
        // The open bills count comes back as the openOrders badge.
        Assert.Equal(3, PosScreenCommands.State("openOrders", ctx with { OpenBillsCount = 3 })!.Badge);
    }

    [Fact]
    public void The_screen_class_comes_from_a_typed_diagonal_then_the_monitor_then_the_pick()
    {
        var estimate = PosScreenSizeClass.Estimate(1080, 1920, true);
        // The expected results show the precedence. A typed diagonal (11) gives tablet even though
        // a 24 monitor and a "phone" pick are present. Without it, the monitor's 24 gives monitor.
        // Without that too, the pick "phone" is used, and with no input at all the source is
        // Fallback.
        Assert.Equal(("tablet", PosScreenSizeSource.PickedClass), Pick(PosScreenSizeClass.Resolve(11, 24, "phone", estimate)));
        Assert.Equal(("monitor", PosScreenSizeSource.FromPassportDiag), Pick(PosScreenSizeClass.Resolve(null, 24, "phone", estimate)));
        Assert.Equal(("phone", PosScreenSizeSource.Manual), Pick(PosScreenSizeClass.Resolve(null, null, "phone", estimate)));
        Assert.Equal(PosScreenSizeSource.Fallback, PosScreenSizeClass.Resolve(null, null, null, null).Source);
        // Conflict flags a pick that disagrees with the monitor's diagonal: 24 with "phone"
        // conflicts, while 24 with "monitor" does not.
        Assert.NotNull(PosScreenSizeClass.Conflict(24, "phone"));
        Assert.Null(PosScreenSizeClass.Conflict(24, "monitor"));

        static (string, PosScreenSizeSource) Pick(PosScreenSize s) => (s.Id, s.Source);
    }

    [Fact]
    public void A_row_that_does_not_fit_moves_its_tail_to_more_and_keeps_room_for_the_more_button()
    {
        PosFitItem[] items = [new("a", 100), new("b", 100), new("c", 100), new("d", 100)];
        // Traced at width 250: a and b take 200 and leave 50, which holds the 40-wide more button
        // but not c, so c and d overflow. With a 60-wide button, 200 + 60 is more than 250, so b
        // moves as well. At 400 all four tiles fit and nothing overflows.
        var fit = PosAdaptiveFit.FitRow(items, 250, 40, 1);
        Assert.Equal(["a", "b"], fit.Shown);
        Assert.Equal(["c", "d"], fit.Overflow);
        Assert.Equal(["a"], PosAdaptiveFit.FitRow(items, 250, 60, 1).Shown);
        Assert.Empty(PosAdaptiveFit.FitRow(items, 400, 40, 1).Overflow);
    }
}
