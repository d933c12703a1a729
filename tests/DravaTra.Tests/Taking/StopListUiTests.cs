/*
 * Checks that PosStopListUi is an immutable value. The same started state is finished twice: while
 * the sheet is open, the error shows in the sheet, and once it is closed, the error comes back as
 * a toast.
 */
using DravaTra.App.Ui;

namespace DravaTra.Tests.Taking;

/// <summary>The stop-list sheet's state across a stop write.</summary>
public sealed class StopListUiTests
{
    [Fact]
    public void A_failed_write_shows_in_the_open_sheet_and_as_a_toast_once_it_is_closed()
    {
        var open = new PosStopListUi().Opened().Started("item-1");
        Assert.Equal("item-1", open.BusyItemId);

        var (shown, toast) = open.Finished("offline");
        Assert.Null(shown.BusyItemId);
        Assert.Equal("offline", shown.Error);
        Assert.Null(toast);

        // open is reused here, so this Finished starts from the state before the first one.
        var (closed, toast2) = open.Closed().Finished("offline");
        Assert.Null(closed.Error);
        Assert.Equal("offline", toast2);
        Assert.Null(shown.Opened().Error);
    }
}
