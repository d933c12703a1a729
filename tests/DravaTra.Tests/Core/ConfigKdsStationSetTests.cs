/*
 * Tests of switching kitchen station sets held in settings JSON. They list a location's switchable
 * sets and build a patch that changes only the active set id. They apply the patch to a copy and
 * compute closed stations, where a set's closed list and a station's own closedUntil can each
 * close it.
 */
using Garvora.Core.Canon;

namespace DravaTra.Tests.Core;

public sealed class ConfigKdsStationSetTests
{
    /// <summary>
    /// "L1" has three sets: "day" and "night" are switchable, "service" has no switchable flag. The
    /// "bar" station also has its own closedUntil.
    /// </summary>
    private const string Settings = """
        {"stations":[{"id":"grill","name":"Гриль","locationId":"L1"},{"id":"bar","name":"Бар","locationId":"L1","closedUntil":"2025-03-01T18:00:00"},
                     {"id":"x","name":"X","locationId":"L2"}],
         "stationSets":{"L1":{"active":"day","sets":[{"id":"day","name":"День","switchable":true,"closed":[]},
                                                     {"id":"night","name":"Ночь","switchable":true,"closed":["grill"]},
                                                     {"id":"service","name":"Сервис","closed":["grill","bar"]}]}}}
        """;

    [Fact]
    public void Switching_a_set_patches_only_the_active_id_and_closes_its_stations()
    {
        var root = KdsStationSetSwitch.ParseSettings(Settings)!;
        var sets = KdsStationSetSwitch.Switchable(root["stationSets"], "L1");
        // Only switchable sets are listed, and "day" is the active one.
        Assert.Equal(["day", "night"], sets.Select(s => s.Id));
        Assert.True(sets[0].Active);

        var patch = KdsStationSetSwitch.Patch(root["stationSets"], "L1", "night")!;
        var after = KdsStationSetSwitch.ApplyLocally(root, "L1", patch);
        Assert.Equal("day", (string?)root["stationSets"]!["L1"]!["active"]);   // the original is not changed
        var at = new DateTime(2025, 3, 1, 20, 0, 0);
        // At the later time the bar's closedUntil has passed, so only the grill, closed by
        // "night", is listed. Four hours earlier the bar is still closed too.
        Assert.Equal(["Гриль"], KdsStationSetSwitch.ClosedStations(after, "L1", at).Select(c => c.Name));
        Assert.Equal(["Гриль", "Бар"], KdsStationSetSwitch.ClosedStations(after, "L1", at.AddHours(-4)).Select(c => c.Name));
    }

    [Fact]
    public void No_patch_for_a_set_that_cannot_be_switched_and_no_settings_for_broken_text()
    {
        var root = KdsStationSetSwitch.ParseSettings(Settings)!;
        // "service" cannot be switched and "L2" has no sets, so both give no patch.
        Assert.Null(KdsStationSetSwitch.Patch(root["stationSets"], "L1", "service"));
        Assert.Null(KdsStationSetSwitch.Patch(root["stationSets"], "L2", null));
        Assert.NotNull(KdsStationSetSwitch.Patch(root["stationSets"], "L1", null));   // switching every set off
        Assert.Null(KdsStationSetSwitch.ParseSettings("{broken"));
        // Both text that cannot parse and JSON that is not an object give null.
        Assert.Null(KdsStationSetSwitch.ParseSettings("[1]"));
    }
}
