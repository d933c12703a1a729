/*
 * Builds the reservations view data and the order-ready queue board for a location, and handles
 * the per-line discount dialog and the menu tile's cart badge and stepper on the order-taking
 * screen. The two async loaders read through session storage and auth; they turn failures into
 * flags or null results instead of throwing, but let cancellation through. The discount dialog
 * reads the controller's draft to decide which line it applies to. It then rebuilds its chip rows,
 * preview and over-limit banner from one local closure whenever a field or chip changes. The tile
 * helpers rebuild a tile's quantity controls from the current quantity `q`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Data;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Print;
using DravaTra.Service.AdScreen;
using DravaTra.Service.OrderReady;
using DravaTra.Taking;
using Garvora.Scan;
using Garvora.Sync;
using Garvora.UI.Buttons;
using Garvora.UI.Controls;
using Garvora.UI.Icons;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ---- рабочая область ---------------------------------------------------

    // What RenderReservations paints: the staff list, the location's reservations (null while
    // unread) and whether the reservations read failed.
    private bool _reservationsFailed;
    private IReadOnlyList<Garvora.Orders.Hall.Reservation>? _reservations;
    private IReadOnlyList<EmployeeEntry> _reservationStaff = Array.Empty<EmployeeEntry>();

    // Reads the staff list and the location's reservations, repainting before and after; a failed
    // reservations read is logged and flagged, a failed staff read leaves the list empty.
    private async Task LoadReservationsAsync(LocationInfo loc)
    {
        // Clearing both fields before the first render makes RenderReservations show the unread
        // state rather than a previous location's list.
        _reservationsFailed = false;
        _reservations = null;
        RenderReservations();
        // Cancellation escapes this catch, so a cancelled load leaves `_reservations` null and
        // skips the second render.
        try { _reservationStaff = await Session.Staff.EmployeesAsync(Session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _reservationStaff = Array.Empty<EmployeeEntry>(); }
        try
        {
            // A null Value counts as failure even without an Error, so both cases reach the catch
            // below and set the failed flag.
            CopyRead<IReadOnlyList<Garvora.Orders.Hall.Reservation>> read = await new ReservationsRepository(Session.Storage, Session.Auth.Sessions, null, null).ReadReservationsAsync(loc.Id, Session.Life);
            if (read.Value == null)
            {
                throw read.Error ?? new InvalidOperationException("reservations unavailable");
            }
            _reservations = read.Value;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            CoreLogExtensions.Warn(Session.Log, "appointment-picker", "записи точки", ex);
            _reservationsFailed = true;
        }
        // Runs after either outcome, so the view shows the list, or the failure when
        // `_reservations` is still null and the flag is set.
        RenderReservations();
    }

    // The order-ready queue board stored for a location: no owner or a failed read → null,
    // a missing record → a board with both switches off.
    private async Task<PosQueueBoard?> LoadQueueBoardAsync(string locationId)
    {
        try
        {
            // Without an owner id the settings key cannot be formed, so there is nothing to read
            // and the board is null.
            string ownerId = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            if (string.IsNullOrEmpty(ownerId))
            {
                return null;
            }
            // The board text lives in the brand's data bucket under a key made from the owner and
            // location ids.
            string text = await Session.Storage.DownloadTextAsync(Session.Auth.Sessions.Brand.DataBucket, TakingLocationSettings.KeyOf(ownerId, locationId), Session.Life);
            return PosOrderReady.BoardOf(text);
        }
        catch (GarvoraCoreException ex) when (ex.Kind == CoreErrorKind.NotFound)
        {
            return new PosQueueBoard(false, false);
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex is IOException || ex is HttpRequestException || ex is GarvoraCoreException || ex is InvalidOperationException)
        {
            return null;
        }
    }

    // ---- скидка позиции -----------------------------------------------------

    // Pick a line, then a discount for it: a percent or an amount, with an optional reason.
    private void ShowLineDiscount()
    {
        PosSaleTexts st = SaleTexts;
        string kind = DefaultLineKind();
        double gross = PosLineMore.GrossCents(kind, Session.Settings.Data);
        string existingRaw = Ctl.Draft().SerializeBody();
        JsonObject existing = Ctl.Draft().Object(existingRaw);
        // Distinct values of each draft entry's "line" field, in first-seen order, are the lines a
        // discount can target.
        List<string> pulled = new();
        foreach (JsonObject d in Ctl.Draft().Array(existingRaw))
        {
            string? l = Ctl.Draft().Str(d, "line");
            if (l != null && !pulled.Contains(l!))
            {
                pulled.Add(l!);
            }
        }
        string? lineId = _selectedLineId;
        // A selection not among those lines is replaced by the first one, or cleared when there
        // are none, so `lineId` is either null or one of `pulled`.
        if (lineId == null || !pulled.Contains(lineId))
        {
            SelectLine(pulled.Count == 0 ? null : pulled[0]);
            lineId = _selectedLineId;
        }

        StackPanel body = new();
        TextBlock heading = new()
        {
            Text = st.LineDiscount,
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, "Pos.HeadingText");
        body.Children.Add(heading);
        // With no line to discount the dialog shows only the explanatory text and a cancel button,
        // and nothing else is built.
        if (lineId == null)
        {
            TextBlock none = new()
            {
                Text = st.DiscountNeedsLine,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0.0, 8.0, 0.0, 0.0),
            };
            none.SetResourceReference(TextBlock.ForegroundProperty, "Pos.MutedText");
            body.Children.Add(none);
            GarvoraDialog.ShowGarvoraDialog(Window.GetWindow(this), st.Discount, body, open: false, PosBrandTokens.DialogWidth(st.Discount), st.Cancel, GarvoraDialogIcon.None);
            return;
        }
        // The title is looked up among DraftTicketLines by LineId; if none matches, the heading
        // falls back to the default kind label.
        TicketLine? line = DraftTicketLines().FirstOrDefault((l) => l.LineId == lineId);
        TextBlock of = new()
        {
            Text = string.Concat(st.LineDiscountOf, ": ", line?.Title ?? kind, " · ", Ux.Price(gross, Sym())),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 4.0, 0.0, 0.0),
        };
        of.SetResourceReference(TextBlock.ForegroundProperty, "Pos.MutedText");
        body.Children.Add(of);

        // The discount type starts from DiscountKindFor, and the kind chips set it to "pct" or
        // "amount".
        string type = DiscountKindFor(line, kind);
        TextBox value = Ux.Input(null, "");
        TextBox reasonInput = Ux.Input(null, "");
        string sym = Sym();
        ContentControl typeRow = new()
        {
            Margin = new Thickness(0.0, 12.0, 0.0, 0.0),
        };
        ContentControl presetRow = new()
        {
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
        };
        TextBlock preview = new()
        {
            Margin = new Thickness(0.0, 12.0, 0.0, 0.0),
        };
        preview.SetResourceReference(TextBlock.ForegroundProperty, "Pos.MutedText");
        ContentControl overLimit = new()
        {
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
        };
        // The role's permissions decide whether the current rule shows the over-limit warning.
        RolePermissions perm = Ctl.MyRolePermissions(Session.Auth.MyRoleId);
        ContentControl reasonRow = new()
        {
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
        };
        TextBlock reasonTitle = new()
        {
            Text = st.DiscountReason,
        };
        reasonTitle.SetResourceReference(TextBlock.ForegroundProperty, "Pos.MutedText");
        body.Children.Add(typeRow);
        StackPanel valuePanel = new()
        {
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
        };
        valuePanel.Children.Add(value);
        body.Children.Add(valuePanel);
        body.Children.Add(presetRow);
        body.Children.Add(overLimit);
        body.Children.Add(reasonTitle);
        body.Children.Add(reasonRow);
        body.Children.Add(preview);
        TextBlock err = new()
        {
            Foreground = Brushes.Red,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 10.0, 0.0, 0.0),
        };
        body.Children.Add(err);

        // Stays null until ShowGarvoraDialog returns, so the first rebuild cannot touch the
        // primary button.
        GarvoraDialog? dlg = null;

        // A number stored on the existing draft under `k`, as invariant text; anything else is empty.
        string NumberText(string k) =>
            existing?[k] is JsonValue v && v.TryGetValue<double>(out double n) ? n.ToString(CultureInfo.InvariantCulture) : "";

        // A null rule means the fields do not yet form a valid discount; rebuild then blanks the
        // preview, hides the banner and disables the primary button.
        PosCheckDiscountRule? CurrentRule() => PosCheckDiscount.Draft(type, value.Text, reasonInput.Text, st.ReasonLabels);

        // The single rebuild for all three controls (kind chips, percent presets, reason chips): repaint them and
        // recompute the gross-based preview and whether the dialog may be confirmed from what is in the fields.
        void rebuild()
        {
            WrapPanel typeChips = new();
            // Each chip handler changes the captured state and calls rebuild, which replaces the
            // whole row, so chips never keep stale selection.
            typeChips.Children.Add(Ux.Chip(st.DiscountPercent + " %", type == "pct", Ux.Id("pos-line-discount-type-pct"), delegate
            {
                type = "pct";
                rebuild();
            }));
            typeChips.Children.Add(Ux.Chip(st.DiscountAmount + " " + sym, type == "amount", Ux.Id("pos-line-discount-type-amount"), delegate
            {
                type = "amount";
                rebuild();
            }));
            typeRow.Content = typeChips;

            // Percent presets are offered only for the percent type, and a preset shows as
            // selected when the trimmed value text equals its number.
            if (type == "pct")
            {
                WrapPanel presets = new();
                foreach (int p in PosCheckDiscount.Presets)
                {
                    string label = p.ToString(CultureInfo.InvariantCulture);
                    bool selected = value.Text.Trim() == label;
                    ToggleButton chip = Ux.Chip(label + "%", selected, Ux.Id("pos-line-discount-preset-" + p), delegate
                    {
                        // Setting the text also fires TextChanged, which calls rebuild as well.
                        value.Text = label;
                        rebuild();
                    });
                    chip.Margin = new Thickness(0.0, 0.0, 6.0, 6.0);
                    presets.Children.Add(chip);
                }
                presetRow.Content = presets;
            }
            else
            {
                presetRow.Content = null;
            }
            PosCheckDiscountRule? rule = CurrentRule();
            // The preview is the amount taken off the gross price, with a leading minus sign, for
            // example "−" followed by the formatted price.
            preview.Text = rule == null ? "" : ("−" + Ux.Price(PosLineMore.Damage(rule, gross), sym));
            // The banner's "{max}" placeholder is replaced, ordinally, by the label of the role's
            // maximum discount percent.
            overLimit.Content = rule != null && PosLineMore.NeedsApproval(perm, rule, gross)
                ? Ux.Banner(st.DiscountOverLimit.Replace("{max}", PosMenuPeriodLabel(perm.MaxDiscountPercent), StringComparison.Ordinal), BannerTone.Warning, Ux.Id("pos-line-discount-over-limit"))
                : null;

            WrapPanel reasonChips = new();
            foreach (var (code, _) in PosCheckDiscount.ReasonCodes)
            {
                string label = st.ReasonLabel(code);
                ToggleButton chip = Ux.Chip(label, reasonInput.Text.Trim() == label, Ux.Id("pos-line-discount-reason-" + code), delegate
                {
                    // The reason chips toggle: tapping the chip whose label equals the current
                    // reason clears it, tapping another one writes its label.
                    reasonInput.Text = reasonInput.Text.Trim() == label ? "" : label;
                    rebuild();
                });
                chip.Margin = new Thickness(0.0, 0.0, 6.0, 6.0);
                reasonChips.Children.Add(chip);
            }
            reasonRow.Content = reasonChips;
            if (dlg != null)
            {
                dlg.IsPrimaryEnabled = rule != null;
            }
        }

        // The first paint runs before the text handlers are attached, so the initial empty fields
        // do not trigger extra rebuilds.
        rebuild();
        value.TextChanged += delegate { rebuild(); };
        reasonInput.TextChanged += delegate { rebuild(); };

        dlg = GarvoraDialog.ShowGarvoraDialog(Window.GetWindow(this), st.Discount, body, open: false,
            Application.Current.TryFindResource("Layout.Width.DialogSm") is double w && double.IsFinite(w) && w > 0.0 ? w : PosBrandTokens.DialogWidth(st.Discount),
            st.Cancel, GarvoraDialogIcon.None, st.Discount);
        // Set after showing because rebuild skipped the button while `dlg` was null; the button
        // stays disabled until a later change produces a valid rule.
        dlg.IsPrimaryEnabled = false;
    }

    private string DefaultLineKind() => SaleTexts.ProductCategoryLabel(null);

    // The lines drawn from the draft as built-in sale lines (title, unit price, optional VAT rate, `lineId`).
    private IReadOnlyList<TicketLine> DraftTicketLines()
    {
        // Returns null for a missing key, a value that is not a JSON value, or one that does not
        // read as a double.
        double? NumberAt(JsonObject o, string key)
        {
            JsonValue? jsonValue = o[key] as JsonValue;
            if (jsonValue == null || !jsonValue!.TryGetValue<double>(out var v))
            {
                return null;
            }
            return v;
        }
        List<TicketLine> list = new();
        foreach (JsonObject d in Ctl.Draft().Array(Ctl.Draft().SerializeBody()))
        {
            string? key = Ctl.Draft().Str(d, "lineId");
            // Entries without a "lineId" or a "title" are skipped, and a missing unit price passes
            // a null amount.
            if (key != null)
            {
                string? t = Ctl.Draft().Str(d, "title");
                Wire.Money? m = Ctl.Draft().Amount(d, "unitPriceCents");
                if (t != null)
                {
                    // The VAT rate is clamped at zero and truncated to int, so 12.5 becomes 12, −3
                    // becomes 0, and a missing rate becomes 0.
                    list.Add(new(key, t, m?.Minor, null, (int)Math.Max(0.0, NumberAt(d, "vatRatePercent") ?? 0.0)));
                }
            }
        }
        IReadOnlyList<TicketLine> result = list;
        return result;
    }

    private static string DiscountKindFor(TicketLine? line, string fallback)
    {
        // When the fallback is already one of these five labels it wins over the line's title.
        if (fallback == "Обычная еда" || fallback == "Напиток без алкоголя" || fallback == "Алкогольный напиток" || fallback == "Табак и табачные изделия" || fallback == "Кулинария навынос")
        {
            return fallback;
        }
        // Otherwise the line's title is used if it matches one of those labels or "Меню"; any
        // other title, or no line, gives the fallback.
        string category = line?.Title ?? fallback;
        return category == "Обычная еда" || category == "Напиток без алкоголя" || category == "Алкогольный напиток" || category == "Табак и табачные изделия"
            ? category
            : category == "Кулинария навынос"
            ? category
            : category == "Меню" ? category : fallback;
    }

    // ---- плитка ------------------------------------------------------------

    // The tile's cart badge: shown with the quantity while the item is on the ticket and the look asks for it.
    private void UpdateCartBadge(Border badge, PosTileLook look, TextBlock count, CdnMenuItem item, double q)
    {
        // A quantity of zero or less hides the badge and blanks the count text, whatever the look
        // says.
        badge.Visibility = q > 0.0 && look.ShowCartBadge ? Visibility.Visible : Visibility.Collapsed;
        count.Text = q > 0.0 ? QtyFormat.FormatQty(q) : "";
    }

    // Rebuilds the tile's control after its first child: on a plain tile with the item on the ticket a
    // `− qty +` stepper (− takes one from the item's line, + adds another), otherwise a `×qty` pill while it
    // is on the ticket.
    private void UpdateTileControl(StackPanel right, bool plain, CdnMenuItem item, double q)
    {
        // Child 0 is kept and everything after it is removed, so repeated calls do not stack
        // controls; with `q` at zero or below nothing is added back.
        while (right.Children.Count > 1)
        {
            right.Children.RemoveAt(right.Children.Count - 1);
        }
        if (q > 0.0 && plain)
        {
            Button mc = StepButton("−", PosDiscardAskTexts.For(Session.Locale).Decrease, delegate
            {
                // MinusLineId picks which ticket line for this item loses one; when it returns
                // null the tap does nothing.
                string? lid = TakingScreen.MinusLineId(_ui.Lines, item.Id);
                if (lid != null)
                {
                    Ctl.ChangeLineQty(lid, -1);
                }
            });
            TextBlock qv = Ux.Text(QtyFormat.FormatQty(q), "Pos.Text.LineTotal", null);
            qv.MinWidth = 22.0;
            qv.TextAlignment = TextAlignment.Center;
            qv.VerticalAlignment = VerticalAlignment.Center;
            qv.SetResourceReference(TextBlock.ForegroundProperty, "Pos.AccentText");
            Button pl = StepButton("+", PosAppStrings.PosAddToTicket, delegate
            {
                // The plus button goes through TapItem, the same path as tapping the tile, rather
                // than changing a line's quantity directly.
                TapItem(item);
            });
            UserControl grp = Ux.Group("menu-item-stepper-" + item.Id, Ux.Row(mc, qv, pl), item.Name);
            grp.Margin = new Thickness(4.0, 0.0, 0.0, 0.0);
            right.Children.Add(grp);
        }
        else if (q > 0.0)
        {
            // On a non-plain tile only the read-only `×qty` pill is shown, with no stepper.
            Border badge = AccentPill("×" + QtyFormat.FormatQty(q), "menu-item-badge-" + item.Id);
            badge.Margin = new Thickness(8.0, 0.0, 8.0, 0.0);
            right.Children.Add(badge);
        }
    }
}
