/*
 * Covers combo suggestions on a ticket. Plain lines that together cost more than a menu combo are
 * offered as that combo, and applying the offer replaces them with one combo line. A dismissed
 * offer, keyed by its signature, is not offered again. The second test covers the combo
 * configuration draft: default picks, the surcharge and missing required slots.
 */
using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Tests.Controller;

public sealed class ComboSuggestTests
{
    private static readonly CdnMenuItem Burger = new() { Id = "burger", Name = "Burger", Price = 8 };
    private static readonly CdnMenuItem Cola = new() { Id = "cola", Name = "Cola", Price = 3 };
    /// <summary>
    /// The combo costs 9.5. main offers burger, or wrap at +1, and is required since it does not
    /// say otherwise; drink is optional, with cola at +0.5.
    /// </summary>
    private static readonly CdnMenuItem Lunch = new()
    {
        Id = "lunch", Name = "Lunch", Price = 9.5,
        ComboSlots = JsonNode.Parse("""
            [{"id":"main","choices":[{"itemId":"burger"},{"itemId":"wrap","delta":1}]},
             {"id":"drink","required":false,"choices":[{"itemId":"cola","delta":0.5}]}]
            """)!.AsArray(),
    };

    /// <summary>
    /// Adds one plain line at quantity 1, with no variant or modifier picks.
    /// </summary>
    private static void Add(PosOrderController ctl, CdnMenuItem item) =>
        ctl.AddLine(item, new Dictionary<string, string>(), [], 1, false, null, true, null);

    [Fact]
    public void Plain_lines_that_make_a_cheaper_combo_are_offered_as_one_and_the_offer_can_be_applied_or_dismissed()
    {
        var ctl = new PosOrderController(new PosControllerServices { StationId = "st1" }, new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        ctl.Taking.Value = ctl.Taking.Value with { Categories = [new CdnCategory { Id = "m", Name = "Menu", Items = [Burger, Cola, Lunch] }] };

        Add(ctl, Burger);
        Add(ctl, Cola);
        var s = PosComboSuggest.ForTicket(ctl.Taking.Value)!;
        // Burger 8 + Cola 3 = 11, against the combo at 9.5 plus the cola's 0.5, which is 10, so
        // the saving is 1.
        Assert.Equal(("Lunch", 1d, "Burger + Cola"), (s.Name, s.Savings, PosComboSuggest.ItemsLabel(s, ctl.Taking.Value.Lines)));

        Assert.True(ctl.ApplyComboSuggestion(s.Signature));
        var line = Assert.Single(ctl.Taking.Value.Lines);
        // The combo line's price of 10 is the base 9.5 plus the chosen cola's 0.5.
        Assert.Equal(("lunch", 10d), (line.ItemId, line.ItemPrice));
        Assert.Null(PosComboSuggest.ForTicket(ctl.Taking.Value));

        // a burger alone costs less than the combo: no offer; with a cola again there is one, until dismissed
        Add(ctl, Burger);
        Assert.Null(PosComboSuggest.ForTicket(ctl.Taking.Value));
        Add(ctl, Cola);
        // Dismissing records this offer's signature, so the same offer is not made again for these
        // lines.
        ctl.DismissComboSuggestion(PosComboSuggest.ForTicket(ctl.Taking.Value)!.Signature);
        Assert.Null(PosComboSuggest.ForTicket(ctl.Taking.Value));
    }

    [Fact]
    public void Combo_picks_start_from_the_previous_ones_and_a_required_slot_needs_an_open_choice()
    {
        var slots = PosComboSuggest.SlotsOf(Lunch.ComboSlots);
        // Burger is treated as unavailable, so the defaults and checks must avoid it.
        PosComboBlock? Blocked(string id) => id == "burger" ? PosComboBlock.Unavailable : null;

        // The previous picks are passed in, but burger is blocked, so main falls to the next open
        // choice, wrap, while drink keeps cola. The surcharge is then 1 + 0.5 = 1.5.
        var draft = PosComboConfigure.Defaults(slots, [new("drink", "cola"), new("main", "burger")], Blocked);
        Assert.Equal(new Dictionary<string, string> { ["main"] = "wrap", ["drink"] = "cola" }, draft);
        Assert.Equal(1.5, PosComboConfigure.DraftSurcharge(slots, draft));
        Assert.Empty(PosComboConfigure.Missing(slots, draft, Blocked));
        // A draft that keeps the blocked burger for main reports main as missing, because a
        // required slot needs a choice that is not blocked.
        Assert.Equal("main", Assert.Single(PosComboConfigure.Missing(slots, new Dictionary<string, string> { ["main"] = "burger" }, Blocked)).Id);
    }
}
