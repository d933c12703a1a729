/*
 * Two nested helpers of the order screen: one panel calls ready orders by number, the other holds
 * the state of the payment-link dialog. The panel redraws all of its content through Paint after
 * each change to error, pending, board or the order list. Calls go out through
 * owner.SendQueueCallAsync. Orders marked ready here are kept in owner._orMarked, so the list
 * shows them as ready whatever state the monitor's order data still holds. The dialog switches the
 * channel, adjusts the contact text to suit it and picks which link to show.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money.PayLink;
using DravaTra.Service.OrderReady;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Экран заказов кассы: вызов готовых заказов по номеру и диалог выпуска PayLink.
/// </summary>
public sealed partial class OrderTakingView : UserControl
{
    private sealed class OrderReadyPanel
    {
        public ContentControl host;
        public string? error;
        public PosOrderReadyTexts t;
        /// <summary>
        /// Holds the input text at the moment error was set, so InputChanged clears the banner only
        /// once the user has typed something different.
        /// </summary>
        public string errorFor;
        public TextBox number;
        public OrderTakingView owner;
        public string domain;
        /// <summary>
        /// Order id of the ReadyAndCallAsync run in progress; while it is set, every "ready and
        /// call" button is drawn disabled.
        /// </summary>
        public string? pending;
        public bool boardLoading;
        public PosQueueBoard? board;
        public LocationInfo location;

        /// <summary>
        /// Replaces the whole host content, so a state change becomes visible only after this is
        /// called.
        /// </summary>
        internal void Paint() => host.Content = Body();

        /// Вызов по набранному номеру: номер сначала нормализуется.
        internal async Task CallAsync(string raw)
        {
            // A null result means the typed number was rejected: the panel shows an error banner
            // and sends nothing.
            var normalized = PosOrderReady.NormalizeNumber(raw);
            if (normalized is null)
            {
                error = t.BadNumber;
                errorFor = number.Text ?? "";
                Paint();
                return;
            }
            // A false result means the queue call did not go through, and it is shown as an
            // offline error tied to the current input text.
            if (!await owner.SendQueueCallAsync(domain, normalized))
            {
                error = t.Offline;
                errorFor = number.Text ?? "";
                Paint();
                return;
            }
            error = null;
            Paint();
            // The toast appears after the repaint and carries the normalized number in place of
            // the "n" placeholder.
            owner.Session.ShowFlash(PosOrderReadyTexts.Fill(t.CalledToast, "n", normalized));
        }

        /// <summary>
        /// Builds a record copy with State set to Ready for orders marked here, so a preparing
        /// order marked on this screen moves into the ready group.
        /// </summary>
        internal PosCallOrder DisplayCallState(PosCallOrder c)
            => owner._orMarked.Contains(c.Order.OrderId) ? c with { State = PosCallState.Ready } : c;

        internal UIElement OrderRow(PosCallOrder c)
        {
            // Only non-blank names are joined, so a table name "T5" with an empty customer name
            // gives just "T5", and two blanks give an empty line.
            var line = string.Join(" · ",
                new[] { c.Order.QrCodeName, c.Order.CustomerName }.Where(s => !string.IsNullOrWhiteSpace(s)));
            var head = Ux.Text(c.Number, "Garvora.Text.Title", bold: true);
            head.MinWidth = 56; // номера короткие — без ширины колонка пляшет по таблетам разной длины
            head.VerticalAlignment = VerticalAlignment.Center;
            var who = Ux.Muted(line);
            who.VerticalAlignment = VerticalAlignment.Center;
            who.Margin = new Thickness(8, 0, 8, 0);
            // Готовый заказ вызывают повторно; готовящийся — отмечают готовым и вызывают.
            var call = c.State == PosCallState.Ready
                ? Ux.Button(t.CallAgain, Ux.Id("pos-order-ready-recall-" + c.Number), () => _ = CallAsync(c.Number), ButtonKind.Normal, enabled: true)
                : Ux.Button(t.ReadyAndCall, Ux.Id("pos-order-ready-mark-" + c.Number), () => _ = ReadyAndCallAsync(c), ButtonKind.Normal, enabled: pending is null);
            var content = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(head, Dock.Left);
            content.Children.Add(head);
            content.Children.Add(who);
            var row = Ux.Split(content, call);
            row.Margin = new Thickness(0, 4, 0, 4);
            return Ux.Group(Ux.Id("pos-order-ready-row-" + c.Number), row, c.Number);
        }

        internal UIElement Body()
        {
            // Adds items from top to bottom: loading note, board-off warning with its link, the
            // number entry, the board hint, the error banner, then the order groups.
            var p = Ux.Column(8);
            if (boardLoading) p.Children.Add(Ux.Muted(t.Loading));
            // A board that is still null shows neither the warning nor the hint; only an explicit
            // Enabled false shows the warning.
            if (board is { Enabled: false })
            {
                p.Children.Add(Ux.Banner(t.BoardOff, BannerTone.Warning, Ux.Id("pos-order-ready-board-off")));
                p.Children.Add(Ux.Button(t.BoardOffLink, Ux.Id("pos-order-ready-board-link"), OpenIntegrations, ButtonKind.Tonal, enabled: true));
            }

            // Поле набора живёт постоянно — при перерисовке его переносят в новую разметку.
            if (number.Parent is Panel oldHost) oldHost.Children.Remove(number);
            // Reusing the same TextBox keeps the typed text, focus target and its event handlers
            // across repaints.
            var entry = new DockPanel { LastChildFill = true };
            var call = Ux.Button(t.Call, Ux.Id("pos-order-ready-submit"),
                () => _ = CallAsync(number.Text ?? ""), ButtonKind.Primary, enabled: true);
            call.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(call, Dock.Right);
            entry.Children.Add(call);
            entry.Children.Add(number);
            p.Children.Add(Ux.Labeled(t.NumberLabel, entry));
            if (board is { Enabled: true })
            {
                var hint = Ux.Caption(t.BoardHint);
                hint.TextWrapping = TextWrapping.Wrap;
                p.Children.Add(hint);
            }
            if (error is not null) p.Children.Add(Ux.Banner(error, BannerTone.Error, Ux.Id("pos-order-ready-error")));

            // Filters by location, the current UTC time and delivery inclusion (false while the
            // board is unknown), then applies local marks. The sort is stable and puts Ready
            // first, so order within each state is preserved.
            var orders = PosOrderReady.Callable(owner.Session.Monitor.Orders.Orders, location.Id,
                    DateTimeOffset.UtcNow, board?.IncludeDelivery ?? false)
                .Select(DisplayCallState)
                .OrderBy(c => c.State != PosCallState.Ready ? 1 : 0)
                .ToList();
            // With no callable orders the panel shows a single placeholder and skips the group
            // headings.
            if (orders.Count == 0)
            {
                p.Children.Add(Ux.Group(Ux.Id("pos-order-ready-empty"), Ux.Muted(t.Empty), t.Empty));
                return p;
            }
            // Ready comes first, then Preparing; orders in any other state are not drawn.
            foreach (var (state, heading, tone) in new[]
            {
                (PosCallState.Ready, t.GroupReady, BannerTone.Success),
                (PosCallState.Preparing, t.GroupPreparing, BannerTone.Warning),
            })
            {
                var part = orders.Where(c => c.State == state).ToList();
                if (part.Count == 0) continue;
                var title = Ux.Section(heading);
                title.VerticalAlignment = VerticalAlignment.Center;
                // The count is formatted with the current culture.
                var badge = Ux.Pill(part.Count.ToString(System.Globalization.CultureInfo.CurrentCulture), tone);
                badge.Margin = new Thickness(8, 0, 0, 0);
                p.Children.Add(Ux.Row(title, badge));
                foreach (var c in part) p.Children.Add(OrderRow(c));
            }
            return p;
        }

        /// Ошибка снимается, как только набранный номер изменился.
        internal void InputChanged(object sender, TextChangedEventArgs e)
        {
            // Clears the error only when one is shown and the text no longer matches the text it
            // was raised for.
            if (error is null || (number.Text ?? "") == errorFor) return;
            error = null;
            Paint();
            // The repaint moves the TextBox into new layout, so focus and the caret are put back
            // at the end of the text.
            number.Focus();
            number.CaretIndex = (number.Text ?? "").Length;
        }

        internal void InputKey(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            // Marks Enter as handled so it goes no further than this panel and only starts the
            // call.
            e.Handled = true;
            _ = CallAsync(number.Text ?? "");
        }

        /// Табло настраивается в разделе интеграций веб-админки.
        internal void OpenIntegrations()
        {
            // Builds the URL from the brand's admin base and the session locale; if the browser
            // cannot be opened, the URL is shown in a flash instead.
            var url = PosOrderReady.IntegrationsUrl(
                owner.Session.Auth.Sessions.Brand.AdminWebBase, owner.Session.Locale);
            if (!OpenInBrowser(url)) owner.Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
        }

        internal async Task ReadyAndCallAsync(PosCallOrder c)
        {
            if (pending is not null) return; // STYLE §8: один effect = одна попытка
            // Set and repainted before the first await, so the other mark buttons are already
            // disabled while details are being fetched.
            pending = c.Order.OrderId;
            Paint();
            try
            {
                var folder = owner.Session.Monitor.OrderFolder(c.Order.LocationId);
                var fresh = await owner.Session.Monitor.OrdersRepository.FetchOrderDetailsAsync(
                    folder, c.Order.OrderId, owner.Session.Life);
                // Uses the fresh status, or the cached one when it is null, to decide the patch; a
                // null patch skips the update and goes straight to the call.
                var patch = PosOrderReady.ReadySignal(fresh.Status ?? c.Order.Status, fresh.Items);
                if (patch is not null)
                {
                    // On a failed update the method flashes and returns without calling; finally
                    // still releases pending.
                    if (!(await owner.Session.Monitor.Actions.UpdateOrderFieldsAsync(
                            folder, c.Order.OrderId, patch, owner.Session.Life)).Success)
                    {
                        owner.Session.ShowFlash(PosOrderReadyTexts.Fill(t.ReadyFailed, "n", c.Number));
                        return;
                    }
                    // Recorded only after a successful update, so DisplayCallState shows this
                    // order as ready.
                    owner._orMarked.Add(c.Order.OrderId);
                }
                if (await owner.SendQueueCallAsync(domain, c.Number))
                {
                    error = null;
                    owner.Session.ShowFlash(PosOrderReadyTexts.Fill(t.ReadyToast, "n", c.Number));
                }
                else
                {
                    // The banner is drawn by the repaint in finally.
                    error = t.Offline;
                    errorFor = number.Text ?? "";
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex) when (ex is IOException or HttpRequestException or GarvoraCoreException or InvalidOperationException)
            {
                // Only the exception type name is logged; exceptions of other types are not caught
                // here, while cancellation ends quietly.
                owner.Session.Log.Warn("order-ready", "заказ не отмечен готовым: " + ex.GetType().Name);
                owner.Session.ShowFlash(PosOrderReadyTexts.Fill(t.ReadyFailed, "n", c.Number));
            }
            finally
            {
                // Runs on every path, including the early return and cancellation, so the buttons
                // always come back enabled.
                pending = null;
                Paint();
            }
        }
    }

    /// <summary>
    /// Диалог выпуска PayLink для заказа.
    /// </summary>
    private partial class PayLinkDialog
    {
        public TextBlock errorText;
        public UserControl error;
        public string channel;
        public TextBox contact;
        public string? phone;
        public PayLinkView? done;
        public PayLinkView? current;
        public StackPanel formBox;
        public StackPanel resultBox;
        public PosPayLinkTexts t;
        public OrderSummary order;
        public string currency;
        public List<string> channels;
        public StackPanel contactBox;
        public Button send;
        public bool busy;
        public OrderTakingView owner;
        public bool cancelArmed;
        public string? opId;
        public GarvoraDialog dialog;
        public bool open;

        internal void SetError(string? text)
        {
            // A null or empty text hides the error container; any other text shows it.
            errorText.Text = text ?? "";
            error.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Смена канала: сбросить ошибку и подставить подходящий контакт.</summary>
        internal void Channel(string c)
        {
            channel = c;
            SetError(null);
            var chat = contact.Text ?? "";
            if (c == "sms" && !chat.TrimStart().StartsWith('+')) contact.Text = phone ?? "";
            if (c == "email" && !chat.Contains('@')) contact.Text = "";
            Paint();
        }

        /// <summary>Ссылка для показа: уже выпущенная, иначе текущая, пока она активна.</summary>
        internal PayLinkView? ShownLink()
        {
            // An issued link always wins; otherwise current is shown only while its state at the
            // current UTC time is "active", else nothing.
            var v = done ?? (current is { } x && x.EffectiveState(DateTimeOffset.UtcNow) == "active" ? current : null);
            return v;
        }
    }
}
