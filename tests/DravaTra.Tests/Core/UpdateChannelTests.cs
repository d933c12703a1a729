/*
 * Tests update detection and installation with a fake channel that always offers a given version
 * of 5 MiB, can fail its download, and counts applies. UpdateController records the version it
 * installs in an attempt note file. A later controller compares that note with the running version
 * to report success or failure. Install waits until the register is free, which TickAsync reports.
 */
using Garvora.Core.Support;
using Garvora.Core.Update;
using Garvora.Platform.Update;

namespace DravaTra.Tests.Core;

public sealed class UpdateChannelTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("update").FullName;
    /// <summary>
    /// Each access builds a new note over the same file, so a read sees what an earlier save wrote.
    /// </summary>
    private UpdateAttemptNote Note => new(Path.Combine(_dir, "update-attempt.json"));

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// A null or empty family means unpackaged; the two sample families map to Store and Other.
    /// </summary>
    [Theory]
    [InlineData(null, InstallChannel.Unpackaged)]
    [InlineData("", InstallChannel.Unpackaged)]
    [InlineData("12345Garvora.DravaTra_8wekyb3d8bbwe", InstallChannel.Store)]
    [InlineData("Garvora.DravaTra_abcdef123456", InstallChannel.Other)]
    public void Package_family_picks_the_channel(string? family, InstallChannel expected) =>
        Assert.Equal(expected, InstallChannels.Classify(family));

    private sealed class Log : ICoreLog
    {
        public void Write(CoreLogLevel level, string category, string message, Exception? error = null) { }
    }

    private sealed class Channel(string latest, Exception? downloadError = null) : IUpdateChannel
    {
        public int Applied;
        public bool CanUpdate => true;
        public Task<UpdateOffer?> CheckAsync(string currentVersion, CancellationToken ct) =>
            Task.FromResult<UpdateOffer?>(new UpdateOffer(latest, 5 << 20));
        public Task DownloadAsync(UpdateOffer offer, IProgress<double> progress, CancellationToken ct) =>
            downloadError is null ? Task.CompletedTask : Task.FromException(downloadError);
        public Task<UpdateApplied> ApplyAsync(UpdateOffer offer, CancellationToken ct)
        {
            // Counts applies so a test can see whether an install ran.
            Applied++;
            // Returns stage Offer, which the controller then shows as its state.
            return Task.FromResult(new UpdateApplied(UpdateStage.Offer));
        }
    }

    [Fact]
    public async Task Install_waits_for_a_free_register_then_asks_the_window_to_close()
    {
        var channel = new Channel("1.1.0");
        var updates = new UpdateController(channel, "1.0.0", Note, new Log());
        var closed = false;
        updates.CloseRequested += () => closed = true;

        await updates.CheckNowAsync(false);
        Assert.Equal(UpdateRowStage.Available, updates.Row.Stage);
        // The callback returns false, meaning the register is busy, so the download completes but
        // apply waits and the stage stays Downloaded.
        await updates.InstallAsync(() => false);
        Assert.Equal(0, channel.Applied);
        Assert.Equal(UpdateStage.Downloaded, updates.State.Stage);

        // A tick with true reports the register free, so the waiting install is applied, a close
        // is requested and the note records 1.1.0.
        await updates.TickAsync(true);

        Assert.Equal(1, channel.Applied);
        Assert.Equal(UpdateStage.Offer, updates.State.Stage);
        Assert.True(closed);
        Assert.Equal("1.1.0", Note.Load()!.Version);
    }

    [Theory]
    [InlineData("1.1.0", UpdateStage.Success)]
    [InlineData("1.0.0", UpdateStage.Failed)]
    public void Next_start_reports_whether_the_started_installer_worked(string runningVersion, UpdateStage expected)
    {
        // The note says an installer for 1.1.0 was started.
        Note.Save("1.1.0", DateTimeOffset.UtcNow);

        // A running version equal to the noted one means success, any other means failure. Either
        // way the result is shown and the note removed.
        var updates = new UpdateController(new Channel("1.1.0"), runningVersion, Note, new Log());

        Assert.Equal(expected, updates.State.Stage);
        Assert.True(updates.State.Visible);
        Assert.Null(Note.Load());
    }

    [Fact]
    public async Task Bad_checksum_fails_the_download_with_its_reason()
    {
        // The download throws InvalidDataException with message "sha256", which the controller
        // reports as a Checksum failure.
        var updates = new UpdateController(new Channel("2.0.0", new InvalidDataException("sha256")), "1.0.0", Note, new Log());
        await updates.CheckNowAsync(true);

        // The register is reported free, so only the failed download stops the install.
        await updates.InstallAsync(() => true);

        Assert.Equal(UpdateStage.Failed, updates.State.Stage);
        Assert.Equal(UpdateFailure.Checksum, updates.State.Failure);
    }
}
