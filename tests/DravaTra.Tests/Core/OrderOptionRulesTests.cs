/*
 * Tests of modifier rules: toggling picks under a cap, prefix codes, prices with free picks and
 * prefix multipliers, validation and compaction. They also cover guest allergy normalising and
 * which stopped options a pick names as unavailable. Toppings allows 2 counted picks with 1 free;
 * its "extra" prefix carries 2 as the multiplier Price uses, while "no" costs nothing whatever its
 * number.
 */
using Garvora.Core.Orders;
using Garvora.Orders.Hall;

namespace DravaTra.Tests.Core;

public class OrderOptionRulesTests
{
    /// <summary>
    /// Builds an option named by its id, optionally stopped and optionally stopped only until a
    /// time.
    /// </summary>
    static CdnModifierOption Opt(string id, double price = 0, bool stopped = false, DateTimeOffset? until = null) =>
        new() { Id = id, Name = id, Price = price, Stopped = stopped, StoppedUntil = until };

    static readonly CdnModifierGroup Toppings = new()
    {
        Id = "top", Name = "Toppings", Max = 2, Free = 1,
        Options = [Opt("cheese", 1.5), Opt("onion", 0.5), Opt("bacon", 2)],
        Prefixes = [new("no", 5), new("extra", 2)],
    };

    static readonly Dictionary<string, string> NoPrefixes = new();

    [Fact]
    public void Toggle_caps_counted_picks_and_a_no_prefix_frees_a_slot()
    {
        IReadOnlyList<string> picks = ModifierGroups.Toggle(Toppings, [], "cheese", NoPrefixes);
        picks = ModifierGroups.Toggle(Toppings, picks, "onion", NoPrefixes);
        // Cheese and onion fill the cap of 2, so toggling bacon leaves the picks unchanged.
        Assert.Equal(["cheese", "onion"], ModifierGroups.Toggle(Toppings, picks, "bacon", NoPrefixes));

        var noOnion = ModifierGroups.TogglePrefix(NoPrefixes, "top", "onion", "no");
        // Onion marked "no" no longer counts toward the cap, so bacon is added.
        Assert.Equal(["cheese", "onion", "bacon"], ModifierGroups.Toggle(Toppings, picks, "bacon", noOnion));
        // Toggling the same prefix code again removes it, leaving no prefixes.
        Assert.Empty(ModifierGroups.TogglePrefix(noOnion, "top", "onion", "no"));
    }

    [Fact]
    public void Single_pick_group_replaces_and_a_required_one_keeps_its_pick()
    {
        var size = new CdnModifierGroup { Id = "size", Max = 1, Required = true, Options = [Opt("s"), Opt("l")] };
        // In a one-pick group a new pick replaces the old one, and tapping the required pick again
        // keeps it.
        Assert.Equal(["l"], ModifierGroups.Toggle(size, ["s"], "l", NoPrefixes));
        Assert.Equal(["s"], ModifierGroups.Toggle(size, ["s"], "s", NoPrefixes));
        Assert.Equal(new ModifierBounds(1, 1), ModifierGroups.BoundsOf(size));
        // With no picks, the required group is the one Validate names.
        Assert.Equal(["size"], ModifierGroups.Validate([size], new Dictionary<string, IReadOnlyList<string>>(), NoPrefixes));
    }

    [Fact]
    public void Price_gives_free_picks_and_charges_prefix_multipliers()
    {
        var picks = new Dictionary<string, IReadOnlyList<string>> { ["top"] = ["cheese", "bacon"] };
        // cheese is the free pick, bacon costs 2.
        Assert.Equal(2, ModifierGroups.Price([Toppings], picks, NoPrefixes));
        var extra = ModifierGroups.TogglePrefix(NoPrefixes, "top", "cheese", "extra");
        // an extra portion on the free pick costs its excess (1.5 × (2 − 1)).
        Assert.Equal(3.5, ModifierGroups.Price([Toppings], picks, extra));
        // "no" always costs nothing, whatever the menu says, and frees its free slot for bacon.
        var no = ModifierGroups.TogglePrefix(NoPrefixes, "top", "cheese", "no");
        Assert.Equal(0, ModifierGroups.Price([Toppings], picks, no));
    }

