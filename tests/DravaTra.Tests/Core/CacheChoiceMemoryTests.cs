/*
 * Tests of the choice memory book: a remembered choice is saved as JSON through the store and read
 * back by a new book. It is recalled only while still offered, and is cleared by a shift close or
 * a move to another location, while the same location keeps it.
 */
using DravaTra.Controller;
using Garvora.Core.Cache;

namespace DravaTra.Tests.Core;

public sealed class CacheChoiceMemoryTests
{
    /// <summary>
    /// In-memory store that keeps the last JSON saved.
    /// </summary>
    private sealed class Prefs : IPosChoiceMemoryStore
    {
        public string? Json;
        public string? Load() => Json;
        public void Save(string json) => Json = json;
    }

    private static readonly PosChoiceScope Scope = new(CacheScopes.Hash("cafe"), "loc1", "inst", null, "op1");

    [Fact]
    public void Remembered_choice_survives_a_new_book_and_a_shift_close_clears_it()
    {
        var prefs = new Prefs();
        var book = new PosChoiceMemoryBook(prefs, Scope);
        book.Apply(PosChoiceMemoryEvent.ShiftOpen("s1"));
        book.Remember("orderType", "pickup");
        // A second book built from the scope parsed out of the saved JSON recalls the choice and
        // the shift id.
        var again = new PosChoiceMemoryBook(prefs, PosChoiceMemory.FromJson(prefs.Json)!.Scope);
        Assert.Equal("pickup", again.RecallForNewTicket("orderType", ["dine-in", "pickup"]));
        Assert.Null(again.RecallForNewTicket("orderType", ["dine-in"]));   // no longer offered
        Assert.Equal("s1", again.State.ShiftId);
        again.Apply(PosChoiceMemoryEvent.ShiftClose());
        // After the shift close, a fresh book on the same store recalls nothing.
        Assert.Null(new PosChoiceMemoryBook(prefs, Scope).RecallForNewTicket("orderType", ["pickup"]));
    }

    [Fact]
    public void Moving_to_another_location_starts_a_clean_page_but_the_same_location_keeps_it()
    {
        var book = new PosChoiceMemoryBook(new Prefs(), Scope);
        book.Remember("orderType", "pickup");
        // Applying the current location leaves the memory as it was.
        book.Apply(PosChoiceMemoryEvent.Location("loc1"));
        Assert.Equal("pickup", book.RecallForNewTicket("orderType", ["pickup"]));
        // A different location moves the scope to it and clears the remembered choices.
        book.Apply(PosChoiceMemoryEvent.Location("loc2"));
        Assert.Equal("loc2", book.State.Scope.LocationId);
        Assert.Null(book.RecallForNewTicket("orderType", ["pickup"]));
    }

    [Fact]
    public void Unreadable_memory_is_no_memory() =>
        Assert.Null(PosChoiceMemory.FromJson("{\"scope\":null}") ?? PosChoiceMemory.FromJson("not json"));
}
