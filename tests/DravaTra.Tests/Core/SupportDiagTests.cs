/*
 * Checks diagnostic bundles, reason classification and the self-report flow. Bundle builds a
 * package whose journal holds a gauges note of a chosen size and a chosen number of 100-character
 * events. DiagBundles.Fit must squeeze that package under a byte limit, dropping the oldest events
 * first and then the whole journal. Controller wires a DiagController to a local cloud server and
 * a fake bridge that returns a fixed status. That lets a self-report's step sequence, final status
 * and the bridge call the server recorded be checked.
 */
using System.Text.Json.Nodes;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.SupportDiag;

namespace DravaTra.Tests.Core;

public sealed class SupportDiagTests
{
    private static JsonObject Bundle(int events, int gaugeBytes = 0)
    {
        // Each event holds 100 'x' characters plus its index n, so the event count sets the
        // package size. gaugeBytes pads a part of the journal that dropping events can't shrink.
        var journal = new JsonObject
        {
            ["gauges"] = new JsonObject { ["note"] = new string('g', gaugeBytes) },
            ["events"] = new JsonArray(Enumerable.Range(0, events)
                .Select(i => (JsonNode?)new JsonObject { ["n"] = i, ["message"] = new string('x', 100) }).ToArray()),
        };
        return DiagBundles.Build(DiagContract.NativePosKind, "dr_1",
            new DiagAppInfo("DravaTra", "1.0.0", null, "linux", "test", "x64", "pc"),
            new DiagContextInfo("demo", "loc-1", null, "dev-1"), new JsonObject { ["online"] = true }, journal);
    }

    [Fact]
    public void Oversized_package_loses_its_oldest_events_first()
    {
        // 200 events of over 100 bytes each far exceed 8 KiB, so events must be dropped.
        var text = DiagBundles.Fit(Bundle(200), 8 * 1024);

        // The limit is counted in UTF-8 bytes of the serialized text, not in characters.
        Assert.True(System.Text.Encoding.UTF8.GetByteCount(text) <= 8 * 1024);
        var fitted = JsonNode.Parse(text)!;
        var events = fitted["journal"]!["events"]!.AsArray();
        Assert.NotEmpty(events);
        // The newest event, n = 199, survives, so events were removed from the front.
        Assert.Equal(199, (int)events[^1]!["n"]!);
        // truncated.events counts the dropped events: 200 minus the number left.
        Assert.Equal(200 - events.Count, (int)fitted["truncated"]!["events"]!);
        Assert.True((bool)fitted["state"]!["online"]!);
    }

    [Fact]
    public void Package_too_big_even_without_events_drops_the_journal_but_keeps_the_header()
    {
        // The 4000-character gauge note alone exceeds the 2000-byte limit, so dropping events is
        // not enough and the journal goes.
        var fitted = JsonNode.Parse(DiagBundles.Fit(Bundle(5, 4000), 2000))!;

        Assert.Null(fitted["journal"]);
        Assert.True((bool)fitted["truncated"]!["journal"]!);
        // Header fields such as requestId stay even when the journal is dropped.
        Assert.Equal("dr_1", (string?)fitted["requestId"]);
    }

    /// <summary>
    /// A bare "error" status is classified by its HTTP code, here 503; the other rows carry their
    /// reason in the status text with code 0.
    /// </summary>
    [Theory]
    [InlineData("unavailable:no_bridge", 0, DiagReasonKind.NeedBridge)]
    [InlineData("failed:http_429", 0, DiagReasonKind.RateLimited)]
    [InlineData("error", 503, DiagReasonKind.ServiceDisabled)]
    [InlineData("failed:bridge_outdated", 0, DiagReasonKind.BridgeHttpIssue)]
    public void Status_codes_map_to_reasons(string status, int http, DiagReasonKind kind) =>
        Assert.Equal(kind, DiagReasons.Classify(status, http));

    private sealed class Bridge(string status) : IDiagBridgeUploader
    {
        /// <summary>
        /// Returns the same status for any upload, so each test chooses whether the bridge step
        /// succeeds.
        /// </summary>
        public Task<string> UploadAsync(string requestId, string uploadUrl, string ticket, CancellationToken ct = default) =>
            Task.FromResult(status);
    }

    private static DiagController Controller(CloudApiServer cloud, string bridgeStatus)
    {
        // Every request is sent to the local server's base with a fixed token.
        var api = new DiagHttpApi(_ => Task.FromResult(new DiagAuth(cloud.ApiBase, "id-token", null)));
        // BuildPart ignores the id and returns a three-event package fitted to 1 MiB. SignedIn
        // always returns true, so the flow goes past sign-in.
        return new DiagController(new DiagControllerHost
        {
            Api = api, ApiBase = _ => Task.FromResult(cloud.ApiBase), SignedIn = () => true,
            BuildPart = id => DiagBundles.Fit(Bundle(3), 1024 * 1024), Bridge = () => new Bridge(bridgeStatus),
            DeviceName = () => "pc",
        });
    }

    [Fact]
    public async Task Self_report_sends_pos_part_then_bridge_and_reports_the_reference()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var controller = Controller(cloud, "sent");
        DiagResult? result = null;
        controller.Result += r => result = r;
        var steps = new List<DiagSendStep>();

        // SyncProgress reports inline, unlike Progress<T>, which posts to a captured context, so
        // steps is complete when the await returns.
        var report = await controller.SendSelfReportAsync("printer jams", new SyncProgress(steps.Add));

        Assert.Equal(DiagSelfStatus.Sent, report!.Status);
        // The expected reference is "R-" followed by the request id dr_1 that the bundle carries.
        Assert.Equal("R-dr_1", report.Ref);
        Assert.Equal([DiagSendStep.Request, DiagSendStep.Pos, DiagSendStep.Bridge, DiagSendStep.Finish], steps);
        Assert.IsType<DiagResult.SelfSent>(result);
        Assert.True(result!.IsSelf);
        // The bridge's "sent" status is forwarded to the cloud in the body of the bridge call for
        // dr_1.
        Assert.Contains(cloud.Calls, c => c.Call == "POST /remote/diag/dr_1/bridge" && c.Body.Contains("\"sent\""));
    }

    [Fact]
    public async Task Bridge_failure_after_pos_part_is_partial()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var controller = Controller(cloud, "failed:bridge_outdated");

        // Sent with no note and no progress reporter.
        var report = await controller.SendSelfReportAsync(null);

        // The POS part went through but the bridge reported a failure, so the report is Partial
        // while PosStatus still reads sent.
        Assert.Equal(DiagSelfStatus.Partial, report!.Status);
        Assert.Equal("sent", report.PosStatus);
    }

    /// <summary>
    /// Calls the callback inline, on the thread that reports.
    /// </summary>
    private sealed class SyncProgress(Action<DiagSendStep> report) : IProgress<DiagSendStep>
    {
        public void Report(DiagSendStep value) => report(value);
    }
}