    [Fact]
    public void Validate_holds_too_many_and_stopped_picks_but_not_removed_ones()
    {
        var now = DateTimeOffset.UtcNow;
        var g = new CdnModifierGroup
        {
            Id = "g", Max = 1,
            Options = [Opt("a", stopped: true), Opt("b", stopped: true, until: now.AddHours(-1)), Opt("c")],
        };
        IReadOnlyDictionary<string, IReadOnlyList<string>> P(params string[] ids) => new Dictionary<string, IReadOnlyList<string>> { ["g"] = ids };
        // "a" is stopped with no end, so it is held. "b" was stopped only until an hour ago, so it
        // passes. "b" with "c" exceeds the maximum of 1.
        Assert.NotEmpty(ModifierGroups.Validate([g], P("a"), NoPrefixes));
        Assert.Empty(ModifierGroups.Validate([g], P("b"), NoPrefixes));
        Assert.NotEmpty(ModifierGroups.Validate([g], P("b", "c"), NoPrefixes));
        var noA = ModifierGroups.TogglePrefix(NoPrefixes, "g", "a", "no");
        // With "no", the stopped "a" is a removed ingredient: it is neither held nor counted, so
        // "a" with "c" passes.
        Assert.Empty(ModifierGroups.Validate([g], P("a", "c"), noA));
    }

    [Fact]
    public void CompactPrefixes_keeps_only_offered_codes_of_picked_options()
    {
        var picks = ModifierGroups.Compact(new Dictionary<string, IReadOnlyList<string>> { ["top"] = ["cheese", "", "cheese"], ["empty"] = [] });
        // Blank ids are dropped, and a group left with no picks is dropped too.
        Assert.Equal(["top"], picks.Keys);
        var prefixes = new Dictionary<string, string>
        {
            [ModifierGroups.Key("top", "cheese")] = "extra",
            [ModifierGroups.Key("top", "onion")] = "no",
            [ModifierGroups.Key("top", "bacon")] = "light",
        };
        var kept = ModifierGroups.CompactPrefixes([Toppings], picks, prefixes);
        // Onion is not picked and "light" is not an offered prefix code, so only cheese's "extra"
        // is kept.
        Assert.Equal("extra", Assert.Single(kept).Value);
    }

    [Fact]
    public void Guest_allergy_is_normalized_compared_and_toggled_in_catalogue_order()
    {
        // Only an unknown code and a blank note normalise to null.
        Assert.Null(GuestAllergies.Normalize(new GuestAllergy(["unknown"], "   ")));
        var a = GuestAllergies.Normalize(new GuestAllergy([" Milk", "gluten", "milk", "kiwi"], "  no crumbs "))!;
        // Codes are trimmed, lowered, deduplicated, stripped of unknown ones and put in catalogue
        // order; the note is trimmed.
        Assert.Equal(["gluten", "milk"], a.Codes);
        Assert.Equal("no crumbs", a.Note);
        // Sameness ignores case and code order, and nothing equals null.
        Assert.True(GuestAllergies.Same(a, new GuestAllergy(["milk", "GLUTEN"], "no crumbs")));
        Assert.False(GuestAllergies.Same(a, null));
        // Toggling adds in catalogue order, putting gluten before eggs, and toggles an existing
        // code off.
        Assert.Equal(["gluten", "eggs"], GuestAllergies.Toggle(["eggs"], "gluten"));
        Assert.Equal(["eggs"], GuestAllergies.Toggle(["gluten", "eggs"], "gluten"));
        // A 300-character note is cut to NoteMax.
        Assert.Equal(GuestAllergies.NoteMax, GuestAllergies.Normalize(new GuestAllergy([], new string('x', 300)))!.Note!.Length);
    }

    [Fact]
    public void Availability_starts_on_sellable_variants_and_names_only_live_dead_picks()
    {
        var now = DateTimeOffset.UtcNow;
        var item = new CdnMenuItem
        {
            Id = "pizza", Name = "Pizza",
            VariantGroups = [new() { Id = "size", Variants = [new() { Id = "l", Name = "L", IsDefault = true, Stopped = true }, new() { Id = "m", Name = "M" }] }],
            Addons = [new() { Id = "dip", Name = "Dip", Stopped = true, StoppedUntil = now.AddMinutes(5) }],
            Modifiers = [new CdnModifierGroup { Id = "top", Options = [Opt("cheese"), Opt("onion", stopped: true)] }],
        };
        // The default size "l" is stopped, so the sellable "m" is chosen.
        Assert.Equal([("size", "m")], OptionAvailability.DefaultVariants(item, now));
        var mods = new Dictionary<string, IReadOnlyList<string>> { ["top"] = ["cheese", "onion"] };
        var noOnion = ModifierGroups.TogglePrefix(new Dictionary<string, string>(), "top", "onion", "no");
        var dead = OptionAvailability.StoppedChoices(item, new Dictionary<string, string> { ["size"] = "l" }, ["dip"], mods, noOnion, now);
        // The picked "l" and the dip, stopped for 5 more minutes, are named; the stopped onion is
        // marked "no", so it is not.
        Assert.Equal(["L", "Dip"], dead);
        // Six minutes on, the dip's stop has ended and "m" is sellable, so nothing is named.
        Assert.Empty(OptionAvailability.StoppedChoices(item, new Dictionary<string, string> { ["size"] = "m" }, ["dip"], mods, noOnion, now.AddMinutes(6)));
    }
}
