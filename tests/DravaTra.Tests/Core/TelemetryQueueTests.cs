/*
 * Drives error telemetry and device-log shipping against a local cloud server whose telemetry
 * response code each test sets. Telemetry builds a fresh ErrorTelemetry that keeps unsent reports
 * as JSON files in a pending folder under the temp root. A second instance, acting as a new start,
 * can therefore find and send them. Until polls because sending happens in the background after
 * Capture returns.
 */
using DravaTra.Stubs.CloudApi;
using Garvora.Auth;
using Garvora.Core.Config;
using Garvora.Core.Telemetry;

namespace DravaTra.Tests.Core;

public sealed class TelemetryQueueTests : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync before each test runs.
    /// </summary>
    private CloudApiServer _cloud = null!;
    private readonly string _root = Directory.CreateTempSubdirectory("telemetry").FullName;
    /// <summary>
    /// Shared by every Telemetry instance and by DeviceLogs, so queued files outlive the instance
    /// that wrote them.
    /// </summary>
    private string Pending => Path.Combine(_root, "telemetry");

    public async Task InitializeAsync() => _cloud = await CloudApiServer.StartAsync();

    public async Task DisposeAsync()
    {
        await _cloud.DisposeAsync();
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Only ApiBase points at the local server; the socket and admin web addresses are given but
    /// not exercised here.
    /// </summary>
    private ErrorTelemetry Telemetry() => new(
        new ErrorTelemetryOptions("pos", "1.2.3", () => new BrandInfo
        {
            Circuit = BrandCircuit.Demo, ApiBase = _cloud.ApiBase, WsUrl = "ws://127.0.0.1:1", AdminWebBase = "http://127.0.0.1:1",
        }, "dev-1", "production") { PendingDirectory = Pending },
        ErrorTelemetry.HttpSender(new HttpClient()), null, null, null);

    private static async Task Until(Func<bool> done)
    {
        // Waits at most 100 × 50 ms, about five seconds, and returns without failing; the
        // assertions that follow report a timeout.
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(50);
    }

    [Fact]
    public async Task Report_stays_queued_while_server_is_down_and_is_resent_after()
    {
        // 503 makes the send fail, so the report stays on disk.
        _cloud.TelemetryStatus = 503;
        var telemetry = Telemetry();
        telemetry.AddBreadcrumb("navigation", "menu");
        telemetry.Capture(new InvalidOperationException("boom"), "pos.session-start", true);
        // Waiting for the first call ensures the file check runs after the failed send.
        await Until(() => _cloud.Calls.Count >= 1);
        Assert.Single(Directory.GetFiles(Pending, "*.json"));

        // A new start sends what the last one left behind.
        _cloud.TelemetryStatus = 200;
        // A new instance sends the leftover file, as the next app start would.
        await Telemetry().SendPendingAsync(CancellationToken.None);

        Assert.Empty(Directory.GetFiles(Pending, "*.json"));
        var sent = _cloud.Calls.Last();
        Assert.Equal("POST /telemetry/errors", sent.Call);
        Assert.Contains("System.InvalidOperationException", sent.Body);
        // The breadcrumb recorded before Capture travels in the report body.
        Assert.Contains("\"navigation\"", sent.Body);
    }

    [Fact]
    public async Task Same_error_is_reported_once_and_a_rejected_report_is_dropped()
    {
        // 400 counts as a rejection: the report is deleted rather than kept for retry.
        _cloud.TelemetryStatus = 400;
        var telemetry = Telemetry();
        var error = new TimeoutException("slow");
        telemetry.Capture(error, "bridge", true);
        // Capturing the same exception object twice yields a single POST.
        telemetry.Capture(error, "bridge", true);
        // Returns once the queue is empty, meaning the rejected report was discarded.
        await Until(() => !Directory.EnumerateFiles(Pending, "*.json").Any());

        Assert.Single(_cloud.Calls, c => c.Call == "POST /telemetry/errors");
        Assert.Empty(Directory.GetFiles(Pending, "*.json"));
    }

    [Fact]
    public async Task Device_log_ships_only_lines_written_inside_the_window_and_resumes_after_restart()
    {
        var log = Path.Combine(_root, "pos.log");
        // Written before Configure, so it lies outside the shipping window.
        File.WriteAllText(log, "old line\n");
        var logs = new DeviceLogs(Telemetry(), log, Pending, null, null);
        // Lines appended after Configure fall inside the window and are shipped.
        logs.Configure(5);
        File.AppendAllText(log, "first\n");
        await logs.ShipAsync(CancellationToken.None);
        logs.Dispose();

        File.AppendAllText(log, "second\n");
        var again = new DeviceLogs(Telemetry(), log, Pending, null, null);
        // Resume continues from where the earlier instance stopped, so only "second" is sent.
        again.Resume();
        await again.ShipAsync(CancellationToken.None);
        again.Dispose();

        var bodies = _cloud.Calls.Where(c => c.Call == "POST /telemetry/device-logs").Select(c => c.Body).ToList();
        // One upload per ShipAsync call.
        Assert.Equal(2, bodies.Count);
        Assert.Contains("first", bodies[0]);
        Assert.DoesNotContain("old line", bodies[0]);
        Assert.Contains("second", bodies[1]);
        Assert.DoesNotContain("first", bodies[1]);
    }
}
