/*
 * Nested helper classes of the order-taking view that drive three dialogs: choosing a reason,
 * assigning a staff member to ticket lines, and selling a membership. Each helper keeps its state
 * in plain fields and rebuilds its visible content from that state rather than editing controls
 * one by one. The staff picker reads ticket lines from the view's controller and works out which
 * lines to target and who holds them. It then sends the change back through the controller and
 * updates the view's cached staff names. The membership form recomputes its plan chips, tender
 * chips, discount note, split remainder, error texts and confirm button from its inputs whenever a
 * chip is clicked or text changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Auth.UI;
using Garvora.Core.Models;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Money.Membership;
using DravaTra.OrderLifecycle;
using DravaTra.Taking.LineStaff;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private sealed partial class ReasonPrompt
    {
        /// <summary>
        /// Returns the label, whether it is the current pick, and a click action that records the
        /// pick, copies it into the reason box, hides the error and resyncs the option chips;
        /// picked is set before the text so a change handler comparing the two sees them equal and
        /// keeps the selection.
        /// </summary>
        internal (string, bool, Action) Option(string label)
        {
            return (label, label == picked, () =>
            {
                picked = label;
                reason.Text = label;
                error.Visibility = Visibility.Collapsed;
                SyncOptions();
            });
        }

        internal void OnReasonChanged(object sender, TextChangedEventArgs e)
        {
            // Typing text that differs from the chosen option drops the selection; the length
            // check skips a resync when nothing was picked.
            if (reason.Text != picked && picked.Length > 0)
            {
                picked = string.Empty;
                SyncOptions();
            }

            // The error is hidden as soon as non-blank text exists, but only ValidateReason shows
            // it again.
            if (reason.Text.Trim().Length > 0)
            {
                error.Visibility = Visibility.Collapsed;
            }
        }

        internal bool FocusReason()
        {
            return reason.Focus();
        }

        /// <summary>
        /// The reason is valid when PosOrderLifecycle.NormalizeReason returns non-null; on failure
        /// the error is shown and false returned, and success leaves the error's visibility
        /// untouched.
        /// </summary>
        internal bool ValidateReason()
        {
            if (PosOrderLifecycle.NormalizeReason(reason.Text) is not null)
            {
                return true;
            }

            error.Visibility = Visibility.Visible;
            return false;
        }
    }

    /// <summary>
    /// Fields are filled by whoever builds the picker; scope holds either "all" or a line id,
    /// employees stays null while still loading, and search is one text box reused across every
    /// rebuild.
    /// </summary>
    private sealed class LineStaffPicker
    {
        public OrderTakingView view;
        public PosLineStaffTexts t;
        public string providerWord;
        public ContentControl host;
        public string scope;
        public bool busy;
        /// <summary>
        /// Tri-state: only true blocks assignment, while null and false both allow it.
        /// </summary>
        public bool? paid;
        public GarvoraDialog dialog;
        public string? origin;
        public IReadOnlyList<EmployeeEntry>? employees;
        public TextBox search;
        public LocationInfo location;

        internal IReadOnlyList<TicketLine> Lines()
        {
            return view.Ctl.LineStaffLines();
        }

        internal LineStaffRole Role(TicketLine l)
        {
            // A line's role depends on the item type the controller reports for that line.
            return PosLineStaff.Role(l, view.Ctl.LineItemType(l));
        }

        internal string RoleName(LineStaffRole r)
        {
            if (r != LineStaffRole.Provider)
            {
                return t.RoleSeller;
            }

            return PosLineStaffTexts.Fill(t.RoleProvider, "who", providerWord);
        }

        /// <summary>
        /// Replaces the whole dialog body with a fresh tree, so every change of state must be
        /// followed by a Render to become visible.
        /// </summary>
        internal void Render()
        {
            host.Content = Build();
        }

        /// <summary>
        /// Targets are recomputed from the current scope at call time; a null sub clears staff from
        /// those lines, and the call returns without effect when already busy, blocked as paid, or
        /// when no active line is targeted.
        /// </summary>
        internal async Task ApplyAsync(string? sub, string? name)
        {
            IReadOnlySet<string> targets = PosLineStaff.Targets(Lines(), scope, PosLineStaff.IsActive);
            if (busy || paid == true || targets.Count == 0)
            {
                return;
            }

            // Marking busy and rendering before the await disables the Me, Clear and list buttons,
            // so a second click cannot start another apply.
            busy = true;
            Render();
            try
            {
                LineStaffApplyResult result = await view.Ctl.ApplyLineStaffAsync(targets, sub, view.Session.Life);
                // A Paid result keeps the dialog open; the finally block then rerenders it with
                // the paid banner and all actions disabled.
                if (result == LineStaffApplyResult.Paid)
                {
                    paid = true;
                    return;
                }

                if (result == LineStaffApplyResult.Failed)
                {
                    view.Session.ShowFlash(PosAppStrings.PosFlashActionFailed);
                    return;
                }

                // The view's name cache is replaced by a copy with the new entry rather than
                // changed in place, and the ticket is redrawn only when a new non-empty name was
                // learned.
                if (sub is not null && !string.IsNullOrEmpty(name) && !view._lsNames.ContainsKey(sub))
                {
                    view._lsNames = new Dictionary<string, string>(view._lsNames, StringComparer.Ordinal)
                    {
                        [sub] = name
                    };
                    view.RenderTicket();
                }

                // Assigning reports the name and line count, clearing reports only the count.
                view.Session.ShowFlash(sub is not null
                    ? FillTwo(t.Assigned, "name", name ?? string.Empty, "n", CountText(targets.Count))
                    : PosLineStaffTexts.Fill(t.Cleared, "n", CountText(targets.Count)));
                // Closing happens only on the success path; the finally block still runs
                // afterwards.
                dialog.RequestClose(true);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns for Paid and Failed, so busy is
                // always reset.
                busy = false;
                Render();
            }
        }

        internal UIElement Build()
        {
            StackPanel body = Ux.Column(ArrangeDragSlop);
            var storeLines = Lines();
            List<TicketLine> rows = storeLines
                .Where(PosLineStaff.IsActive)
                .ToList();
            // If the scoped line is gone or no longer active, scope falls back to "all" and stays
            // there, so a later ApplyAsync targets all active lines.
            TicketLine? scoped = scope != "all"
                ? rows.FirstOrDefault(l => l.LineId == scope)
                : null;
            if (scoped is null && scope != "all")
            {
                scope = "all";
            }

            IReadOnlySet<string> targets = PosLineStaff.Targets(
                storeLines,
                scope,
                PosLineStaff.IsActive);
            LineStaffSummary now = PosLineStaff.Summary(
                storeLines,
                targets,
                Role);

            body.Children.Add(Ux.Group(Ux.Id("pos-line-staff-subtitle"), Ux.Text(
                (scoped is null
                    ? t.ScopeAll + " · " + CountText(now.Count)
                    : scoped.Name + " · " + RoleName(Role(scoped))),
                "Garvora.Text.Body", null, true, true)));
            body.Children.Add(Ux.Muted(t.Intro));
            if (paid == true)
            {
                body.Children.Add(Ux.Banner(
                    t.BlockedPaid,
                    BannerTone.Warning,
                    Ux.Id("pos-line-staff-paid")));
            }

            // Scope chips appear only when more than one line is active, and the single-line chip
            // only while the line the dialog was opened from is still active.
            if (rows.Count > 1)
            {
                List<UIElement> scopes = new List<UIElement>();
                if (origin is not null && rows.Any(l => l.LineId == origin))
                {
                    scopes.Add(Ux.Chip(
                        t.ScopeLine,
                        scoped is not null,
                        Ux.Id("pos-line-staff-scope-line"),
                        () =>
                        {
                            scope = origin;
                            Render();
                        }));
                }

                scopes.Add(Ux.Chip(
                    t.ScopeAll,
                    scoped is null,
                    Ux.Id("pos-line-staff-scope-all"),
                    () =>
                    {
                        scope = "all";
                        Render();
                    }));
                body.Children.Add(Ux.Group(Ux.Id("pos-line-staff-scope"), Ux.Wrap(scopes.ToArray()), t.ScopeAria));
            }

            // Maps staff id to display name, skipping empty ids; for duplicate ids the first entry
            // wins, and a missing name falls back to the id itself.
            Dictionary<string, string> names = (employees ?? System.Array.Empty<EmployeeEntry>())
                .Where(e => !string.IsNullOrEmpty(e.Sub))
                .GroupBy(e => e.Sub)
                .ToDictionary(g => g.Key, g => g.First().Name ?? g.Key);
            // Set only when exactly one person holds the targeted lines; it drives the current
            // caption and marks that person's list item as selected.
            string? one = now.Assigned.Count == 1 ? now.Assigned.First() : null;

            var parts = new List<string>();
            if (now.Providers > 0)
            {
                parts.Add(PosLineStaffTexts.Fill(t.TargetsProviders, "n", CountText(now.Providers)) + " → " + RoleName(LineStaffRole.Provider));
            }

            if (now.Sellers > 0)
            {
                parts.Add(PosLineStaffTexts.Fill(t.TargetsSellers, "n", CountText(now.Sellers)) + " → " + t.RoleSeller);
            }

            string tag = string.Join("   ", parts);
            body.Children.Add(Ux.Group(Ux.Id("pos-line-staff-targets"), Ux.Caption(tag), tag));

            // With one holder the caption shows the name (or the raw id if unknown), with several
            // it shows the mixed text, and with none the empty text.
            string current = one is not null
                ? PosLineStaffTexts.Fill(t.CurrentOne, "name", names.GetValueOrDefault(one) ?? one)
                : now.Assigned.Count > 1 ? t.CurrentMixed : t.CurrentNone;
            body.Children.Add(Ux.Group(Ux.Id("pos-line-staff-current"), Ux.Caption(current), current));

            // While busy or paid, the Me, Clear and list buttons are built disabled.
            bool act = !busy && paid != true;
            // A WPF element can have only one logical parent, so the shared search box must be
            // detached from the previous body before it joins the new toolbar.
            if (search.Parent is Panel sp)
            {
                sp.Children.Remove(search);
            }

            DockPanel tools = new DockPanel { LastChildFill = true };
            StackPanel head = Ux.Row();
            // The signed-in operator's id is preferred over the session user's; the name falls
            // back from the operator to the employee list to the session user.
            string? meSub = view.Session.Operator.Value.Operator?.Sub ?? view.Session.Me.Value?.Sub;
            if (!string.IsNullOrEmpty(meSub))
            {
                string? meName = view.Session.Operator.Value.Operator?.Name
                                ?? names.GetValueOrDefault(meSub) ?? view.Session.Me.Value?.Name;
                Button mine = Ux.Button(
                    t.Me,
                    Ux.Id("pos-line-staff-me"),
                    () => _ = ApplyAsync(meSub, meName),
                    ButtonKind.Normal,
                    act);
                mine.Margin = new Thickness(8, 0, 0, 0);
                head.Children.Add(mine);
            }

            if (now.Assigned.Count > 0)
            {
                Button clear = Ux.Button(
                    t.Clear,
                    Ux.Id("pos-line-staff-clear"),
                    () => _ = ApplyAsync(null, null),
                    ButtonKind.Normal,
                    act);
                clear.Margin = new Thickness(8, 0, 0, 0);
                head.Children.Add(clear);
            }

            // The button row is docked right and added first so the search box, as last child,
            // fills the remaining width.
            DockPanel.SetDock(head, Dock.Right);
            tools.Children.Add(head);
            tools.Children.Add(search);
            body.Children.Add(tools);

            StackPanel list = Ux.Column(2);
            if (employees is null)
            {
                list.Children.Add(Ux.Muted(t.Loading));
            }
            else
            {
                // The current holders and their known names go to Candidates together with
                // employees and the location id, and the result is then narrowed by the search
                // text.
                IEnumerable<(string Sub, string? Name)> holders =
                    now.Assigned.Select(s => (s, names.GetValueOrDefault(s)));
                IReadOnlyList<LineStaffCandidate> shown = PosLineStaff.Filter(
                    PosLineStaff.Candidates(employees, location.Id, CultureInfo.CurrentCulture, holders),
                    search.Text);
                if (shown.Count == 0)
                {
                    list.Children.Add(Ux.Muted(t.None));
                }

                foreach (LineStaffCandidate c in shown)
                {
                    // Master candidates get a tag after their name, and an item is shown checked
                    // when its person is the single current holder.
                    ToggleButton item = Ux.ListItem(
                        c.Master ? c.Name + "   · " + t.MasterTag : c.Name,
                        Ux.Id("pos-line-staff-pick-" + c.Sub),
                        () => _ = ApplyAsync(c.Sub, c.Name),
                        one == c.Sub);
                    item.IsEnabled = act;
                    list.Children.Add(item);
                }
            }

            body.Children.Add(Ux.Group(Ux.Id("pos-line-staff-list"), list, t.Title));
            return body;
        }

        /// <summary>
        /// Because Render rebuilds the body and moves the search box, focus and the caret at the
        /// end of the text are restored so typing continues uninterrupted.
        /// </summary>
        internal void OnSearchChanged(object sender, TextChangedEventArgs e)
        {
            Render();
            search.Focus();
            search.CaretIndex = (search.Text ?? string.Empty).Length;
        }
    }

    /// <summary>
    /// Holds a view and line id so Open can serve as a parameterless callback; the async open is
    /// started and not awaited.
    /// </summary>
    private sealed class LineStaffOpener
    {
        public OrderTakingView view;
        public string lineId;

        internal void Open()
        {
            _ = view.OpenLineStaffAsync(lineId);
        }
    }

    /// <summary>
    /// tender is one of "cash", "card" or "split"; the currency in at formats every amount, and
    /// tried switches on the guest and split error texts.
    /// </summary>
    private sealed class MembershipSaleForm
    {
        public (string, string, string Currency) at;
        public string tender;
        public TextBox splitCash;
        public ContentControl plansHost;
        public IReadOnlyList<MembershipPlan> plans;
        public PosMembershipSaleTexts t;
        public MembershipPlan plan;
        public TextBox price;
        public ContentControl tenderHost;
        public TextBlock discount;
        public StackPanel splitBox;
        public TextBlock splitRest;
        public TextBlock guestError;
        public bool tried;
        public TextBox name;
        public TextBox phone;
        public TextBlock splitError;
        public GarvoraDialog? dlg;

        internal string Money(double v)
        {
            return Ux.Price(v, at.Currency);
        }

        internal MembershipSaleTender CurrentTender()
        {
            // In split mode, unparseable cash text counts as zero; any tender value other than
            // split or card is treated as cash.
            if (tender == "split")
            {
                return MembershipSaleTender.Split(
                    PosMembershipSale.ParseMinor(splitCash.Text) ?? 0);
            }

            return tender == "card"
                ? MembershipSaleTender.Card
                : MembershipSaleTender.Cash;
        }

        internal void Refresh()
        {
            plansHost.Content = Ux.Wrap(plans.Select(PlanChip).ToArray());
            tenderHost.Content = Ux.Wrap(
                Ux.Chip("💵 " + t.PayCash, tender == "cash", "pos-membership-sale-cash", () => { tender = "cash"; Refresh(); }),
                Ux.Chip("💳 " + t.PayCard, tender == "card", "pos-membership-sale-card", () => { tender = "card"; Refresh(); }),
                Ux.Chip(t.PaySplit, tender == "split", "pos-membership-sale-split", () => { tender = "split"; Refresh(); }));

            // The price is parsed into minor units, and only a positive value counts as valid; an
            // empty, unparseable or zero price disables the confirm button.
            var send = PosMembershipSale.ParseMinor(price.Text);
            bool ok = send is > 0;
            // The discount is measured against the selected plan's list price, and the note is
            // shown only when the percentage is positive.
            double percent = ok
                ? PosMembershipSale.DiscountPercent(plan.PriceMinor, send!.Value)
                : 0;
            discount.Text = percent > 0
                ? t.DiscountNote.Replace("{pct}", PosMembershipSale.PercentLabel(percent), StringComparison.Ordinal)
                    .Replace("{amount}", Money(PosMembershipSale.Major(plan.PriceMinor)), StringComparison.Ordinal)
                : string.Empty;
            discount.Visibility = percent > 0 ? Visibility.Visible : Visibility.Collapsed;

            // pay is null when the price is invalid or when Split rejects the tender; with a valid
            // price and tried set, a null pay shows the split error.
            var pay = ok ? PosMembershipSale.Split(CurrentTender(), send!.Value) : null;
            splitBox.Visibility = tender == "split" ? Visibility.Visible : Visibility.Collapsed;
            // The card remainder is shown only in split mode and only when the split succeeded.
            splitRest.Text = pay is not null && tender == "split"
                ? t.SplitCardRest.Replace(
                    "{amount}",
                    Money(PosMembershipSale.Major(pay.CardMinor)),
                    StringComparison.Ordinal)
                : string.Empty;
            splitRest.Visibility = splitRest.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            // The phone is normalised to E.164 before the guest check, and the error is shown only
            // after a confirm attempt has set tried.
            guestError.Visibility = tried && !PosMembershipSale.GuestOk(name.Text, PosMembershipSale.PhoneE164(phone.Text))
                ? Visibility.Visible
                : Visibility.Collapsed;
            splitError.Visibility = tried && ok && pay is null ? Visibility.Visible : Visibility.Collapsed;
            // dlg can be null when Refresh runs before the dialog exists; the confirm label shows
            // the entered amount, or a dash while the price is invalid.
            if (dlg is not null)
            {
                dlg.IsPrimaryEnabled = ok;
                dlg.PrimaryText = t.Confirm.Replace(
                    "{amount}",
                    ok ? Money(PosMembershipSale.Major(send!.Value)) : "—",
                    StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// The chip shows the plan name, an optional meta line and the list price. Selecting it
        /// resets the price box to that list price with two decimals and a dot separator, and
        /// clears the split cash so an earlier split amount does not carry over to the new plan.
        /// </summary>
        internal UIElement PlanChip(MembershipPlan p)
        {
            string meta = PosMembershipSale.PlanMeta(t, p, Money);
            return Ux.Chip(
                p.Name + (meta.Length > 0 ? "\n" + meta : "") + "\n"
                + Money(PosMembershipSale.Major(p.PriceMinor)),
                p.Id == plan.Id,
                Ux.Id("pos-membership-plan-" + p.Id),
                () =>
                {
                    plan = p;
                    price.Text = PosMembershipSale.Major(p.PriceMinor)
                        .ToString("0.00", CultureInfo.InvariantCulture);
                    splitCash.Text = string.Empty;
                    Refresh();
                });
        }

        /// <summary>
        /// Any text box wired to this handler causes a full Refresh, so the discount, split and
        /// confirm state follow each keystroke.
        /// </summary>
        internal void OnInputChanged(object sender, TextChangedEventArgs e)
        {
            Refresh();
        }
    }
}
