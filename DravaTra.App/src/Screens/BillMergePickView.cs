/*
 * Shows a sheet for merging or transferring bills at one table, in two steps. The pick step lists
 * open bills with pull/push buttons and free tables as buttons. Choosing one stores it in _confirm
 * and switches to a confirm step, which may start an async precheck. Confirming awaits the
 * injected run delegate: on success the sheet closes, on failure it stays on the confirm step.
 * Render rebuilds the body and footer each time from _confirm, _precheck and _busy, so every state
 * change must be followed by a Render call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Hall.Timeline;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens
{
    /// <summary>Verilen masa için hesap seçimi. Birleştir/devret asla doğrudan çalışmaz: önce açıklamalı yeniden onay
    /// (yanlış masa tuşu tek yanlış vuruşla birleştirmez), ağ gerektiren işlemde çevrimdışıysa düğmeler basılamaz hâle gelir.</summary>
    public sealed class BillMergePickView : UserControl, IPosSheet
    {
        readonly BillMergeOptions _o;
        readonly PosHallTimelineTexts _t;
        readonly Func<bool> _online;
        readonly Func<double, string> _money;
        /// <summary>
        /// The precheck result is used only as a flag: any non-null string shows a warning banner,
        /// and its text is never displayed.
        /// </summary>
        readonly Func<BillMergeChoice, Task<string>> _precheckOf;
        /// <summary>
        /// Returns true when the operation completed, which closes the sheet; false keeps the
        /// confirm step open for retry or back.
        /// </summary>
        readonly Func<BillMergeChoice, Task<bool>> _run;
        readonly Action _close;
        readonly ContentControl _body;
        readonly ContentControl _footer;

        /// <summary>
        /// Non-null means the confirm step is showing. Its reference identity also tells PickAsync
        /// whether a finished precheck still belongs to the current choice.
        /// </summary>
        BillMergeChoice _confirm;
        string _precheck;
        /// <summary>
        /// True while _run is awaited. It blocks dismissal, Back, the frame's close, the back and
        /// confirm buttons, and a second confirmation.
        /// </summary>
        bool _busy;

        public BillMergePickView(BillMergeOptions options, PosHallTimelineTexts texts, Func<bool> online,
            Func<double, string> money, Func<BillMergeChoice, Task<string>> precheckOf,
            Func<BillMergeChoice, Task<bool>> run, Action close)
        {
            _o = options;
            _t = texts;
            _online = online;
            _money = money;
            _precheckOf = precheckOf;
            _run = run;
            _close = close;
            Content = PosSheet.Frame("🔀 " + texts.MergeTitle, _body = new ContentControl {IsTabStop = false, Focusable = false},
                () =>
                {
                    // The frame's close button is ignored while an operation is running.
                    if (!_busy)
                        close();
                }, "pos-merge-sheet", _footer = new ContentControl {IsTabStop = false, Focusable = false}, "pos-merge-close");
            // Renders the pick step at once, because _confirm starts null.
            Render();
        }

        /// <summary>İşlem sürüyorken panel kapatılmaz.</summary>
        public bool CanDismiss => !_busy;

        /// <summary>Geri: önce açıklamalı onayı kapat, panel açık kalır. İşlem sürerken yutulur.</summary>
        public bool OnBack()
        {
            // While busy, returns true so Back is swallowed with no change. On the pick step it
            // returns false so the host handles Back itself.
            if (_confirm == null || _busy) return _busy;
            _confirm = null;
            Render();
            return true;
        }

        /// <summary>ENTER: onay adımında onay verir; seçim adımında yapacak bir şey yoktur.</summary>
        public bool OnEnter()
        {
            if (_confirm == null) return false;
            // Not awaited. ConfirmAsync re-checks _busy, so repeated Enter presses cannot start a
            // second run.
            _ = ConfirmAsync();
            return true;
        }

        async Task PickAsync(BillMergeChoice choice)
        {
            _confirm = choice;
            // Clears the previous choice's precheck result so its warning does not appear for the
            // new choice.
            _precheck = null;
            Render();
            // A null target means this choice needs no precheck, so the confirm step stays as
            // already rendered.
            if (BillMergePick.PrecheckTarget(_o, choice) == null)
                return;
            _precheck = await _precheckOf(choice);
            // Re-renders only if the user has not gone back or picked another choice while the
            // precheck was pending.
            if (ReferenceEquals(_confirm, choice))
                Render();
        }

        async Task ConfirmAsync()
        {
            // Takes a local copy so the run uses the choice that was shown, even if _confirm
            // changes later.
            var c = _confirm;
            if (c == null || _busy) return;
            // Çevrimdışı iken ağ gerektiren işlem asla çalışmaz — düğme de basılamaz.
            if (BillMergePick.NeedsNetwork(c.Kind) && !_online()) return;
            _busy = true;
            // Renders the loading box and disables both footer buttons before the await.
            Render();
            var done = false;
            try
            {
                done = await _run(c);
            }
            finally
            {
                // Resets in finally so a throwing _run does not leave the sheet stuck busy. The
                // exception then skips the re-render below.
                _busy = false;
            }
            if (done)
                _close();
            else
                Render();
        }

        void Render()
        {
            if (_confirm != null)
                RenderConfirm(_confirm);
            else
                RenderPick();
        }

        void RenderPick()
        {
            // Online state is read once per render, so the buttons do not change until the next
            // Render.
            var online = _online();
            var column = new StackPanel();
            column.Children.Add(Ux.Group("pos-merge-current", Ux.Text(_o.CurrentLabel, "Garvora.Text.Body", null, true, true), _o.CurrentLabel));
            column.Children.Add(Heading(_t.MergeSectionOpenBills));
            // The offline banner appears only when there are bill buttons that it explains being
            // disabled.
            if (!online && _o.Bills.Count > 0)
                column.Children.Add(Ux.Banner(PosAppStrings.MoveLinesOffline, BannerTone.Warning, Ux.Id("pos-merge-offline")));
            if (_o.Bills.Count == 0)
                column.Children.Add(Ux.Group("pos-merge-no-bills", Ux.Muted(_t.MergeNoOpenBills), _t.MergeNoOpenBills));
            foreach (var b in _o.Bills)
                column.Children.Add(BillRow(b, online));
            column.Children.Add(Heading(_t.MergeSectionMoveTable));
            if (_o.Tables.Count == 0)
                column.Children.Add(Ux.Group("pos-merge-no-tables", Ux.Muted(_t.MergeNoFreeTables), _t.MergeNoFreeTables));
            var grid = new WrapPanel();
            foreach (var tb in _o.Tables)
            {
                var table = tb;
                // Table choices carry no bill, only the target table.
                var button = Ux.Button(table.Name, Ux.Id("pos-merge-table-" + table.Id), () => PickAsync(new BillMergeChoice(BillMergeKind.MergeTable, null, table)));
                button.Margin = new Thickness(0, 0, 6, 6);
                button.MinWidth = 96;
                // Masanın dokunma hedefi asgari 48 birim olmalı — yoksa boy yüzünden yanlış masa vurulur.
                button.MinHeight = 48;
                grid.Children.Add(button);
            }
            column.Children.Add(Ux.Group("pos-merge-tables", grid, _t.MergeSectionMoveTable));
            _body.Content = column;
            _footer.Content = PosSheet.Actions(Ux.Button(_t.MergeCancel, Ux.Id("pos-merge-cancel"), _close));
        }

        UIElement BillRow(BillMergeBill b, bool online)
        {
            var info = new StackPanel {VerticalAlignment = VerticalAlignment.Center};
            info.Children.Add(Ux.Text(b.Label, "Garvora.Text.Body", null, true, false));
            info.Children.Add(Ux.Caption(b.Items + " " + _t.MergeItemsSuffix + " · " + _money(b.Amount)));
            // Pull maps to MergeBill and push to TransferBill. Both are disabled while offline,
            // through the last argument.
            var pull = Ux.Button(_t.MergePull, Ux.Id("pos-merge-pull-" + b.Order.OrderId), () => PickAsync(new BillMergeChoice(BillMergeKind.MergeBill, b, null)), ButtonKind.Primary, online);
            var push = Ux.Button(_t.MergePush, Ux.Id("pos-merge-push-" + b.Order.OrderId), () => PickAsync(new BillMergeChoice(BillMergeKind.TransferBill, b, null)), ButtonKind.Normal, online);
            // Adds the bill label to the automation name so screen readers can tell rows apart;
            // the visible text is the same on every row.
            AutomationProperties.SetName(pull, _t.MergePull + " · " + b.Label);
            AutomationProperties.SetName(push, _t.MergePush + " · " + b.Label);
            push.Margin = new Thickness(6, 0, 0, 0);
            var row = Ux.Split(info, Ux.Row(pull, push));
            row.Margin = new Thickness(0, 4, 0, 4);
            return Ux.Group("pos-merge-bill-" + b.Order.OrderId, row, b.Label);
        }

        void RenderConfirm(BillMergeChoice choice)
        {
            var column = new StackPanel();
            var text = BillMergePick.ConfirmText(_t, _o, choice, _money);
            column.Children.Add(Ux.Group("pos-merge-confirm-text", Ux.Text(text, "Garvora.Text.Body", null, false, true), text));
            if (_precheck != null)
                column.Children.Add(Ux.Banner(_t.MergePrecheckWarn, BannerTone.Warning, Ux.Id("pos-merge-precheck-warn")));
            // Offline blocking depends on the choice kind: kinds that need no network stay
            // confirmable offline.
            var offline = BillMergePick.NeedsNetwork(choice.Kind) && !_online();
            if (offline)
                column.Children.Add(Ux.Banner(PosAppStrings.MoveLinesOffline, BannerTone.Warning, Ux.Id("pos-merge-offline")));
            if (_busy)
                column.Children.Add(new LoadingBox());
            _body.Content = Ux.Column(8, Ux.Section(_t.MergeConfirmTitle), column);
            var back = Ux.Button(_t.MergeBack, Ux.Id("pos-merge-back"), () => OnBack(), ButtonKind.Normal, !_busy);
            // Disabled while busy, and also while offline for network-bound kinds, matching the
            // guard inside ConfirmAsync.
            var confirm = Ux.Button(_t.MergeConfirmBtn, Ux.Id("pos-merge-confirm"), () => _ = ConfirmAsync(), ButtonKind.Primary, !_busy && !offline);
            _footer.Content = PosSheet.Actions(back, confirm);
        }

        static TextBlock Heading(string text)
        {
            var heading = Ux.Section(text);
            heading.Margin = new Thickness(0, 12, 0, 4);
            return heading;
        }
    }
}
