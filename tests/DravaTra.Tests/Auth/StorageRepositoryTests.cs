/*
 * Exercises the account's storage over a signed-in session. Table codes are read through the cloud
 * and then through a local copy. The menu is kept in an on-disk cache that a later AuthServices on
 * the same data directory can see. Saga stores are reloaded from their files, and a revoked
 * session that the station keeps goes dormant. Each test gets one temporary directory and one
 * in-process auth cloud, and Dispose removes both.
 */
using System.Text.Json.Nodes;
using DravaTra.Stubs.AuthCloud;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Social;
using Garvora.Auth.Storage;
using Garvora.Core.Platform;
using Garvora.Platform;

namespace DravaTra.Tests.Auth;

/// <summary>Read-through of the account's files (cloud, local copy, disk cache) and the recovery of saga stores.</summary>
public sealed class StorageRepositoryTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own folder for the
    /// secret store, local copy database, cache and saga files.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("repos-").FullName;
    /// <summary>
    /// The cloud knows one account with these credentials and reports owner own-1, which is why
    /// every file key below starts with data/users/own-1; one test shortens expiresIn.
    /// </summary>
    private readonly AuthCloudStandIn _cloud = new("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };

    /// <summary>
    /// Builds a fresh set of auth services on the same folder each time it is called, so calling it
    /// again models a restart that reuses what was stored on disk. The brand points the API at the
    /// local cloud and names the data bucket "data", the prefix of the file keys.
    /// </summary>
    private AuthServices Services() => new(new AuthHttp(), new DpapiSecretStore(Path.Combine(_dir, "auth"), "test"),
        () => new BrandInfo { ApiBase = _cloud.ApiBase, WsUrl = "", AdminWebBase = "", Circuit = default, DataBucket = "data" },
        new SocialAppConfig("win-pos", "dravatra"), dataDir: _dir);

    /// <summary>The local copy kept in one scope, as the session's copy port keeps the signed-in person's.</summary>
    private sealed class Port(LocalCopy copy) : ILocalCopyPort
    {
        /// <summary>
        /// Read and Write both use the fixed scope "person", so the test can seed the copy directly
        /// with copy.Put under that scope.
        /// </summary>
        public LocalCopyFile? Read(string name) => copy.Get("person", name);
        public void Write(string name, string body, long fetchedAtMs) => copy.Put("person", name, body, fetchedAtMs);
    }

    [Fact]
    public async Task Tables_come_from_the_cloud_then_from_the_local_copy_and_a_deleted_file_reads_empty()
    {
        // Five codes go in. The takeaway code and the disabled one are expected to drop out, and
        // "b1" has no name, so its key is shown instead. The rest sort by location and then by
        // number, so "2" comes before "10".
        _cloud.Files["data/users/own-1/codes.json"] = """
            {"t10":{"name":"10","locationId":"L1"},"t2":{"name":"2","locationId":"L1","serviceChargeEnabled":true,"serviceChargeType":"fixed","serviceChargeValue":50},
             "qr":{"name":"Takeaway","locationId":"L1","type":"takeaway"},"off":{"name":"3","locationId":"L1","disabled":true},"b1":{"locationId":"L2"}}
            """;
        var auth = Services();
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        using var copy = new LocalCopy(Path.Combine(_dir, "copy.db"));
        // CopyingStorage sits between the cloud storage and the copy port, so a file read from the
        // cloud is written through the port and can be served from the copy later.
        var tables = new TablesRepository(new CopyingStorage(auth.Storage, new Port(copy)), auth.Sessions);

        var fresh = await tables.FetchTableCodesAsync();
        Assert.Equal(["L1:2", "L1:10", "L2:b1"], fresh.Select(t => t.LocationId + ":" + t.Name));
        Assert.Equal(("fixed", 50d), (fresh[0].ServiceChargeType, fresh[0].ServiceChargeValue));

        // The cloud still answers but the file is gone, and the result is empty rather than the
        // older body from the copy, so a deleted file wins over the local copy.
        _cloud.Files.Clear();
        Assert.Empty(await tables.FetchTableCodesAsync());

        // With the cloud disposed, the fetch can only be served from the local copy. The copy is
        // seeded with a different body, so the result shows where the answer came from, and the
        // "L1" argument keeps only that location.
        _cloud.Dispose();
        copy.Put("person", "data/users/own-1/codes.json", """{"t7":{"name":"7","locationId":"L1"}}""", 1);
        Assert.Equal("7", Assert.Single(await tables.FetchTableCodesAsync("L1")).Name);
    }

    [Fact]
    public async Task The_last_menu_is_on_disk_for_the_next_start_of_the_same_account()
    {
        _cloud.Files["data/users/own-1/locations/L1/menu.json"] = """{"categories":[{"id":"c1","name":"Soups"}]}""";
        var auth = Services();
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        using var copy = new LocalCopy(Path.Combine(_dir, "copy.db"));
        // Peek reads only the cache, so it is null before any fetch; FetchAsync then loads the
        // menu from the cloud and leaves it in auth.Cache.
        Assert.Null(new MenuRepository(auth.Storage, auth.Sessions, auth.Cache).Peek("L1"));
        Assert.Single((await new MenuRepository(auth.Storage, auth.Sessions, auth.Cache).FetchAsync("L1"))!.Categories);

        // A second AuthServices on the same folder, with no fetch of its own, still peeks the
        // menu, so the cache outlives the first instance.
        var next = Services();
        Assert.Single(new MenuRepository(next.Storage, next.Sessions, next.Cache).Peek("L1")!.Categories);
    }

    [Fact]
    public void A_saga_cut_short_is_found_again_after_a_restart_and_a_broken_file_is_set_aside()
    {
        // Every read of the clock moves it on by one, so each save is later than the one before.
        // The expected order s2, s1 follows from s1 being saved again last.
        var now = 100L;
        var store = new SagaStore(Path.Combine(_dir, "sagas", "sale"), () => now++);
        store.Save("s1", "fiscal-printed", new JsonObject { ["orderId"] = "o1" });
        store.Save("s2", "card-charged", new JsonObject { ["orderId"] = "o2" });
        store.Save("s3", "fiscal-printed", new JsonObject());
        // Once a saga is saved with SagaRecord.Done it no longer counts as pending, so s3 is
        // missing from the result.
        store.Save("s3", SagaRecord.Done, new JsonObject());
        store.Save("s1", "cloud-recorded", new JsonObject { ["orderId"] = "o1" });
        // A truncated JSON file must not stop the load: Pending is expected to skip it and rename
        // it with a .bad suffix.
        File.WriteAllText(Path.Combine(_dir, "sagas", "sale", "s4.json"), "{cut");

        // CreateDefault on the same data directory reopens the sagas/sale folder, as a restart
        // would, and reads the records the first store wrote.
        var pending = SaleSagaStore.CreateDefault(_dir).Pending();
        Assert.Equal(["s2:card-charged", "s1:cloud-recorded"], pending.Select(r => r.Id + ":" + r.Step));
        Assert.Equal("o1", pending[1].Data["orderId"]!.GetValue<string>());
        Assert.True(File.Exists(Path.Combine(_dir, "sagas", "sale", "s4.json.bad")));
    }

    [Fact]
    public async Task A_refused_session_kept_by_the_station_goes_dormant_with_its_identity()
    {
        // The token lifetime is cut from 3600 so that CurrentIdTokenAsync goes back to the cloud
        // after the revoke and meets the refusal there.
        _cloud.ExpiresIn = 30;
        var auth = Services();
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        // When RetainIdentityOnRevoke returns true, a refused session raises SessionDormant
        // instead of SessionRevoked. The owner id and the cache person key are kept, and the
        // asserts below check this.
        auth.Sessions.RetainIdentityOnRevoke = () => true;
        var (dormant, revoked) = (0, 0);
        auth.Sessions.SessionDormant += () => dormant++;
        auth.Sessions.SessionRevoked += (_, _) => revoked++;

        _cloud.Revoke();
        await Assert.ThrowsAsync<SignInException>(() => auth.Sessions.CurrentIdTokenAsync());
        Assert.Equal((1, 0), (dormant, revoked));
        Assert.False(await auth.Sessions.IsSignedInAsync());
        Assert.Equal("own-1", await auth.Sessions.CurrentOwnerIdAsync());
        // A new AuthServices reads the same person key from disk, so cached data stays tied to
        // this identity across a restart.
        Assert.Equal("acc-1/staff-1", Services().Sessions.CachePersonKey);
    }

    /// <summary>
    /// The cloud is stopped first. SQLite's pooled connections are then cleared so the database
    /// files are closed, and only after that is the folder deleted; pooled open connections could
    /// keep files locked and make the delete fail.
    /// </summary>
    public void Dispose()
    {
        _cloud.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }
}
