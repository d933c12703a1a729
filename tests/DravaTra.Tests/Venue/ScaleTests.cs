/*
 * Tests the weighing flow. PosWeighSession takes parsed readings with a caller-supplied time in
 * milliseconds and answers link, grams, stability, confirm and auto-confirm queries for a given
 * time. ScaleRead parses HTTP answers, ScaleRoster reads device lists and PosWeighInput handles
 * keypad entry. One test polls a bridge on a local port and feeds each response through
 * ScaleRead.FromHttp into a session.
 */
using System.Text.Json.Nodes;
using DravaTra.Scale;
using DravaTra.Stubs.Bridge;
using Garvora.Device.Bridge;

namespace DravaTra.Tests.Venue;

public sealed class ScaleTests
{
    [Fact]
    public void A_steady_reading_confirms_after_it_settles_and_auto_confirm_waits_its_delay()
    {
        var s = new PosWeighSession { Auto = true };
        // 1.25 kg becomes 1250 g; although the scale reports stable, the session does not yet
        // count it stable at time 0.
        s.OnRead(ScaleRead.FromHttp(200, """{"weight":1.25,"unit":"kg","stable":true}"""), 0);
        Assert.Equal((ScaleLink.Connected, 1250, false), (s.Link(0), s.Grams(0), s.Stable(0)));
        s.OnRead(ScaleRead.FromHttp(200, """{"grams":1251}"""), 300);
        // A 1 g change at 300 still counts as steady; there is no confirmation at 400, but 1.251
        // kg is confirmed at 500.
        Assert.Null(s.ConfirmKg(400));
        Assert.Equal(1.251, s.ConfirmKg(500));
        Assert.True(s.AutoArmed(600));
        // Auto-confirm is armed at 600 but fires only by 1300.
        Assert.Null(s.AutoDue(1000));
        Assert.Equal(1.251, s.AutoDue(1300));

        s.OnRead(ScaleRead.FromHttp(200, """{"grams":1300}"""), 1350);
        // A 49 g jump is expected to end stability.
        Assert.False(s.Stable(1500));
        s.ManualTouched = true;
        // A manual touch stops auto-confirm.
        Assert.Null(s.AutoDue(5000));
        // No reading has come since 1350, so by 5000 grams are expected to read 0.
        Assert.Equal(0, s.Grams(5000));
    }

    [Fact]
    public async Task The_bridge_scale_is_polled_until_a_weight_comes_and_settles()
    {
        using var bridge = new BridgeStandIn("loc-1");
        using var http = LanHttp.Client(timeout: TimeSpan.FromSeconds(2));
        var session = new PosWeighSession();
        async Task PollAsync(long now)
        {
            using var resp = await http.GetAsync($"http://127.0.0.1:{bridge.Port}/scale/weight");
            session.OnRead(ScaleRead.FromHttp((int)resp.StatusCode, await resp.Content.ReadAsStringAsync()), now);
        }

        // The bridge has no scale yet, so the first poll gives NoScale.
        await PollAsync(0);
        Assert.Equal(ScaleLink.NoScale, session.Link(0));
        bridge.Scale = new JsonObject { ["grams"] = 380, ["stable"] = true };
        await PollAsync(200);
        // Confirmation needs both polls, 600 ms apart.
        await PollAsync(800);
        Assert.Equal((ScaleLink.Connected, 0.38), (session.Link(800), session.ConfirmKg(800)));
    }

    [Fact]
    public void Scale_answers_are_read_in_any_unit_and_a_missing_scale_slows_the_polls()
    {
        // 1 lb is about 453.6 g, expected as 454.
        Assert.Equal(new ScaleRead.Weight(454, false), ScaleRead.FromHttp(200, """{"weight":"1","unit":"lb","stable":false}"""));
        // Negative grams are clamped to 0.
        Assert.Equal(new ScaleRead.Weight(0, true), ScaleRead.FromHttp(200, """{"grams":-12}"""));
        // An error field yields Failed even with HTTP status 200.
        Assert.IsType<ScaleRead.Failed>(ScaleRead.FromHttp(200, """{"error":"overload"}"""));
        var none = ScaleRead.FromHttp(404, null);
        Assert.IsType<ScaleRead.NoScale>(none);
        // A scale listed as offline counts as NoScale; the next line accepts a bare array with the
        // role in a different case.
        Assert.Equal(ScaleLink.NoScale, ScaleRoster.ScaleState(200, """{"devices":[{"role":"printer"},{"role":"scale","health":"offline"}]}"""));
        Assert.Equal(ScaleLink.Connected, ScaleRoster.ScaleState(200, """[{"role":"Scale","health":"ok"}]"""));

        var s = new PosWeighSession();
        for (var i = 0; i < 5; i++) s.OnRead(none, i);
        // After five NoScale reads the poll interval is expected to widen to 2000 ms.
        Assert.Equal((ScaleLink.NoScale, 2000), (s.Link(5), s.NextPollMs()));
    }

    [Fact]
    public void The_manual_weight_takes_kilograms_to_the_gram()
    {
        // Surrounding spaces are trimmed and a comma works as the decimal mark.
        Assert.Equal(0.25, PosWeighInput.ParseKg(" 0,25 "));
        // A fourth decimal place is finer than a gram and is rejected, as zero is on the next
        // line.
        Assert.Null(PosWeighInput.ParseKg("0.2505"));
        Assert.Null(PosWeighInput.ParseKg("0"));
        Assert.Equal("0.", PosWeighInput.Press("", "dot"));
        Assert.Equal("1.25", PosWeighInput.Press("1.2", "5"));
        // Past three decimals a key press is ignored.
        Assert.Equal("1.255", PosWeighInput.Press("1.255", "1"));
        Assert.Equal("1.2", PosWeighInput.Press("1.25", "back"));
        // Display gives three decimals with kg, and 0.25 * 12.5 = 3.125 is expected to round to
        // 3.13.
        Assert.Equal(("1.250 kg", "0.25", 3.13), (PosWeighInput.Display(1250), PosWeighInput.TextOf(0.25), PosWeighInput.Total(0.25, 12.5)));
    }
}
