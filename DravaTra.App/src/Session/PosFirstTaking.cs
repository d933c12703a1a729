using System.Threading;
using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>
/// The first taking after the place screen resolves (OF-64 / 7.139): a terminal that never saw
/// the catalogue (first use) or lost it (an update installed meanwhile) cannot take anything, so
/// it stays on the start state, waits for the catalogue, and opens the tile screen the moment it
/// is there. Every poll asks again, so the screen follows the place list live; a cancel —
/// leaving for the manager menu or closing — ends it.
/// </summary>
public static class PosFirstTaking
{
    /// <summary>
    /// 40 polls of 200 ms bound the wait at about 8 seconds.
    /// </summary>
    public static readonly TimeSpan LocationPoll = TimeSpan.FromMilliseconds(200);

    /// <summary>Polls done before giving up, as a cap delivered to every caller.</summary>
    public const int LocationPolls = 40;

    /// <summary>Waits for the catalogue, then opens the first taking. <c>false</c> when the wait
    /// was cancelled or the place list did not arrive within the bound.</summary>
    public static async Task<bool> OpenAsync(
        Func<bool> hasLocations, Func<bool> takingActive, Action startNewOrder,
        CancellationToken ct)
    {
        try
        {
            // The place list is checked before each delay, so a ready list opens with no wait.
            for (var i = 0; i < LocationPolls && !hasLocations(); i++)
            {
                await Task.Delay(LocationPoll, ct);
            }
        }
        catch (OperationCanceledException)
        {
            return false;
        }

        // A cancel can land after the last delay. An already active taking must not be replaced by
        // a second one.
        if (ct.IsCancellationRequested || !hasLocations() || takingActive())
        {
            return false;
        }

        startNewOrder();
        return true;
    }

    /// <summary>
    /// The picked place's table codes that were not in <paramref name="t"/>'s list at the click
    /// and have arrived since (7.139). The same places come back and the description is not part
    /// of equality, so an unchanged snapshot hands out its own list instance uncopied; the result
    /// depends on (<paramref name="t"/>, <paramref name="codes"/>) only — a callback that paints
    /// later still lands this strip under the place the taking shows now.
    /// </summary>
    public static TakingUi WithLateTables(TakingUi t, IReadOnlyList<Garvora.Orders.Hall.TableCode> codes)
    {
        if (!t.Active || t.Location?.Id is not { } loc)
        {
            return t;
        }

        var late = codes.Where(c => c.LocationId == loc).ToArray();
        // An equal list returns the same snapshot, so nothing downstream sees a change.
        return late.SequenceEqual(t.AvailableTables) ? t : t with { AvailableTables = late };
    }
}
