/*
 * Sends design drafts end to end through PosDesignOutbox, over object storage kept in a dictionary
 * and a sender that records each frame. A draft is stored in a per-test folder, applied to the
 * stored settings file and sent as a workspace patch. The test then checks the outcome kind, the
 * revisions and what remains in the draft store. _online decides what the sender reports, and the
 * class shares the write-gate collection with the session tests.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using DravaTra.Data.Transfer;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using DravaTra.Design.Write;
using Garvora.Core.Storage;

namespace DravaTra.Tests.Design;

/// <summary>Saving a design draft: kept before it goes, written as a settings patch, a moved workspace answered as a conflict, kept when offline.</summary>
[Collection("design-write-gate")]
public sealed class DesignWriteTests : IDisposable
{
    /// <summary>Object storage kept in memory; a missing key throws as the cloud's does.</summary>
    private sealed class MemoryStorage : IS3Writing
    {
        /// <summary>
        /// Files are kept by key alone; the bucket argument plays no part.
        /// </summary>
        public ConcurrentDictionary<string, string> Files { get; } = new();

        /// <summary>
        /// The exception is thrown when the method is called, not returned as a faulted task.
        /// </summary>
        public Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
            Files.TryGetValue(key, out var t) ? Task.FromResult(t) : throw new FileNotFoundException(key);

        public Task UploadTextAsync(string bucket, string key, string text, CancellationToken ct)
        {
            Files[key] = text;
            return Task.CompletedTask;
        }
    }

    private const string Key = "users/o/locations/loc-1/view.location.json";
    /// <summary>
    /// A new folder per test instance keeps each test's drafts apart; Dispose deletes it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "p13-drafts-" + Guid.NewGuid().ToString("N"));
    private readonly MemoryStorage _storage = new();
    private readonly List<JsonObject> _frames = [];
    private bool _online = true;
    private static readonly PosDesignContext Ctx = new() { DeviceId = "till-1", DeviceName = "Bar", FormFactor = "touch", Now = "2024-05-01T10:00:00.000Z" };
    private static readonly PosDesignActor Actor = new("u1", "Ann", "manager");

    /// <summary>
    /// The cloud file starts at file rev 7, with workspace default at rev 3.
    /// </summary>
    public DesignWriteTests() => _storage.Files[Key] = new JsonObject
    {
        ["rev"] = 7,
        ["workspaces"] = new JsonObject { ["default"] = new JsonObject { ["name"] = "Main", ["rev"] = 3 } },
    }.ToJsonString();

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Every sent frame is parsed into _frames, and the sender returns _online as its result.
    /// Drafts live under _dir, so outboxes built in the same test share them.
    /// </summary>
    private PosDesignOutbox Outbox() => new(new PosDesignWriter(_storage, () => "data", (text, _) =>
    {
        _frames.Add((JsonObject)JsonNode.Parse(text)!);
        return Task.FromResult(_online);
    }, null, null, new PosDesignHistoryWriter(_storage, () => "data")), new PosDesignDraftStore(_dir));

    /// <summary>
    /// One step hides precheck; baseRev is the workspace rev the draft was built on, and target
    /// picks workspace or device.
    /// </summary>
    private static PosDesignDraft Draft(int baseRev, string target) =>
        new("loc-1", "default", "base", [PosDesignOp.Hide("precheck")], Ctx.Now, Ctx.DeviceId, baseRev) { SavedTarget = target };

    [Fact]
    public void A_saved_draft_goes_as_a_patch_of_the_workspace_and_leaves_nothing_behind()
    {
        var outbox = Outbox();
        var w = outbox.SaveAsync("acct", Key, Draft(3, "workspace"), Ctx, Actor).Result;
        Assert.Equal(PosDesignSaveKind.Saved, w.Kind);
        // The workspace moves from rev 3 to 4, and the file from rev 7 to 8, as checked below.
        Assert.Equal(4, w.CloudRev);
        var ws = _frames.Single()["data"]!["patch"]!["workspaces"]!["default"]!;
        Assert.Contains("precheck", PosDesignJson.Strings(ws["layout"]!["base"]!["hidden"]));
        Assert.Equal(8, JsonNode.Parse(w.Text!)!["rev"]!.GetValue<int>());
        // Once sent, no draft remains for this account, location and device.
        Assert.Null(outbox.Get("acct", "loc-1", "till-1"));
        // Each save adds one entry to the history file kept beside the settings file.
        Assert.Single(JsonNode.Parse(_storage.Files[PosDesignHistoryWriter.PathFor(Key)])!["entries"]!.AsArray());
    }

    [Fact]
    public void A_device_target_makes_the_device_its_own_profile_based_on_the_workspace()
    {
        var w = Outbox().SaveAsync("acct", Key, Draft(3, "device"), Ctx, Actor).Result;
        // The profile workspace id is "device-" followed by the device id, its name is the source
        // name and the device name joined by " · ", and basedOn keeps the source rev 3.
        Assert.Equal("device-till-1", w.Workspace);
        var profile = _frames.Single()["data"]!["patch"]!["workspaces"]!["device-till-1"]!;
        Assert.Equal("till-1", profile["deviceProfile"]!["deviceId"]!.GetValue<string>());
        Assert.Equal("Main · Bar", profile["name"]!.GetValue<string>());
        Assert.Equal(3, profile["basedOn"]!["rev"]!.GetValue<int>());
    }

    [Fact]
    public void A_workspace_that_moved_on_is_a_conflict_until_the_person_keeps_theirs_against_the_revision_seen()
    {
        var outbox = Outbox();
        // The draft was built on rev 2 while the cloud holds rev 3, so the save is a conflict that
        // reports rev 3, and the draft is held for a person to decide.
        var conflict = outbox.SaveAsync("acct", Key, Draft(2, "workspace"), Ctx, Actor).Result;
        Assert.Equal((PosDesignSaveKind.Conflict, 3), (conflict.Kind, conflict.CloudRev));
        Assert.True(outbox.Get("acct", "loc-1", "till-1")!.NeedsPerson);
        // Keeping "mine" only goes through when the revision seen matches the current one: 1 is
        // still a conflict, 3 saves.
        Assert.Equal(PosDesignSaveKind.Conflict, outbox.SaveAsync("acct", Key, Draft(2, "workspace"), Ctx, Actor, "mine", 1).Result.Kind);
        Assert.Equal(PosDesignSaveKind.Saved, outbox.SaveAsync("acct", Key, Draft(2, "workspace"), Ctx, Actor, "mine", 3).Result.Kind);
        // Choosing "theirs" discards the draft, even through a second outbox, since both read the
        // same draft folder.
        Assert.Equal(PosDesignSaveKind.Discarded, Outbox().SaveAsync("acct", Key, Draft(2, "workspace"), Ctx, Actor, "theirs").Result.Kind);
        Assert.Null(outbox.Get("acct", "loc-1", "till-1"));
    }

    [Fact]
    public void Offline_the_draft_is_kept_saved_and_sent_by_the_next_flush()
    {
        // With the sender reporting failure, the draft is kept marked as saved and the result asks
        // for a retry.
        _online = false;
        var outbox = Outbox();
        var w = outbox.SaveAsync("acct", Key, Draft(3, "workspace"), Ctx, Actor).Result;
        Assert.Equal(PosDesignSaveKind.SavedLocal, w.Kind);
        Assert.True(w.Retry);
        Assert.True(outbox.Get("acct", "loc-1", "till-1")!.Saved);
        _online = true;
        // The flush resolves the settings key and the context for each stored draft, and returns
        // no context for any other device.
        var sent = outbox.FlushAsync("acct", _ => Key, d => d.DeviceId == "till-1" ? Ctx : null, CancellationToken.None).Result;
        Assert.Equal(PosDesignSaveKind.Saved, sent.Single().Write.Kind);
        Assert.Empty(outbox.Store.List("acct"));
    }

    [Fact]
    public void A_location_without_settings_or_a_step_that_no_longer_applies_is_not_written()
    {
        // With no settings file in storage, nothing can be applied and the result is NoFile.
        _storage.Files.Clear();
        Assert.Equal(PosDesignSaveKind.NoFile, Outbox().SaveAsync("acct", Key, Draft(3, "workspace"), Ctx, Actor).Result.Kind);
        _storage.Files[Key] = new JsonObject { ["workspaces"] = new JsonObject { ["default"] = new JsonObject { ["rev"] = 3 } } }.ToJsonString();
        // Hiding pay breaks the "required" rule, so the save is rejected and no frame is sent.
        var draft = Draft(3, "workspace") with { Ops = [PosDesignOp.Hide("pay")] };
        var w = Outbox().SaveAsync("acct", Key, draft, Ctx, Actor).Result;
        Assert.Equal((PosDesignSaveKind.Rejected, "required"), (w.Kind, w.Code));
        Assert.Empty(_frames);
    }
}
