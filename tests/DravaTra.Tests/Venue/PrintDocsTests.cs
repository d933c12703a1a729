/*
 * Tests print-document settings kept in one location file: resolving the master, workspace and
 * station levels plus one-time values, turning the result into paper settings, and a pending-edit
 * queue that is written back to storage. File parses a new copy of a rev-4 document on each call,
 * with a bar printer group and precheck settings at all three levels. The sync test connects
 * PosPrintDocsWriter to an in-memory store that returns that text and to a sender that records
 * frames, and keeps edits in a pending file under a temp directory.
 */
using System.Text.Json.Nodes;
using DravaTra.Print;
using Garvora.Core.Storage;
using Garvora.Orders.Bill;

namespace DravaTra.Tests.Venue;

public sealed class PrintDocsTests
{
    private static JsonObject File() => JsonNode.Parse("""
        {"rev":4,"appearance":{"printerGroups":[{"id":"bar","name":"Bar","printers":[{"deviceId":"p-bar","name":"Bar printer"}]}]},
         "printDocs":{"master":{"pos.precheck":{"copies":2,"font":{"face":"b"},"blocks":{"waiter":false}}},
                      "workspaces":{"ws1":{"pos.precheck":{"copies":3,"printer":{"mode":"group","groupId":"bar"}}}},
                      "stations":{"dev1":{"pos.precheck":{"lang":{"second":"guest"}}}}}}
        """)!.AsObject();

    [Fact]
    public void A_document_resolves_narrow_levels_over_wide_ones_and_prints_as_its_settings_say()
    {
        // Resolves for workspace ws1 and station dev1, with a one-time rotate of 90.
        var r = PosPrintDocResolver.Resolve("pos.precheck", File(), new PrintDocResolveContext("ws1", "dev1", new JsonObject { ["rotate"] = 90 }));
        var eff = r.Effective;
        // Copies 3 from the workspace beat the master's 2; face b comes from master; size normal
        // and logo on are defaults; waiter is turned off by master.
        Assert.Equal((3, "b", "normal", false, true, 90), (eff.Copies, eff.Font.Face, eff.Font.Size, eff.Block("waiter"), eff.Block("logo"), eff.Rotate));
        Assert.Equal(("workspace", "master", "station", "default", "oneTime"),
            (r.Provenance!["copies"], r.Provenance["font.face"], r.Provenance["lang.second"], r.Provenance["font.size"], r.Provenance["rotate"]));
        // Lists the levels that set this document at all, in order from widest to narrowest.
        Assert.Equal([PrintDocLevel.Master, PrintDocLevel.Workspace, PrintDocLevel.Station], PosPrintDocResolver.Overrides("pos.precheck", File(), "ws1", "dev1"));

        // The workspace printer names group "bar", and the file's printer groups resolve it to
        // device p-bar.
        var ap = PosPrintDocPaper.FromResolved(r, File());
        Assert.Equal((3, "b", "p-bar", false), (ap.Copies, ap.FontFace, ap.Printer!.DeviceId, ap.Block("waiter", true)));
        // The expected pair takes ka and en from the arguments in place of the ru default.
        var langs = PosPrintDocPaper.Langs(ap, new ReceiptLang.Langs("ru", null), "ka", "ru", "en", null);
        Assert.Equal(new ReceiptLang.Langs("ka", "en"), langs);
        // With nothing applied, the default instance passed in comes back unchanged.
        Assert.Same(langs, PosPrintDocPaper.Langs(PrintDocApplied.None("pos.precheck"), langs, null, "ru", null, null));
    }

    [Fact]
    public async Task An_edit_waits_on_the_register_until_written_and_a_path_changed_elsewhere_is_a_conflict()
    {
        var dir = Path.Combine(Path.GetTempPath(), "print-docs-" + Guid.NewGuid().ToString("N"));
        var pending = new PosPrintDocsPending(Path.Combine(dir, "print-docs-pending.json"));
        // The store returns the original rev-4 text for any bucket and key, so master copies
        // always reads 2 there.
        var cloud = new Store(File().ToJsonString());
        var frames = new List<string>();
        var sync = new PosPrintDocsSync(new PosPrintDocsWriter(cloud, () => "data", (f, _) => { frames.Add(f); return Task.FromResult(true); }, null, null), pending);
        const string copies = "printDocs/master/pos.precheck/copies";

        // The second object holds the value the edit expects to find; the stored value is 2, so
        // this edit can apply.
        pending.Add("loc-1", new PrintDocsEdit(new JsonObject { [copies] = 4 }, new JsonObject { [copies] = 2 }));
        // Before flushing, the overlay already shows the pending value of 4.
        Assert.Equal(4, PrintDocsEdit.At(pending.Overlay("loc-1", File()), copies)!.GetValue<int>());
        Assert.Equal(PrintDocsCloudStatus.Pending, pending.Status("loc-1"));
        var saved = await sync.FlushAsync("users/o/view.json", "loc-1", default);
        Assert.Equal(PrintDocsSaveKind.Saved, saved.Kind);
        // Saving raises rev from 4 to 5.
        Assert.Equal(5, JsonNode.Parse(saved.Text!)!["rev"]!.GetValue<int>());
        Assert.Equal(4, JsonNode.Parse(Assert.Single(frames))!["set"]![copies]!.GetValue<int>());
        Assert.Equal(PrintDocsCloudStatus.Clean, pending.Status("loc-1"));

        // This edit expects 3, but the store still returns 2, so the flush reports a conflict.
        pending.Add("loc-1", new PrintDocsEdit(new JsonObject { [copies] = 1 }, new JsonObject { [copies] = 3 }));
        Assert.Equal(PrintDocsSaveKind.Conflict, (await sync.FlushAsync("users/o/view.json", "loc-1", default)).Kind);
        Assert.Equal((PrintDocsCloudStatus.Conflict, PrintDocsSaveKind.Conflict), (pending.Status("loc-1"), pending.Last("loc-1")));
        // A location in conflict stays listed until it is discarded.
        Assert.Equal(["loc-1"], pending.Locations());
        await sync.DiscardAsync("loc-1", default);
        Assert.Empty(pending.Locations());
        // A path with an empty segment makes the edit invalid.
        Assert.False(new PrintDocsEdit(new JsonObject { ["printDocs//x"] = 1 }, []).IsValid());
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// An in-memory IS3Storing that ignores bucket and key.
    /// </summary>
    private sealed class Store(string text) : IS3Storing
    {
        public Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) => Task.FromResult(text);
    }
}
