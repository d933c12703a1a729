/*
 * Runs the return-by-network dialog, where the operator picks a chain location, types or scans a
 * receipt query, and the matching receipt from that location is shown with refund mode buttons.
 * Local functions share the captured state (where, result, error, loading, seq, picked), and every
 * change goes through Render, which derives both the find button's state and the body content from
 * it. DoSearch starts a remote pull whose callback is dropped when a newer search has begun.
 * Picking a mode stores the match and mode and closes the dialog, after which the refund is opened
 * in the receipts model and the receipts sheet is shown.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using DravaTra.Paper;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.OrderLifecycle;
using DravaTra.Scan;
using DravaTra.Service;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Taking;
using DravaTra.Wire;
using Garvora.Orders.Live;
using Garvora.Orders.Taking;
using Garvora.Core.Models;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ===================== КАРТОЧКА СЕТИ: поиск возврата по сети =

    private async Task NetworkReturnAsync(string? query = null)
    {
        var model = _shell.Models.Receipts;
        var t = model.NetworkTexts;
        var locations = model.NetworkLocations;
        // Without any network location there is nothing to search, so no dialog opens.
        if (locations.Count == 0) return;
        NetworkLocation? where = null;
        NetworkReturnResult? result = null;
        NetworkLookupError? error = null;
        var loading = false;
        // Numbers each search; a callback whose number is no longer current belongs to a
        // superseded search and is ignored.
        var seq = 0;
        (NetworkMatch, RefundMode)? picked = null;
        GarvoraDialog? dlg = null;
        var search = App.Ui.Ux.Input(App.Ui.Ux.Id("pos-network-return-search"),
            t.Intro, (query ?? "").Trim(), maxLength: 128);
        var whereHost = new ContentControl { IsTabStop = false, Focusable = false };
        var body = new ContentControl { IsTabStop = false, Focusable = false };
        Button? find = null;

        // Choosing a location clears the previous result and error and searches the current query
        // at that location straight away.
        void PickWhere()
        {
            whereHost.Content = App.Ui.Ux.Column(4,
                App.Ui.Ux.Heading(2, t.WhereLabel, id: App.Ui.Ux.Id("pos-network-return-where-title")),
                App.Ui.Ux.Column(4, locations.Select(l => In(App.Ui.Ux.Button(l.Name,
                        App.Ui.Ux.Id($"pos-network-return-where-{l.LocationId}"),
                        () => { where = l; result = null; error = null; DoSearch(); },
                        App.Ui.ButtonKind.Normal), 0)).ToArray()));
        }

        // The body shows the first case that holds: loading, a refund match, an error (a missing
        // target scope gets its own text), not found at the chosen location, else the intro hint.
        // Find needs a location, no running search, a non-blank query and no match shown yet.
        void Render()
        {
            find!.IsEnabled = where != null && !loading && search.Text.Trim().Length > 0
                && result?.Match == null;
            body.Content = loading ? Loading()
                : result is NetworkMatch.NetworkRefundMatch m ? MatchBody(m)
                : error != null ? Notice(error == NetworkLookupError.NO_TARGET_SCOPE
                    ? t.ErrNoScope : t.ErrUnavailable, App.Ui.BannerTone.Warning,
                    App.Ui.Ux.Id("pos-network-return-error"))
                : result is NetworkMatch.NotFound ? Notice(t.NotFound(where!.Name),
                    App.Ui.BannerTone.Neutral, App.Ui.Ux.Id("pos-network-return-not-found"))
                : Notice(t.Intro, App.Ui.BannerTone.Info,
                    App.Ui.Ux.Id("pos-network-return-hint"));
        }

        void DoSearch()
        {
            var loc = where;
            var q = search.Text.Trim();
            if (loc == null || q.Length == 0) return;
            // The state is reset and the loading view rendered before the call, so the spinner
            // replaces any earlier result or error while waiting.
            loading = true; result = null; error = null; var mine = ++seq; Render();
            Ctl.PullNetworkReturnAsync(model.OperatorName, loc.LocationId, q, Session.Life, r =>
            {
                // Example: searches 3 and 4 start in quick succession; when 3 answers, seq is
                // already 4, so its result is discarded.
                if (mine != seq) return;
                loading = false;
                if (r.Error != null) { error = r.Error; result = null; Render(); return; }
                // A failed history comparison does not stop the match from showing; it only
                // flashes a note naming the location.
                if (r.HistoryError != null)
                    Session.ShowFlash(t.HistoryUnavailable(
                        loc.Name + " — " + DiagnosticsStrings.HistoryComparisonFailed(r.HistoryError)));
                result = r.Value;
                // When nothing was found and Looks.AbUuid accepts the query, an extra flash is
                // shown beside the not-found body.
                if (r.Value is NetworkMatch.NotFound && Looks.AbUuid(q))
                    Session.ShowFlash(OrdersStrings.NetIdNotLocal);
                foreach (var w in r.Warnings) Session.ShowFlash(w);
                Render();
            });
        }

        // Shows the number, the date, a status banner (a warning when consumed), the receipt, and
        // notices for an inconsistency or audio arrivals when present. Mode buttons appear only
        // when the receipt is not consumed and its host has a warehouse.
        Widget MatchBody(NetworkMatch.NetworkRefundMatch m)
        {
            var con = m.Consumed ? t.StatusConsumed : t.StatusIncome;
            // Each mode button records the match with its mode and closes the dialog, so the code
            // after ShowAsync can open the refund.
            Widget Mode(RefundMode mode) =>
                In(App.Ui.Ux.Button(OrdersStrings.KindName(mode), RefundModeId(mode),
                    () => { picked = (m, mode); dlg?.Close(); },
                    App.Ui.ButtonKind.Primary), 0);
            Widget Modes(IReadOnlyList<RefundMode> modes) =>
                App.Ui.Ux.Column(4, modes.Select(Mode).ToArray());
            return App.Ui.Ux.Column(8,
                App.Ui.Ux.Heading(2, $"№ {m.Doc.OrderId}", id: "pos-network-return-doc"),
                Text(m.Host.DocumentDateText ?? ReceiptsStrings.Dash, App.Ui.TextStyle.Muted),
                Notice(string.IsNullOrEmpty(m.Doc.Status) ? con : m.Doc.Status + " · " + con,
                    m.Consumed ? App.Ui.BannerTone.Warning : App.Ui.BannerTone.Success,
                    App.Ui.Ux.Id("pos-network-return-doc-header")),
                ReceiptView.Render(m.Receipt, m.Host,
                    replayTestId: App.Ui.Ux.Id("pos-network-return-receipt")),
                App.Ui.Ux.Clip(m.Host.Consistency is { Consistent: false } err
                    ? Notice(err.Message, App.Ui.BannerTone.Warning,
                        App.Ui.Ux.Id("pos-network-return-inconsistent"))
                    : App.Ui.WidgetTree.None()),
                App.Ui.Ux.Clip(m.Audio is { Arrivals.Count: > 0 } ? AudioPreview(
                    m.Audio.Arrivals.Select(a => new AudioRow(a.Name, a.Size)).ToArray(),
                    t.PreviewTitle) : App.Ui.WidgetTree.None()),
                m.Consumed ? EmptyBlock(t.ConsumedHint, Id("pos-network-return-consumed"))
                    : App.Ui.WidgetTree.None(),
                m.Consumed || m.Host.Warehouse == null ? App.Ui.WidgetTree.None() : Modes(m.Modes));
        }

        find = App.Ui.Ux.Button(t.Search, "pos-network-return-find", DoSearch,
            App.Ui.ButtonKind.Primary, enabled: true);
        // Editing the query drops the shown result and error, which lets find run again for the
        // new text.
        search.TextChanged += (_, _) => { result = null; error = null; Render(); };
        search.KeyDown += (_, e) =>
        {
            // Enter searches only while find is enabled, so it keeps the same preconditions as the
            // button.
            if (e.Key is System.Windows.Input.Key.Enter && find.IsEnabled)
            { DoSearch(); e.Handled = true; }
        };

        PickWhere();
        Render();
        // No location is chosen yet here, so DoSearch returns without searching; the handed-in
        // query stays in the field until a location is picked.
        if ((query ?? "").Trim().Length > 0) DoSearch();

        dlg = new GarvoraDialog
        {
            Title = "🏬 " + t.Title,
            Content = App.Ui.Ux.Column(8, App.Ui.Ux.Split(search, find), whereHost, body),
            ShowSecondary = false,
            PrimaryText = t.Close,
            PrimaryTestId = "pos-network-return-close",
        };
        // A dialog that was not confirmed, or was closed without a picked mode, ends here.
        if (!await GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-network-return-modal"))
            || picked is not { } chosen) return;
        model.OpenNetworkRefund(chosen.Item1, chosen.Item2, _shell.NetworkRecordContour(chosen.Item1.LocationId));
        model.LoadAsync();
        _shell.Open(new ReceiptsView(_shell, model), "receipts",
            App.Ui.SheetPlacement.Right, 600);
    }
}
