/*
 * Covers the hall: the pure reservation timeline and booking validation, the hall panel loading a
 * location from the signed-in account's stored files, and the walk-in waitlist. The signed-in
 * tests share one temp directory for the secret store, the data directory and the SQLite journal.
 * They sign in against a local auth server whose API base is read through a delegate, which lets
 * the waitlist test move later requests elsewhere after sign-in. All times are built in UTC on one
 * fixed day, so venue-local hours equal UTC hours.
 */
using System.Text.Json.Nodes;
using DravaTra.Data;
using DravaTra.Hall;
using DravaTra.Hall.Timeline;
using DravaTra.Hall.Waitlist;
using DravaTra.Stubs.AuthCloud;
using DravaTra.Stubs.CloudApi;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Social;
using Garvora.Auth.Storage;
using Garvora.Core.Cache;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Platform;
using Garvora.Sync;

namespace DravaTra.Tests.Operations;

/// <summary>The hall: reservations on the panel and the timeline, and the walk-in queue.</summary>
public sealed class HallTests : IDisposable
{
    /// <summary>
    /// A per-instance temp directory that holds the secret store, the account data and the journal
    /// database.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("hall-").FullName;
    private readonly AuthCloudStandIn _auth = new("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
    private static readonly TimeZoneInfo Utc = TimeZoneInfo.Utc;
    private const string Day = "2030-05-04";

    /// <summary>
    /// Converts an hour and minute on the test day to UTC milliseconds; because the zone is UTC,
    /// At(14) is simply 14:00.
    /// </summary>
    private static long At(int h, int m = 0) => ReservationTimeline.VenueLocalToUtc(Day, h, m, Utc);

    /// <summary>
    /// Builds a two-guest booking starting at hour h on the test day; a null table leaves it
    /// unassigned.
    /// </summary>
    private static Reservation Rsv(string id, string? table, int h, int minutes, string status = "confirmed") =>
        new() { Id = id, Name = "Guest " + id, PartySize = 2, CodeId = table, Start = HallLogic.Iso(At(h)), DurationMinutes = minutes, Status = status };

    /// <summary>
    /// The apiBase delegate is invoked inside the brand factory rather than read once, so its value
    /// can change between calls.
    /// </summary>
    private async Task<AuthServices> SignedInAsync(Func<string> apiBase)
    {
        var auth = new AuthServices(new AuthHttp(), new DpapiSecretStore(Path.Combine(_dir, "auth"), "test"),
            () => new BrandInfo { ApiBase = apiBase(), WsUrl = "", AdminWebBase = "", Circuit = default, DataBucket = "data" },
            new SocialAppConfig("win-pos", "dravatra"), dataDir: _dir);
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        return auth;
    }

    [Fact]
    public void Timeline_puts_overlapping_bookings_on_lanes_marks_the_conflict_and_the_busy_table()
    {
        var tables = new[] { new TableCode("t1", "1", "L1", false, "percentage", 0), new TableCode("t2", "2", "L1", false, "percentage", 0) };
        var bookings = new[] { Rsv("a", "t1", 18, 120), Rsv("b", "t1", 19, 60), Rsv("c", "t2", 12, 60, "cancelled"), Rsv("d", null, 20, 90) };
        // An open order on t2 created at 13:00 makes t2 busy at 14:00, even though t2's only
        // booking is cancelled.
        var open = new[] { new OrderSummary { OrderId = "o1", LocationId = "L1", Status = "open", QrCode = "t2", CreatedAt = HallLogic.Iso(At(13)) } };
        var model = ReservationTimeline.Build(new ReservationTimelineInput(Day, Utc, tables, bookings,
            ReservationTimeline.OpenOrdersOf(open, "L1"), At(14), 10, 24));

        // The window runs from 10 to 24, giving 15 hour marks, and now at 14:00 sits 4/14 of the
        // way along. The cancelled booking c is not counted, which leaves 3.
        Assert.Equal((15, 3, 4d / 14), (model.Hours.Count, model.ReservationCount, model.Now));
        var t1 = model.Rows[0];
        // Booking a runs 18:00 to 20:00 and b runs 19:00 to 20:00 on t1, so they overlap: two
        // lanes, with both bars flagged.
        Assert.Equal((2, true), (t1.Lanes, t1.Bars.All(b => b.Conflict)));
        Assert.Equal([0, 1], t1.Bars.Select(b => b.Lane));
        Assert.True(model.Rows[1].BusyNow); // the bill at table 2
        Assert.Equal("", model.Rows[2].TableId); // bookings without a table get their own row
        Assert.Equal(At(14, 15), ReservationTimeline.DefaultSlot(model, At(14, 5)));
        // 7.6/14 of the 10 to 24 window is 10 + 7.6 = 17.6 hours, or 17:36, which is expected to
        // land on the 17:30 slot.
        Assert.Equal(At(17, 30), ReservationTimeline.SlotStart(model, 7.6 / 14));

        var draft = new TimelineDraft("t1", "1", At(17), 90, 4, "Ivan", "", null);
        // A 90-minute draft at 17:00 on t1 ends at 18:30 and collides with booking a at 18:00.
        // Moved to 16:00, it ends at 17:30 and passes.
        Assert.Equal(TimelineDraftError.Overlap, TimelineBooking.Validate(draft, bookings, null));
        Assert.Null(TimelineBooking.Validate(draft with { StartMs = At(16) }, bookings, null));
        // 51 guests is outside the accepted party range.
        Assert.Equal(TimelineDraftError.PartyRange, TimelineBooking.Validate(draft with { PartySize = 51 }, bookings, null));
        Assert.True(TimelineBooking.CanMoveTo(bookings[3], "t1", bookings)); // 20:00 starts as the 18:00 booking ends
        // A 30-minute booking at 19:00 falls inside both a and b on t1.
        Assert.False(TimelineBooking.CanMoveTo(Rsv("e", null, 19, 30), "t1", bookings));
        // A draft made from booking a with only the party size changed yields a patch holding just
        // that one key.
        var patch = TimelineBooking.EditPatch(bookings[0], TimelineBooking.DraftOf(bookings[0], "1") with { PartySize = 3 })!;
        Assert.Equal("""{"partySize":3}""", patch.ToJsonString());
    }

    [Fact]
    public async Task Hall_panel_loads_the_location_and_journals_reservation_changes()
    {
        // Seeds the account's stored files directly: table code t1 in location L1 and one
        // reservation there.
        _auth.Files["data/users/own-1/codes.json"] = """{"t1":{"name":"1","locationId":"L1"}}""";
        _auth.Files["data/users/own-1/locations/L1/reservations.json"] = "[" + System.Text.Json.JsonSerializer.Serialize(Rsv("a", "t1", 18, 120),
            Garvora.Core.Json.GarvoraJson.Options) + "]";
        var auth = await SignedInAsync(() => _auth.ApiBase);
        var journal = new CommandJournal(new SqliteCommandStore(Path.Combine(_dir, "j.db")), "acc-1");
        // The first argument is passed as null. The panel runs on the four repositories, and
        // reservation writes signal through the journal.
        var hall = HallPanelController.For(null!, new HallPanelData(new TablesRepository(auth.Storage, auth.Sessions),
            new FloorPlanRepository(auth.Storage, auth.Sessions), new ReservationsRepository(auth.Storage, auth.Sessions, new SyncSignals(() => journal)),
            new TableStatusRepository(auth.Storage, auth.Sessions)));

        await hall.OpenAsync("L1");
        var a = Assert.Single(hall.State.Value.Reservations);
        Assert.Equal(("1", false), (Assert.Single(hall.State.Value.TableCodes).Name, hall.State.Value.LoadFailed));

        // The guest name is given with surrounding spaces and comes back trimmed; a new booking
        // starts confirmed.
        var created = await hall.CreateReservationAsync(TimelineBooking.Input(new TimelineDraft("t1", "1", At(21), 60, 2, " Oleg ", "", null)));
        Assert.Equal(("Oleg", "confirmed"), (created!.Name, created.Status));
        Assert.True(await hall.SeatReservationAsync(a));
        Assert.False(await hall.ConfirmReservationAsync(hall.State.Value.Reservations[0])); // seated: nothing to confirm
        Assert.Equal("seated", hall.State.Value.Reservations[0].Status);
        // Creating and seating each journal one command, while the refused confirm adds none, so
        // exactly two records exist and the status one is routed as a reservation signal.
        Assert.Equal(["reservation.create", "reservation.status"], (await journal.SnapshotAsync()).Select(r => r.Type));
        Assert.Equal("signal:reservation", (await journal.SnapshotAsync())[1].Route);
    }

    [Fact]
    public async Task Waitlist_keeps_queue_order_times_no_shows_and_seats_at_the_best_free_table()
    {
        await using var api = await CloudApiServer.StartAsync();
        // Sign-in uses the auth server's base; the closure reads this local, so the reassignment
        // below redirects the session's later requests.
        var apiBase = _auth.ApiBase;
        var auth = await SignedInAsync(() => apiBase);
        apiBase = api.ApiBase; // signed in; the queue's reads and writes go to the money API
        var now = At(19);
        // A panel with no repositories is enough here, because the waitlist gets its bookings,
        // online state and clock from delegates.
        var hall = HallPanelController.For(null!, new HallPanelData(null!, null!, null!, null!));
        IReadOnlyList<Reservation> rsv = [Rsv("r1", "t2", 19, 120)];
        // now is a captured local, so advancing it moves the waitlist's clock.
        var wl = WaitlistController.ForHall(new WaitlistRepository(auth.Storage, auth.Sessions), hall, (_, _) => Task.FromResult(rsv), () => true, () => now);

        await wl.OpenAsync("L1");
        Assert.False(await wl.AddAsync(wl.NewDraft() with { Name = " " }));
        Assert.Equal(WaitlistError.NameRequired, wl.State.Value.Error);
        Assert.True(await wl.AddAsync(wl.NewDraft() with { Name = "Ann", PartySize = 4 }));
        // One minute later, so the second guest joins after the first and gets ticket 2.
        now += 60_000;
        Assert.True(await wl.AddAsync(wl.NewDraft() with { Name = "Bob", PartySize = 2 }));
        var queue = WaitlistLogic.Active(wl.State.Value.File.Entries);
        Assert.Equal(["Ann", "Bob"], queue.Select(e => e.Name));
        Assert.Equal((1, 2), (queue[0].TicketNo, queue[1].TicketNo));
        Assert.Equal(new WaitlistSummary(2), wl.Summary());

        await wl.InviteAsync(queue[0]);
        var ann = WaitlistLogic.Active(wl.State.Value.File.Entries)[0];
        // Inviting starts a 10-minute no-show window. Twelve minutes later it reads -2, so the
        // value goes below zero instead of stopping at zero.
        Assert.Equal(10, WaitlistLogic.NoShowMinutesLeft(ann, now, 10));
        Assert.Equal(-2, WaitlistLogic.NoShowMinutesLeft(ann, now + 12 * 60_000, 10));
        // The first guest joined at 19:00, so at 19:13 they have waited 13 minutes.
        Assert.Equal(13, WaitlistLogic.WaitedMinutes(queue[0], At(19, 13)));

        var codes = new[] { new TableCode("t1", "1", "L1", false, "percentage", 0), new TableCode("t2", "2", "L1", false, "percentage", 0),
            new TableCode("t3", "3", "L1", false, "percentage", 0) };
        // The floor plan places t3 as a bar seat; t1 and t2 have no plan elements.
        var plan = new LocationFloorPlan { Halls = [new HallPlan { Elements = [new FloorElement { Id = "e1", Kind = "bar-seat", CodeId = "t3" }] }] };
        var free = WaitlistLogic.FreeTables(plan, [], rsv, codes, new Dictionary<string, string> { ["t1"] = "cleaning" }, now);
        Assert.Equal(["t3"], free.Select(f => f.CodeId)); // t1 is being cleaned, t2 has a booking running
        var soon = WaitlistLogic.SoonReserved([Rsv("r2", "t3", 20, 60)], 90, now, 120);
        Assert.Null(WaitlistLogic.SuggestTable(free, 1, soon)); // the only seat is booked within a turn

        Assert.Null(await wl.SeatAsync(ann, new WaitlistFreeTable("t2", "2", 0))); // a booking holds it now
        // Seating at t3 returns that table's label and moves the guest from the active queue into
        // history.
        Assert.Equal("3", (await wl.SeatAsync(ann, free[0]))!.Label);
        Assert.Equal(["Bob"], WaitlistLogic.Active(wl.State.Value.File.Entries).Select(e => e.Name));
        Assert.Equal("seated", WaitlistLogic.History(wl.State.Value.File.Entries)[0].Status);
    }

    public void Dispose() => _auth.Dispose();
}
