/*
 * Checks PosCommandRank: per-business ordering of command ids, where a new command goes in a zone,
 * and the text normalization and match tiers of command search.
 */
using DravaTra.App.Design.Commands;

namespace DravaTra.Tests.Design;

/// <summary>The order design mode offers commands in, and the command search's match.</summary>
public sealed class CommandRankTests
{
    [Fact]
    public void Each_business_ranks_its_own_commands_first_and_keeps_the_rest_in_order()
    {
        string[] ids = ["xyz", "priceCheck", "sendKitchen", "abc"];
        // For grocery in the sale phase, priceCheck moves to the front and the rest keep their
        // input order; restaurant does the same with sendKitchen.
        Assert.Equal(["priceCheck", "xyz", "sendKitchen", "abc"], PosCommandRank.Sort(ids, i => i, "grocery", "sale", null));
        Assert.Equal(["sendKitchen", "xyz", "priceCheck", "abc"], PosCommandRank.Sort(ids, i => i, "restaurant", "sale", null));
        // A tap count of 3 lifts abc to first place even for grocery.
        var tapped = new Dictionary<string, int> { ["abc"] = 3 };
        Assert.Equal("abc", PosCommandRank.Sort(ids, i => i, "grocery", "sale", tapped)[0]);
        // In the payment phase the input order comes back unchanged.
        Assert.Equal(ids, PosCommandRank.Sort(ids, i => i, "grocery", "payment", null));
    }

    [Fact]
    public void A_new_command_goes_before_the_first_one_that_ranks_after_it()
    {
        string[] zone = ["pay", "discount", "stopList"];
        // For a cafe, sendKitchen ranks after pay and before discount, so it goes at index 1.
        Assert.Equal(1, PosCommandRank.InsertIndex(zone, "sendKitchen", "cafe", "sale", null, null));
        // With discount listed in the last argument, the slot moves past it to index 2.
        Assert.Equal(2, PosCommandRank.InsertIndex(zone, "sendKitchen", "cafe", "sale", null, ["discount"]));
        // An unranked command goes at the end: index 3 in a three-item zone.
        Assert.Equal(3, PosCommandRank.InsertIndex(zone, "unknownCommand", "cafe", "sale", null, null));
    }

    [Fact]
    public void Search_matches_whole_names_before_prefixes_and_words()
    {
        // camelCase splits into words, accents fold, dashes and punctuation become spaces, and
        // case and outer spaces go.
        Assert.Equal("send kitchen", PosCommandRank.Normalize("sendKitchen"));
        Assert.Equal("cafe creme", PosCommandRank.Normalize("  Café—Crème! "));
        // Tier 0 is a whole-name match, 1 a name prefix, 2 a prefix of a later word, and 3 every
        // query word found. No match gives null.
        Assert.Equal(0, PosCommandRank.MatchTier("Pay", ["pay", "pay"]));
        Assert.Equal(1, PosCommandRank.MatchTier("sen", ["Send to kitchen", "sendKitchen"]));
        Assert.Equal(2, PosCommandRank.MatchTier("kit", ["Send to kitchen", "sendKitchen"]));
        Assert.Equal(3, PosCommandRank.MatchTier("kit sen", ["Send to kitchen", "sendKitchen"]));
        Assert.Null(PosCommandRank.MatchTier("refund", ["Send to kitchen", "sendKitchen"]));
    }
}
