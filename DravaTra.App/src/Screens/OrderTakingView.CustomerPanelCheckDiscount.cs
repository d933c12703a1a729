/*
 * Drives the customer panel of the cashier order-taking workspace and holds the state objects
 * behind its number-pick, check-discount and promo-code dialogs. The customer panel has two tabs.
 * The find tab lists directory hits for the search text and lets the cashier attach a new phone
 * and name. The card tab shows the attached customer's visits, debt and memberships. Controller
 * change events queue Render on the dispatcher, while text edits call it directly, and Render then
 * picks which tab body to build. AttachAsync and DetachAsync share a busy flag that blocks
 * overlapping requests and disables the buttons while a request is running. CheckDiscountState
 * rebuilds its whole dialog on every type, value or reason change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens
{
    /// <summary>The cashier ORDER TAKING workspace.</summary>
    public sealed partial class OrderTakingView : UserControl
    {
        private sealed partial class CustomerPanelState
        {
            internal UIElement RenderFind(PosCustomerUi u)
            {
                // The directory-off banner appears only when the directory is off and sources have
                // finished loading; otherwise the host is cleared.
                dirHost.Content = u.DirectoryOff && !u.LoadingSources
                    ? DravaTra.App.Ui.Ux.Banner(st.DirectoryOff, BannerTone.Info, "pos-customer-directory-off") : null;
                string q = search.Text.Trim();
                // Candidates are fetched again on every render from the trimmed search text, so
                // each keystroke re-queries the controller.
                IReadOnlyList<PosCustomerCandidate> hits = view.Ctl.CustomerCandidates(q);
                StackPanel col = DravaTra.App.Ui.Ux.Column(6, Array.Empty<UIElement>());
                // The loading caption takes the place of the empty-result hint. The hit loop below
                // still runs while loading, so any candidates that come back are listed under the
                // caption.
                if (u.LoadingSources)
                {
                    col.Children.Add(DravaTra.App.Ui.Ux.Caption(st.Loading));
                }
                else if (hits.Count == 0)
                {
                    // An empty query asks the cashier to type more; a non-empty query with no hits
                    // reports not found.
                    string m = q.Length == 0 ? st.TypeMore : st.NotFound;
                    col.Children.Add(DravaTra.App.Ui.Ux.Group("pos-customer-hint",
                        DravaTra.App.Ui.Ux.Caption(m), m));
                }
                foreach (PosCustomerCandidate h in hits)
                {
                    string d = PosCustomer.Digits(h.Phone);
                    // The button id uses the last four digits of the phone, or all of them if
                    // there are fewer. For example, digits "5551234" give "1234" and digits "12"
                    // give "12".
                    string id = d.Length >= 4 ? d.Substring(d.Length - 4) : d;
                    List<string> meta = new List<string> { PosCustomer.Mask(h.Phone) };
                    // A card match is added to the metadata only when the candidate carries a
                    // non-empty last-four value.
                    string last4 = h.CardLast4;
                    if (last4 != null && last4.Length > 0)
                    {
                        meta.Add(st.Fill(st.CardMatch, term,
                            new Dictionary<string, string> { { "last4", last4 } }));
                    }
                    // A visit count is shown only when it is present and above zero, so null and 0
                    // both add nothing.
                    int? v = h.Visits;
                    if (v.HasValue)
                    {
                        int visits = v.GetValueOrDefault();
                        if (visits > 0)
                        {
                            meta.Add(st.Fill(st.VisitsShort, term,
                                new Dictionary<string, string> { { "n", visits.ToString(System.Globalization.CultureInfo.InvariantCulture) } }));
                        }
                    }
                    // The debt badge appears only for a positive debt; a null, zero or negative
                    // debt adds nothing.
                    double? dz = h.Debt;
                    if (dz.HasValue)
                    {
                        double debt = dz.GetValueOrDefault();
                        if (debt > 0)
                        {
                            meta.Add(st.Fill(st.DebtBadge, term,
                                new Dictionary<string, string> { { "sum",
                                    DravaTra.App.Ui.Ux.Price(debt, view._ui.Currency) } }));
                        }
                    }
                    // The label reads "name · masked phone · extras", with NoName standing in for
                    // a blank name. The button is disabled while an attach or detach is running or
                    // the ticket is submitting.
                    Button b = DravaTra.App.Ui.Ux.Button(
                        (string.IsNullOrWhiteSpace(h.Name) ? st.NoName : h.Name) + " · "
                            + string.Join(" · ", meta),
                        DravaTra.App.Ui.Ux.Id("pos-customer-hit-" + id),
                        () => AttachAsync(new PosTicketCustomer(h.Phone, h.Name)),
                        ButtonKind.Normal, !busy && !view._ui.Submitting);
                    b.HorizontalContentAlignment = HorizontalAlignment.Left;
                    col.Children.Add(b);
                }
                hitsHost.Content = col;
                // The attach button is enabled only when the new phone passes PhoneOk. Because
                // OnNewPhoneTextChanged re-renders, this enabled state follows typing.
                Button attach = DravaTra.App.Ui.Ux.Button(st.Attach,
                    DravaTra.App.Ui.Ux.Id("pos-customer-attach-new"),
                    () => AttachAsync(new PosTicketCustomer(newPhone.Text, newName.Text)),
                    ButtonKind.Primary, !busy && !view._ui.Submitting
                        && PosCustomer.PhoneOk(newPhone.Text));
                attach.HorizontalAlignment = HorizontalAlignment.Left;
                attachHost.Content = attach;
                // While the ticket is submitting, a warning banner explains why the buttons are
                // disabled.
                lockedHost.Content = view._ui.Submitting
                    ? DravaTra.App.Ui.Ux.Banner(st.Locked, BannerTone.Warning, null) : null;
                // The same findPanel instance is returned each time, which lets Render skip
                // reassigning the body host.
                return findPanel;
            }
            /// <summary>
            /// The returned task is discarded; busy handling and error flashes happen inside
            /// AttachAsync.
            /// </summary>
            internal void AttachNew()
            {
                AttachAsync(new PosTicketCustomer(newPhone.Text, newName.Text));
            }
            internal UIElement RenderCard(PosCustomerUi u)
            {
                StackPanel col = DravaTra.App.Ui.Ux.Column(6, Array.Empty<UIElement>());
                PosTicketCustomer c = view._ui.Customer;
                // With no customer on the ticket, only a caption is shown and no detach button is
                // offered.
                if (c is null)
                {
                    col.Children.Add(DravaTra.App.Ui.Ux.Caption(st.NoneOnTicket));
                    return col;
                }
                PosCustomerCard card = u.Card;
                PosCustomerHistory history = card?.History;
                // The name comes from the ticket customer first, then the loaded history, then
                // NoName. The conditional binds looser than ??, so the fallback applies only when
                // the ticket name is blank.
                string dn = string.IsNullOrWhiteSpace(c.Name) ? history?.Name ?? st.NoName : c.Name;
                col.Children.Add(DravaTra.App.Ui.Ux.Group("pos-customer-card-name",
                    DravaTra.App.Ui.Ux.Title(dn + " · " + PosCustomer.Mask(c.Phone)), dn));
                // While the card is missing or loading, the details are replaced by a caption, but
                // the detach button below is still added.
                if (card is null || card.Loading)
                {
                    col.Children.Add(DravaTra.App.Ui.Ux.Caption(st.Loading));
                }
                else
                {
                    // Example: 3 visits, 0 spent and a LastVisit string give "visits · last
                    // visit". Spending is appended only when above zero, and the last-visit part
                    // only when LastVisit returns non-null.
                    if (history != null && history.Visits > 0)
                    {
                        PosCustomerHistory h = history;
                        string visits = st.Fill(st.Visits, term,
                            new Dictionary<string, string>
                            {
                                { "n", h.Visits.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                            });
                        if (h.Spent > 0)
                        {
                            visits += " · " + st.Fill(st.Spent, term,
                                new Dictionary<string, string> { { "sum",
                                    DravaTra.App.Ui.Ux.Price(h.Spent, view._ui.Currency) } });
                        }
                        string last = view.LastVisit(h.LastAt);
                        if (last != null)
                        {
                            visits += " · " + st.Fill(st.LastVisit, term,
                                new Dictionary<string, string> { { "date", last } });
                        }
                        col.Children.Add(DravaTra.App.Ui.Ux.Group("pos-customer-visits",
                            DravaTra.App.Ui.Ux.Text(visits, "Garvora.Text.Body", null, false, true), visits));
                    }
                    else
                    {
                        // The new-customer banner covers both a missing history and a history with
                        // zero visits.
                        col.Children.Add(DravaTra.App.Ui.Ux.Banner(
                            st.Fill(st.NewCustomer, term, null), BannerTone.Info, "pos-customer-new"));
                    }
                    // Debt has three outcomes: a positive amount gives a warning banner, zero or
                    // below gives the no-debt caption, and null gives the unknown-debt banner.
                    double? debt = card.Debt;
                    if (debt.HasValue)
                    {
                        double d = debt.GetValueOrDefault();
                        if (d > 0)
                        {
                            col.Children.Add(DravaTra.App.Ui.Ux.Banner(
                                st.Fill(st.Debt, term,
                                    new Dictionary<string, string>
                                    {
                                        { "sum", DravaTra.App.Ui.Ux.Price(d, view._ui.Currency) }
                                    }),
                                BannerTone.Warning, "pos-customer-debt"));
                        }
                        else
                        {
                            col.Children.Add(DravaTra.App.Ui.Ux.Group("pos-customer-debt-none",
                                DravaTra.App.Ui.Ux.Caption(st.DebtNone), st.DebtNone));
                        }
                    }
                    else
                    {
                        col.Children.Add(DravaTra.App.Ui.Ux.Banner(
                            st.DebtUnknown, BannerTone.Info, "pos-customer-debt-unknown"));
                    }
                    IReadOnlyList<PosMembership> ms = card.Memberships;
                    if (ms != null && ms.Count > 0)
                    {
                        col.Children.Add(DravaTra.App.Ui.Ux.Section(st.Memberships));
                        foreach (PosMembership m in ms)
                        {
                            string bal;
                            // A visit count takes precedence over a money balance. BalanceMinor is
                            // in hundredths, so 12550 shows as 125.5 in the membership's currency,
                            // or in the ticket currency when that is empty.
                            int? vr = m.VisitsRemaining;
                            if (vr.HasValue)
                            {
                                bal = st.Fill(st.VisitsLeft, term,
                                    new Dictionary<string, string>
                                    {
                                        { "n", vr.GetValueOrDefault().ToString(System.Globalization.CultureInfo.InvariantCulture) }
                                    });
                            }
                            else
                            {
                                long? bm = m.BalanceMinor;
                                bal = bm.HasValue ? st.Fill(st.BalanceLeft, term,
                                    new Dictionary<string, string>
                                    {
                                        { "sum", DravaTra.App.Ui.Ux.Price(
                                            bm.GetValueOrDefault() / 100.0,
                                            string.IsNullOrEmpty(m.Currency) ? view._ui.Currency : m.Currency) }
                                    }) : "";
                            }
                            // With neither a visit count nor a balance, bal is empty and the line
                            // is the plan name alone.
                            string line = m.PlanName + (bal.Length > 0 ? " · " + bal : "");
                            col.Children.Add(DravaTra.App.Ui.Ux.Group("pos-customer-membership",
                                DravaTra.App.Ui.Ux.Text(line, "Garvora.Text.Body", null, false, true), line));
                        }
                    }
                }
                // The detach button is present whenever a customer is attached, even while the
                // card is loading, and it is disabled while busy or submitting.
                Button detach = DravaTra.App.Ui.Ux.Button(st.Detach,
                    DravaTra.App.Ui.Ux.Id("pos-customer-detach"),
                    () => DetachAsync(), ButtonKind.Danger, !busy && !view._ui.Submitting);
                detach.HorizontalAlignment = HorizontalAlignment.Left;
                // The top margin reuses the ArrangeDragSlop value as spacing above the button.
                detach.Margin = new Thickness(0, ArrangeDragSlop, 0, 0);
                col.Children.Add(detach);
                return col;
            }
            internal void Detach()
            {
                DetachAsync();
            }
            internal void Render()
            {
                // When the panel is closed nothing is rebuilt, and the hosts keep their last
                // content.
                PosCustomerUi u = view.Ctl.CustomerUi.Value;
                if (!u.Open)
                {
                    return;
                }
                WrapPanel tabs = new WrapPanel();
                bool haveCustomer = view._ui.Customer != null;
                // The card tab chip appears only when a customer is attached. If Tab is "card"
                // without a customer, the body below falls back to the find tab.
                tabs.Children.Add(DravaTra.App.Ui.Ux.Chip(st.FindTab, u.Tab == "find",
                    DravaTra.App.Ui.Ux.Id("pos-customer-tab-find"), () => ShowFindTab()));
                if (haveCustomer)
                {
                    tabs.Children.Add(DravaTra.App.Ui.Ux.Chip(st.CardTab, u.Tab == "card",
                        DravaTra.App.Ui.Ux.Id("pos-customer-tab-card"), () => ShowCardTab()));
                }
                tabsHost.Content = tabs;
                UIElement body = u.Tab == "card" && haveCustomer ? RenderCard(u) : RenderFind(u);
                // The host is reassigned only when the element changes. RenderFind reuses
                // findPanel, while RenderCard always builds a new column.
                if (!ReferenceEquals(bodyHost.Content, body))
                {
                    bodyHost.Content = body;
                }
            }
            internal void ShowFindTab()
            {
                view.Ctl.SetCustomerTab("find");
            }
            internal void ShowCardTab()
            {
                view.Ctl.SetCustomerTab("card");
            }
            internal void OnCustomerUiChanged(PosCustomerUi a)
            {
                // The event argument is ignored. Render runs later on the dispatcher thread and
                // reads the current CustomerUi from the controller.
                view.Dispatcher.BeginInvoke((Action)(() => Render()), Array.Empty<object>());
            }
            internal void OnTakingUiChanged(TakingUi a)
            {
                view.Dispatcher.BeginInvoke((Action)(() => Render()), Array.Empty<object>());
            }
            internal void OnSearchTextChanged(object sender, TextChangedEventArgs e)
            {
                // Text-change events arrive on the UI thread, so the panel is rebuilt at once to
                // refresh the hits and the attach button's enabled state.
                Render();
            }
            internal void OnNewPhoneTextChanged(object sender, TextChangedEventArgs e)
            {
                Render();
            }
            internal async Task AttachAsync(PosTicketCustomer c)
            {
                // A second attach or detach started while one is in flight is dropped.
                if (busy)
                {
                    return;
                }
                busy = true;
                // This first render disables every action button before the request is awaited.
                Render();
                string err = await view.Ctl.AttachCustomerAsync(c, view.OperatorSub, default(CancellationToken));
                busy = false;
                // On error the message is flashed and the panel re-rendered with busy cleared, and
                // the dialog stays open for another try.
                if (err != null)
                {
                    view.Session.ShowFlash(err);
                    Render();
                    return;
                }
                // The success flash names the customer by trimmed name, or by masked phone when no
                // name was given; the dialog is then closed if there is one.
                string name = string.IsNullOrWhiteSpace(c.Name)
                    ? PosCustomer.Mask(c.Phone) : c.Name.Trim();
                view.Session.ShowFlash(st.Fill(st.Attached, term,
                    new Dictionary<string, string> { { "name", name } }));
                dlg?.RequestClose(true);
            }
            internal async Task DetachAsync()
            {
                if (busy)
                {
                    return;
                }
                busy = true;
                Render();
                string err = await view.Ctl.DetachCustomerAsync(default(CancellationToken));
                busy = false;
                // A single flash covers both outcomes: the error text, or the detached message
                // when err is null. Detach leaves the dialog open.
                view.Session.ShowFlash(err ?? st.Detached);
                // Both the whole view and this panel are re-rendered so the ticket and the tabs
                // drop the customer.
                view.QueueRender();
                Render();
            }
        }

        /// <summary>
        /// State shared by a number-pick dialog; picked stays null until an option is chosen.
        /// </summary>
        private sealed class NumberPickState
        {
            public int? picked;
            public GarvoraDialog dlg;
            public TextBox input;
            public ContentControl invalid;
            public PosSaleTexts st;
        }

        private sealed class NumberPickOption
        {
            public int n;
            public NumberPickState owner;

            /// <summary>
            /// Records this option's number on the shared state and closes the dialog with a true
            /// result.
            /// </summary>
            internal void Pick()
            {
                this.owner.picked = this.n;
                this.owner.dlg?.RequestClose(true);
            }
        }

        #region Modals — check discount
        /// <summary>
        /// Mutable state for the check-discount dialog. type is "pct" or "amount", and baseSum and
        /// cur are the figures that previews and limits are computed against.
        /// </summary>
        private sealed class CheckDiscountState
        {
            public string type;
            public TextBox value;
            public TextBox reasonInput;
            public PosSaleTexts st;
            public string sym;
            public ContentControl typeRow;
            public ContentControl presetRow;
            public TextBlock preview;
            public double baseSum;
            public string cur;
            public ContentControl overLimit;
            public RolePermissions perm;
            public ContentControl reasonRow;
            public GarvoraDialog dlg;
            /// <summary>
            /// Set by Remove, because closing with true alone does not tell a removal from an
            /// apply.
            /// </summary>
            public bool removed;
            internal PosCheckDiscountRule DraftRule()
            {
                // A null draft is what Render treats as invalid input: empty preview, no
                // over-limit banner and the primary button disabled.
                return PosCheckDiscount.Draft(type, value.Text, reasonInput.Text, st.ReasonLabels);
            }
            internal void Render()
            {
                WrapPanel row = new WrapPanel();
                // Every render rebuilds the type chips, presets, preview, limit banner and reason
                // chips from the current fields.
                row.Children.Add(Ux.Chip(st.DiscountPercent + " %", type == "pct",
                    Ux.Id("pos-discount-type-pct"), () => PickPercent()));
                row.Children.Add(Ux.Chip(st.DiscountAmount + " " + sym, type == "amount",
                    Ux.Id("pos-discount-type-amount"), () => PickAmount()));
                typeRow.Content = row;
                if (type == "pct")
                {
                    WrapPanel presets = new WrapPanel();
                    foreach (int pct in PosCheckDiscount.Presets)
                    {
                        string label = pct.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // A preset chip shows as selected when the trimmed value text equals its
                        // number exactly. Clicking it writes that number into the value box and
                        // re-renders.
                        ToggleButton chip = Ux.Chip(label + "%", value.Text.Trim() == label,
                            Ux.Id("pos-discount-preset-" + pct), () =>
                            {
                                value.Text = label;
                                Render();
                            });
                        chip.Margin = new Thickness(0, 0, 6, 6);
                        presets.Children.Add(chip);
                    }
                    presetRow.Content = presets;
                }
                else
                {
                    // Amount mode has no presets, so the row is cleared.
                    presetRow.Content = null;
                }
                PosCheckDiscountRule rule = DraftRule();
                // The preview shows the computed discount with a leading minus sign, priced in the
                // dialog's currency.
                preview.Text = rule == null ? ""
                    : "−" + Ux.Price(PosCheckDiscount.AmountOf(rule, baseSum, cur), cur);
                // The over-limit warning appears only for a valid draft that NeedsApproval flags.
                // Its {max} placeholder is replaced ordinally with the formatted
                // MaxDiscountPercent.
                overLimit.Content = rule != null
                    && PosCheckDiscount.NeedsApproval(perm, rule, baseSum)
                    ? Ux.Banner(st.DiscountOverLimit.Replace("{max}",
                        PosMenuPeriodLabel(perm.MaxDiscountPercent),
                        System.StringComparison.Ordinal), BannerTone.Warning,
                        Ux.Id("pos-discount-over-limit")) : null;
                WrapPanel reasons = new WrapPanel();
                foreach (KeyValuePair<string, string> r in PosCheckDiscount.ReasonCodes)
                {
                    string code = r.Key;
                    string label = st.ReasonLabel(code);
                    // Reason chips match by label text, so a reason typed by hand that equals a
                    // label also highlights that chip.
                    ToggleButton chip = Ux.Chip(label, reasonInput.Text.Trim() == label,
                        Ux.Id("pos-discount-reason-" + code), () =>
                        {
                            // Clicking the selected reason clears the text; clicking any other
                            // reason replaces it.
                            reasonInput.Text = reasonInput.Text.Trim() == label ? "" : label;
                            Render();
                        });
                    chip.Margin = new Thickness(0, 0, 6, 6);
                    reasons.Children.Add(chip);
                }
                reasonRow.Content = reasons;
                if (dlg != null)
                {
                    // Primary is enabled only for a valid draft, and this step is skipped when no
                    // dialog is set.
                    dlg.IsPrimaryEnabled = rule != null;
                }
            }
            internal void PickPercent()
            {
                type = "pct";
                Render();
            }
            internal void PickAmount()
            {
                type = "amount";
                Render();
            }
            internal void Remove()
            {
                // The removed flag is set before closing so that it is already set when the close
                // happens.
                removed = true;
                dlg?.RequestClose(true);
            }
            internal void OnValueTextChanged(object sender, TextChangedEventArgs e)
            {
                // Each edit of the value or reason box triggers a full re-render so the preview,
                // banner and chips stay current.
                Render();
            }
            internal void OnReasonTextChanged(object sender, TextChangedEventArgs e)
            {
                Render();
            }
        }
        #endregion

        #region Modals — promo code
        private partial class PromoCodeState
        {
            /// <summary>
            /// Holds the promo-code dialog's entered code, last coupon result and a checking flag,
            /// along with the view, texts and host content control it works with.
            /// </summary>
            public bool checking;
            public string code;
            public PosCouponResult result;
            public OrderTakingView view;
            public PosCouponTexts ct;
            public ContentControl host;
        }
        #endregion
    }
}
