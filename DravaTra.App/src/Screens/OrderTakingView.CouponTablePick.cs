/*
 * Builds the coupon part of the order-taking screen and the small helper objects behind its
 * sheets: coupon entry, delivery payment choice, table floor, guest count, diner language and
 * today's appointments. The coupon section keeps its state in the fields code, checking and result
 * and redraws its host from scratch whenever that state changes. Its async apply and remove
 * methods set checking, redraw, await the controller, redraw again and then queue a render of the
 * whole screen. The other helpers hold references to the owning view and controls, and their
 * methods serve as event handlers or button callbacks. TablePickState subscribes to hall and order
 * changes on Loaded and unsubscribes on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Hall;
using DravaTra.Scan;
using DravaTra.Service.Appointments;
using DravaTra.Service.Parcels;
using DravaTra.Taking;
using Garvora.Sync;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ── Coupon sheet ─────────────────────────────────────────────────
    private sealed partial class CouponSection
    {
        /// <summary>
        /// Replaces the host content with one of two layouts. With a coupon on the order it shows
        /// the label, the discount and a remove button. Without one it shows the code box, the
        /// apply button and a note for the last result. Passing focus moves the keyboard focus into
        /// the code box after the redraw.
        /// </summary>
        internal void section(bool focus = false)
        {
            TakingUi taking = owner.Ctl.Taking.Value;
            StackPanel root = new();
            PosAppliedCoupon applied = taking.Coupon;
            if (applied != null)
            {
                // An empty code adds nothing, while a code such as "SAVE10" appends " · SAVE10" to
                // both the label and the remove button text.
                string earn = (applied.Code.Length > 0 ? " · " + applied.Code : "");
                root.Children.Add(Ux.Split(Ux.Text(ct.Label + earn, "Garvora.Text.Body", null, false, true), Ux.Text("−" + Ux.Price(taking.CouponOrderAmount, taking.Currency), "Garvora.Text.Body", null, true, true)));
                // Remove is disabled while a check is running or the order is being submitted.
                Button remove = Ux.Button("✕ " + ct.Remove + earn, Ux.Id("pos-remove-coupon"), () => _ = removeCouponAsync(), ButtonKind.Danger, !checking && !taking.Submitting);
                remove.Margin = new Thickness(0, 6, 0, 0);
                root.Children.Add(remove);
                // Returns early so the code box is not built while a coupon is applied.
                host.Content = root;
                return;
            }
            TextBox input = Ux.Input(Ux.Id("pos-coupon-input"), ct.FieldLabel, code, false, false, 40, null);
            // Upper casing means the text copied into code is already uppercase.
            input.CharacterCasing = CharacterCasing.Upper;
            // Apply shows "…" during a check and is enabled only when the code normalizes to a
            // non-null value.
            Button apply = Ux.Button(checking ? "…" : ct.ApplyButton, Ux.Id("pos-coupon-apply"), () => _ = applyCouponAsync(), ButtonKind.Normal, !checking && !taking.Submitting && PosCoupon.Normalize(code) != null);
            apply.Margin = new Thickness(8, 0, 0, 0);
            ContentControl note = new() { IsTabStop = false, Focusable = false };
            // Only Invalid and Unavailable results show a banner; any other result, including
            // null, leaves the note empty.
            note.Content = result switch
            {
                PosCouponResult.Invalid invalid => Ux.Banner(ct.ReasonText(invalid.Reason), BannerTone.Error, Ux.Id("pos-coupon-error")),
                PosCouponResult.Unavailable => Ux.Banner("⚠\uFE0F " + ct.Unavailable, BannerTone.Warning, Ux.Id("pos-coupon-unavailable")),
                _ => null,
            };
            // Stores the text directly instead of rebuilding the section, so the box keeps its
            // caret while typing. Clearing result and note removes a stale error as soon as the
            // code is edited. The equality check skips events where the text already matches code.
            input.TextChanged += (_, _) =>
            {
                string next = input.Text;
                if (next == code)
                    return;
                code = next;
                result = null;
                note.Content = null;
                apply.IsEnabled = !checking && PosCoupon.Normalize(code) != null;
            };
            // Enter submits the code, and marking the key handled stops further handling.
            // applyCouponAsync checks its own guards, so pressing Enter during a check does
            // nothing.
            input.PreviewKeyDown += (_, e) =>
            {
                if (e.Key != Key.Enter)
                    return;
                e.Handled = true;
                _ = applyCouponAsync();
            };
            root.Children.Add(Ux.Labeled(ct.FieldLabel, Ux.Split(input, apply)));
            root.Children.Add(note);
            host.Content = root;
            if (focus)
                input.Focus();
        }

        /// <summary>
        /// The task is discarded; the async methods report outcomes through result, the flash
        /// message and the redraw.
        /// </summary>
        internal void removeClicked() => _ = removeCouponAsync();

        internal void applyClicked() => _ = applyCouponAsync();

        /// <summary>
        /// Named handler with the same Enter behaviour as the inline handler in section.
        /// </summary>
        internal void onInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            e.Handled = true;
            _ = applyCouponAsync();
        }

        /// <summary>
        /// Sets checking before the await, so a second call during the request returns at the
        /// guard. The first redraw shows "…" and disables the buttons. Afterwards an Applied result
        /// clears the code, and focus returns to the box only when the code was not applied, so the
        /// user can correct it and retry.
        /// </summary>
        internal async Task applyCouponAsync()
        {
            if (checking || PosCoupon.Normalize(code) == null)
                return;
            checking = true;
            result = null;
            section();
            result = await owner.Ctl.ApplyCouponCodeAsync(code);
            checking = false;
            if (result is PosCouponResult.Applied)
                code = "";
            section(result is not PosCouponResult.Applied);
            // Queued so the rest of the screen, such as totals, picks up the coupon change.
            owner.QueueRender();
        }

        /// <summary>
        /// Same checking guard as apply. A non-null string returned by the controller is shown as a
        /// flash message. Clearing result drops any banner left over from earlier.
        /// </summary>
        internal async Task removeCouponAsync()
        {
            if (checking)
                return;
            checking = true;
            section();
            string reason = await owner.Ctl.RemoveCouponAsync();
            checking = false;
            result = null;
            if (reason != null)
                owner.Session.ShowFlash(reason);
            section();
            owner.QueueRender();
        }
    }

    /// <summary>
    /// Named version of the TextChanged logic in section. It writes into the CouponSection fields,
    /// so both stay in step.
    /// </summary>
    private sealed class CouponInput
    {
        internal TextBox input;
        internal ContentControl note;
        internal Button apply;
        internal CouponSection coupon;

        internal void onTextChanged(object sender, TextChangedEventArgs e)
        {
            string next = input.Text;
            if (next == coupon.code)
                return;
            coupon.code = next;
            coupon.result = null;
            note.Content = null;
            apply.IsEnabled = !coupon.checking && PosCoupon.Normalize(coupon.code) != null;
        }
    }

    private sealed class SaleInputPrompt
    {
        internal TextBox input;
        internal GarvoraDialog dlg;
        internal ContentControl invalid;
        internal PosSaleTexts st;

        /// <summary>
        /// Selecting all lets the first keystroke replace the prefilled value.
        /// </summary>
        internal void onLoaded(object sender, RoutedEventArgs e)
        {
            input.Focus();
            input.SelectAll();
        }
    }

    /// <summary>
    /// pay holds the current method; renderPay rebuilds the segmented control with one option per
    /// PosDeliveryPay.All entry.
    /// </summary>
    private sealed class DeliveryPayPicker
    {
        internal ContentControl payHost;
        internal PosDeliveryTexts t;
        internal OrderTakingView view;
        internal string pay;

        internal void renderPay()
        {
            payHost.Content = Ux.Segmented(Ux.Id("pos-delivery-pay"), t.PayLabel, [.. PosDeliveryPay.All.Select(payOption)]);
        }

        /// <summary>
        /// Returns the label, whether this option is the current one, and an action. The action
        /// stores the method and redraws so the selected mark moves.
        /// </summary>
        internal (string, bool, Action) payOption(string m) => (view.DeliveryPayLabel(m), m == pay, () =>
        {
            pay = m;
            renderPay();
        });
    }

    private sealed class DeliveryPayChoice
    {
        internal string m;
        internal DeliveryPayPicker picker;

        /// <summary>
        /// Same effect as the action built by payOption, for a choice held as its own object.
        /// </summary>
        internal void select()
        {
            picker.pay = m;
            picker.renderPay();
        }
    }
    // ── Floor ─────────────────────────────────────────────────────

    private sealed class TablePickState
    {
        internal OrderTakingView owner;
        internal HallPanelController hall;
        internal TablePickView view;

        /// <summary>
        /// Passes a null id when no location is set.
        /// </summary>
        internal IReadOnlyList<OrderSummary> openBills() => owner.Ctl.OpenBills(owner._ui.Location?.Id);

        /// <summary>
        /// Hall state counts as fresh only when it belongs to the current location. Otherwise the
        /// floor plan is null and reservations are empty, so another location's layout is not
        /// drawn. The current time in Unix milliseconds and the selected table id go to the
        /// builder.
        /// </summary>
        internal PosTableFloorModel buildFloor()
        {
            HallPanelUiState state = hall.State.Value;
            bool fresh = state.LocationId == owner._ui.Location?.Id;
            LocationFloorPlan plan = fresh ? state.Floorplan : null;
            return PosTableFloor.Build(plan, owner._ui.AvailableTables, openBills(), fresh
                ? state.Reservations
                : (IReadOnlyList<Reservation>)[], DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), owner._ui.Table?.Id, null);
        }

        internal string price(double v) => Ux.Price(v, owner._ui.Currency);

        internal int lineCount() => owner._ui.Lines.Count;

        internal bool hasTargetOrder() => owner._ui.TargetOrder != null;

        internal string selectedTableId() => owner._ui.Table?.Id;

        /// <summary>
        /// A null pick clears the table. A busy table opens its existing order instead of selecting
        /// the table. Any other kind selects the table.
        /// </summary>
        internal void pick(PosTablePick pick)
        {
            if (pick == null)
                owner.Ctl.SelectTable(null);
            else if (pick.Kind == PosTablePickKind.Busy)
                owner._taking.OpenOrder(pick.Busy);
            else
                owner.Ctl.SelectTable(pick.Table);
        }

        internal void close() => owner._shell.Close(view);

        /// <summary>
        /// Queues the refresh on the view's dispatcher, so it runs on the UI thread whichever
        /// thread raises the event.
        /// </summary>
        internal void onHallChanged(HallPanelUiState state) => owner.Dispatcher.BeginInvoke(() => view.Refresh());

        internal void refresh() => view.Refresh();

        internal void onOrdersChanged(OrdersUi orders) => owner.Dispatcher.BeginInvoke(() => view.Refresh());

        internal void refreshOrders() => view.Refresh();

        /// <summary>
        /// Paired with onUnloaded so handlers are not added twice when the view loads again, and a
        /// closed view stops refreshing.
        /// </summary>
        internal void onLoaded(object sender, RoutedEventArgs e)
        {
            hall.State.Changed += onHallChanged;
            owner.Session.Monitor.OrdersChanged += onOrdersChanged;
        }

        internal void onUnloaded(object sender, RoutedEventArgs e)
        {
            hall.State.Changed -= onHallChanged;
            owner.Session.Monitor.OrdersChanged -= onOrdersChanged;
        }
    }

    private sealed class GuestSheet
    {
        // Guest sheet: a stepper; the draft count lives in the TextBox
        // while the sheet is open.
        internal TextBox input;
        internal OrderTakingView owner;
        internal UIElement sheet;

        /// <summary>
        /// NumberStyles.None rejects signs, spaces and separators, so "-3", " 4" or an overflowing
        /// number gives null rather than a count.
        /// </summary>
        internal int? draftCount() => int.TryParse(input.Text, global::System.Globalization.NumberStyles.None, global::System.Globalization.CultureInfo.InvariantCulture, out int n) ? n : null;

        internal void setDraft(int n) => input.Text = n.ToString(global::System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Sets the guest count before closing the sheet.
        /// </summary>
        internal void commit(int n)
        {
            owner.Ctl.SetGuests(n);
            owner._shell.Close(sheet);
        }

        /// <summary>
        /// The draft passed on may be null when the box does not hold a plain number; the
        /// PosTicketWeb helpers receive it as is.
        /// </summary>
        internal void minus() => setDraft(PosTicketWeb.GuestDraftMinus(draftCount()));

        internal void plus() => setDraft(PosTicketWeb.GuestDraftPlus(draftCount()));

        internal void done() => commit(PosTicketWeb.GuestDraftCommit(draftCount()));

        internal void cancel() => owner._shell.Close(sheet);
    }

    /// <summary>
    /// A preset commits its fixed count at once, bypassing the typed draft.
    /// </summary>
    private sealed class GuestPreset
    {
        internal int count;
        internal GuestSheet guestSheet;

        internal void pick() => guestSheet.commit(count);
    }

    private sealed class LanguagePicker
    {
        // Diner-language chooser: one row per language; picking stages the
        // language for the order.
        internal string picked;
        internal OrderTakingView owner;
        internal UIElement sheet;
        internal string orderId;
        internal StackPanel list;

        /// <summary>
        /// The row that matches picked gets a check mark and the tonal style. The automation name
        /// is set to the bare label so assistive tools do not read the mark.
        /// </summary>
        internal void addOption(string value, string label, string testId)
        {
            LanguageOption option = new() { picker = this, value = value };
            option.on = option.value == picked;
            Button b = Ux.Button(option.on ? label + "  ✓" : label, Ux.Id(testId), option.choose, option.on ? ButtonKind.Tonal : ButtonKind.Normal, true);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            b.MinHeight = ArrangeEdge;
            b.Margin = new Thickness(0, 0, 0, 8);
            AutomationProperties.SetName(b, label);
            list.Children.Add(b);
        }

        internal void cancel() => owner._shell.Close(sheet);
    }

    private sealed class LanguageOption
    {
        internal bool on;
        internal string value;
        internal LanguagePicker picker;

        /// <summary>
        /// Closes the sheet first, so choosing the already-picked language only closes it.
        /// Otherwise it stages the language and then redraws the ticket.
        /// </summary>
        internal void choose()
        {
            picker.owner._shell.Close(picker.sheet);
            if (on)
                return;
            picker.owner.Ctl.GuestLang.Pick(picker.orderId, value);
            // Re-send so the customer display tracks the pick.
            if (picker.owner._shell.Checkout is PosCheckout checkout)
                checkout.Host.RefreshDisplay();
            picker.owner.RenderTicket();
        }
    }

    private sealed class CategoryMatch
    {
        internal string id;

        /// <summary>
        /// Uses == on strings, which compares ordinally.
        /// </summary>
        internal bool matches(CdnCategory c) => c.Id == id;
    }
    // Appointment sheet: a search box and today's bookings as tappable cards.
    private sealed partial class AppointmentSheet
    {
        internal IReadOnlyList<CdnCategory> categories;
        internal bool failed;
        internal ContentControl body;
        internal PosPaymentCommandsTexts t;
        internal IReadOnlyList<Reservation> list;
        internal TimeZoneInfo zone;
        // Empty until the staff read answers, so a search typed before it draws the bookings
        // without provider names instead of failing.
        internal IReadOnlyList<EmployeeEntry> staff = Array.Empty<EmployeeEntry>();
        internal TextBox search;
        internal Reservation picked;
        internal GarvoraDialog dlg;
        internal OrderTakingView owner;
        internal LocationInfo loc;

        /// <summary>
        /// Returns null when the id is not in the menu categories, which leaves the row's service
        /// name null.
        /// </summary>
        internal VisitCatalogHit catalogHit(string id)
        {
            CdnMenuItem it = ScanGatesBuilder.MenuItemOf(categories, id);
            return it == null ? null : new VisitCatalogHit(it.Id, it.Name, it.Price);
        }

        /// <summary>
        /// Checks run in order: load failure with a retry button, still loading while list is null,
        /// no rows after filtering, then the cards. The dictionary maps each row id back to its
        /// reservation.
        /// </summary>
        internal void render()
        {
            if (failed)
            {
                body.Content = Ux.Group("pos-appointment-error", Ux.Column(8, Ux.Caption(t.VisitError),
                    Ux.Button(t.Retry, "pos-appointment-retry", () => _ = loadAsync(), ButtonKind.Normal, true)), null);
                return;
            }
            if (list == null)
            {
                body.Content = Ux.Caption(t.Loading);
                return;
            }
            Dictionary<string, Reservation> byId = list.ToDictionary(r => r.Id, StringComparer.Ordinal);
            IReadOnlyList<PosAppointmentRow> rows = PosAppointmentCheckout.Filter(
                PosAppointmentCheckout.TodaysRows(list, DateTimeOffset.Now, zone, item => catalogHit(item)?.Name, sub => staff.FirstOrDefault(e => e.Sub == sub)?.Name), search.Text);
            if (rows.Count == 0)
            {
                body.Content = Ux.Caption(t.VisitEmpty);
                return;
            }
            StackPanel panel = new();
            foreach (PosAppointmentRow row in rows)
            {
                // Selectable card list: time, then the diner name; service ·
                // provider below; a done booking reads “✓”.
                string lines = string.Join(" · ", new[] { row.Service, row.Provider }.Where(s => !string.IsNullOrWhiteSpace(s)));
                // Blank service or provider parts are dropped before joining. A missing diner name
                // shows as "—", and the second line appears only when something is left.
                string text = PosAppointmentCheckout.Time(row.Start, zone) + "   " + (row.Name.Length > 0 ? row.Name : "—")
                              + (lines.Length > 0 ? "\n" + lines : "") + (row.Done ? "   ✓ " + t.VisitDone : "");
                string id = row.Id;
                // id is copied per iteration so each card's click resolves its own reservation.
                // The click stores it in picked and closes the dialog with true.
                ToggleButton card = Ux.Wide(Ux.ListItem(text, Ux.Id("pos-appointment-" + id), () =>
                {
                    picked = byId.GetValueOrDefault(id);
                    dlg?.RequestClose(true);
                }, false), 2);
                card.HorizontalContentAlignment = HorizontalAlignment.Left;
                panel.Children.Add(card);
            }
            // A long day scrolls; the height grows with the day up to here.
            body.Content = new ScrollViewer { Content = panel, MaxHeight = 460, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// Sets failed and list from one read, then fetches staff and renders once, so provider
        /// names appear with the first list. The retry button calls this again.
        /// </summary>
        internal async Task loadAsync()
        {
            CopyRead<IReadOnlyList<Reservation>> read = await owner.Ctl.AppointmentsAsync();
            failed = !read.Ok;
            list = read.Value;
            staff = await owner.Ctl.StaffAsync();
            render();
        }

        /// <summary>
        /// Each edit of the search box redraws the filtered cards.
        /// </summary>
        internal void onSearchChanged(object sender, TextChangedEventArgs e) => render();
    }
}
