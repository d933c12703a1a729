/*
 * Tests three device-facing parts through their public calls, with closures over local variables
 * in place of the clock, the network and the audio output. The identify test drives PosIdentify
 * with a mutable clock and a Send callback that keeps every outgoing frame, so later assertions
 * can read what was reported. The manager-call test changes the clock, connectivity and the staff
 * API reply between calls. The scan test checks how codes are normalised and that tones come back
 * as byte buffers.
 */
using System.Text.Json.Nodes;
using DravaTra.ManagerAssist;
using DravaTra.Remote.Identify;
using DravaTra.Scan;
using Garvora.Orders.Data;
using Garvora.Scan;

namespace DravaTra.Tests.Venue;

public sealed class DeviceRulesTests
{
    [Fact]
    public void The_identify_badge_waits_for_the_gate_stays_its_time_and_reports_back()
    {
        // The last constructor argument reads this variable, so assigning it later moves
        // PosIdentify's time forward without waiting.
        long now = 0;
        var frames = new List<JsonNode>();
        var core = new PosIdentify(new PosIdentifyOptions
        {
            DeviceId = "dev-1", Platform = "windows", AppVersion = "1.0", LocationId = () => "loc-1", Form = () => null, Name = () => "Till 1",
            Connected = () => true, Send = (f, _) => { frames.Add(JsonNode.Parse(f)!); return Task.FromResult(true); }, Log = _ => { },
        }, () => now);
        // This request names dev-2 rather than this device's dev-1, and only q2 is expected to
        // show or be acknowledged.
        core.OnMessage("pos.identify", JsonNode.Parse("""{"requestId":"q1","deviceId":"dev-2","n":7}"""));
        core.OnMessage("pos.identify", JsonNode.Parse("""{"requestId":"q2","deviceId":"dev-1","n":48213,"name":"Bar","ttl":10}"""));
        // A non-null block reason, design mode here, keeps the badge hidden, and this tick's
        // presence becomes the first presence frame, expected to read design.
        core.Tick(PosIdentifyBlock.Reason("taking", design: true, opSide: false, remoting: false), PosIdentifyBlock.PresenceState(true, false));
        Assert.Null(core.Visible);
        // With all three flags false the badge is no longer blocked, so the stored q2 request
        // becomes visible and presence moves to ready.
        core.Tick(PosIdentifyBlock.Reason("taking", false, false, false), "ready");
        Assert.Equal((48213, "Bar"), (core.Visible!.N, core.Visible.Name));
        // At 10_000 the q2 badge, shown at time 0 with ttl 10, is expected to be gone.
        now = 10_000;
        core.Tick(null, "ready");
        Assert.Null(core.Visible);
        // Presence frames are expected only when presence changes: ready is passed twice but
        // appears once.
        Assert.Equal(["design", "ready"], frames.Where(f => (string?)f["type"] == "pos.identify.presence").Select(f => (string?)f["presence"]));
        Assert.Contains(frames, f => (string?)f["type"] == "pos.identify.ack" && (string?)f["state"] == "shown" && (string?)f["requestId"] == "q2");
    }

    [Fact]
    public async Task A_manager_call_reports_who_was_called_then_cools_down()
    {
        var now = DateTimeOffset.UtcNow;
        // Zero or more is returned as the count of managers called, and a negative value makes the
        // post throw a 429.
        var called = 2;
        var online = true;
        var client = new ManagerAssistClient(new AssistPorts((_, _) => Task.FromResult<JsonNode?>(null),
            (path, body, _) => called < 0
                ? throw new StaffApiException(429, "rate_limited", "slow down")
                : Task.FromResult<JsonNode?>(new JsonObject { ["called"] = called })), () => online, () => now);

        Assert.Equal(new AssistOutcome(AssistOutcomeKind.Sent, 2), await client.CallAsync("loc-1", "Bar", "Ann", "help", default));
        // A repeat call at the same instant is refused as Cooldown.
        Assert.Equal(AssistOutcomeKind.Cooldown, (await client.CallAsync("loc-1", "Bar", "Ann", "help", default)).Kind);
        // Moving the clock by exactly Cooldown ends the cooldown.
        now += ManagerAssistLogic.Cooldown;
        called = 0;
        Assert.Equal(AssistOutcomeKind.Nobody, (await client.CallAsync("loc-1", "Bar", "Ann", "help", default)).Kind);
        called = -1;
        // A 429 rate-limit answer is also reported as Cooldown and leaves the client cooling down.
        Assert.Equal(AssistOutcomeKind.Cooldown, (await client.CallAsync("loc-1", "Bar", "Ann", "help", default)).Kind);
        Assert.True(client.CoolingDown);
        now += ManagerAssistLogic.Cooldown;
        online = false;
        // The online callback is only false once the cooldown has passed, so this assertion
        // isolates the Offline case.
        Assert.Equal(AssistOutcomeKind.Offline, (await client.CallAsync("loc-1", "Bar", "Ann", "help", default)).Kind);
    }

    [Fact]
    public void A_scan_typed_under_a_russian_layout_reads_as_the_keys_it_was_typed_on()
    {
        // Raw ends in a tab that CodeOf is expected to drop; for hid input each Cyrillic letter
        // maps to the Latin letter on the same key, so ФИС-123 reads as ABC-123.
        var hid = new ScanEvent { Raw = "ФИС-123\t", Source = ScanSource.Scanner, Via = "hid" };
        Assert.Equal("ABC-123", PosScanInput.CodeOf(hid));
        // Camera input keeps the characters as they were read.
        Assert.Equal("ФИС-123", PosScanInput.CodeOf(hid with { Via = "camera" }));
        // Manual entry is expected to drop the spaces, map the letters by key and lowercase them.
        Assert.Equal("abc123", PosScanInput.CodeOfManual(" ф и с123 "));

        var played = new List<byte[]>();
        var tones = new ScanTonePlayer(played.Add);
        tones.Play(ScanTone.Success);
        tones.Play(ScanTone.Error);
        tones.Play(ScanTone.Success);
        // Each tone is a WAV buffer, which begins with a RIFF header.
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(played[0], 0, 4));
        // A second Success returns the same array instance as the first.
        Assert.Same(played[0], played[2]);
        Assert.True(played[1].Length > played[0].Length);
    }
}
