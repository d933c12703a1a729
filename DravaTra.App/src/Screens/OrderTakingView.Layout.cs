using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Support;
using DravaTra.App.Ui;
using DravaTra.Service.Appointments;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // The delivery editor's payment choice: the picker mounted into payHost writes it, the save reads it back.
    private string? _pay;
    private ContentControl payHost = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Shares the menu column out again after a resize: the top strip may take its share of the column less the
    /// control bar (a smaller share on short windows), never under <see cref="TopMinHeight"/>; the menu takes the rest.
    /// </summary>
    private void RedistributeRest()
    {
        if (_top.Parent is not ScrollViewer topScroll) return;
        var share = ActualHeight > 0 && ActualHeight < ShortHeight ? TopMaxShareShort : TopMaxShare;
        topScroll.MaxHeight = Math.Max(TopMinHeight, Math.Floor((_menuPane.ActualHeight - _bar.ActualHeight) * share));
    }

    /// <summary>Runs <paramref name="action"/> once, <paramref name="ms"/> milliseconds from now, on the UI thread.</summary>
    private void FocusAfter(int ms, Action action)
    {
        var timer = new DispatcherTimer(DispatcherPriority.Input, Dispatcher) { Interval = TimeSpan.FromMilliseconds(ms) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            // A view that left the window in the meantime takes no focus.
            if (IsLoaded) action();
        };
        timer.Start();
    }

    /// <summary>A tap on a menu tile or row: the floating numpad and the ticket sheet give way, so the pick lands on
    /// the ticket in view.</summary>
    private void OnTileClick()
    {
        if (_numpadPopup is { IsOpen: true }) CloseNumpadPopup(dismiss: true);
        CloseTicketSheet();
    }

    /// <summary>Puts exactly <paramref name="children"/> into <paramref name="panel"/>, in order; a panel already
    /// holding them is left alone, so reused rows keep their state and focus.</summary>
    private static void SetChildren(Panel panel, IReadOnlyList<UIElement> children)
    {
        var same = panel.Children.Count == children.Count;
        for (var i = 0; same && i < children.Count; i++) same = ReferenceEquals(panel.Children[i], children[i]);
        if (same) return;
        panel.Children.Clear();
        foreach (var child in children)
        {
            // A reused element may still sit in another panel; an element has one parent only.
            if (child is FrameworkElement { Parent: Panel old } && !ReferenceEquals(old, panel)) old.Children.Remove(child);
            panel.Children.Add(child);
        }
    }

    /// <summary>The delivery editor's payment picker: one segment per way to pay, the picked one checked.</summary>
    private void MountPayment()
    {
        payHost.Content = Ux.Segmented(Ux.Id("pos-delivery-pay"), DlTexts.PayLabel,
            [.. PosDeliveryPay.All.Select(m => (DeliveryPayLabel(m), m == _pay, (Action)(() =>
            {
                _pay = m;
                MountPayment();
            })))]);
    }

    /// <summary>
    /// The table picker over the location's floor: a free table seats the ticket, a busy one opens its bill.
    /// The floor plan and reservations are loaded while the picker shows what is already known.
    /// </summary>
    private async Task PickTableAsync()
    {
        if (_ui.Location?.Id is not { } loc) return;
        CloseTicketSheet();
        var state = new TablePickState { owner = this, hall = Session.Hall };
        state.view = new TablePickView(new TablePickView.Host(state.buildFloor, state.openBills, state.price,
            state.lineCount, state.hasTargetOrder, state.selectedTableId, p => { state.pick(p); state.close(); },
            state.close, Session.Locale));
        state.view.Loaded += state.onLoaded;
        state.view.Unloaded += state.onUnloaded;
        _shell.Open(state.view, "pos-table-pick", SheetPlacement.Right, 560);
        try { await Session.Hall.OpenAsync(loc, Session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException) { Session.Log.Warn("hall", "план зала для выбора стола", ex); }
    }
}
