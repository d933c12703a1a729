/*
 * Shows a two-phase sheet for posting a bill to a hotel room folio. With `_picked` null, the sheet
 * lists open folios filtered by the search box. Once a folio is picked, it shows a confirm step
 * for that folio. `Pick` seeds the meal-package state (slot, covers, chosen lines), and `State`
 * turns it into the amount left for the room and whether posting that amount is blocked.
 * `ConfirmAsync` sends through `ConfirmMeal` when it is supplied, otherwise through `Confirm`, and
 * closes on success. `_busy` is set while the send is awaited; it disables buttons, back and
 * dismissal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Hotel;
using DravaTra.Service.Parcels;
using Garvora.UI.Controls;
using EmptyToggleHandler = System.Action<bool>;

namespace DravaTra.App.Screens;

/// <summary>
/// Hesabı odaya yazma sayfası. Açık folyolar listelenir ve oda adına göre
/// süzülür; kapalı satırlar seçilemez. Seçilen folyonun yemek paketi varsa
/// seçilen sipariş kalemleri pakete düşer, kalan tutar odaya yazılır.
/// </summary>
public sealed class RoomChargeView : UserControl, IPosSheet
{
    private readonly RoomChargeViewData _d;
    private readonly Action _close;
    private readonly ContentControl _body;
    private readonly ContentControl _footer;
    private readonly ContentControl _list;
    private readonly TextBox _search;
    /// <summary>
    /// Null means the selection phase; a folio means the confirm phase for that folio.
    /// </summary>
    private PosFolio? _picked;
    /// <summary>
    /// True only while `ConfirmAsync` awaits the send; every button built while it is set is
    /// disabled.
    /// </summary>
    private bool _busy;
    private bool _useMeal;
    /// <summary>
    /// Key of the chosen meal slot, matched against `MealSlot.Meal` in `State`; null when the folio
    /// has no package.
    /// </summary>
    private string? _meal;
    private int _covers = 1;
    /// <summary>
    /// Line ids of order lines put on the meal package; ordinal comparison so ids match exactly.
    /// </summary>
    private HashSet<string> _chosen = new(StringComparer.Ordinal);
    /// <summary>
    /// Replaced wholesale by `SetMealLines`; `Eligible` and the meal rest are always derived from
    /// the current value.
    /// </summary>
    private IReadOnlyList<MealLine> _mealLines;

    public RoomChargeView(RoomChargeViewData data, Action close)
    {
        _d = data;
        _close = close;
        _mealLines = data.MealLines;
        _body = new ContentControl { IsTabStop = false };
        _body.Focusable = false;
        _footer = new ContentControl { IsTabStop = false };
        _footer.Focusable = false;
        _list = new ContentControl { IsTabStop = false };
        _list.Focusable = false;
        _search = Ux.Input(Ux.Id("pos-room-charge-search"), data.Texts.RoomSearch, "");
        // Only the list is rebuilt while typing, so the search box stays attached and keeps focus
        // and caret.
        _search.TextChanged += delegate { RenderList(); };
        // The frame's close action is ignored while a send is in progress, matching `CanDismiss`.
        Content = PosSheet.Frame($"🛏️ {data.Texts.RoomCharge} · {data.Money(data.Amount)}",
            _body, delegate { if (!_busy) close(); }, "pos-room-charge",
            _footer, Ux.Id("pos-room-charge-close"));
        Render();
    }

    /// <summary>Gönderim sürerken sayfa kapatılamaz.</summary>
    public bool CanDismiss => !_busy;

    public event Action? Closed;

    public void OnClosed() => Closed?.Invoke();

    /// <summary>Geri: onay evresinden seçime döner; boşluk akışı bırakır.</summary>
    public bool OnBack()
    {
        // While busy, back is swallowed (returns true). In the selection phase, false is returned
        // so the caller handles back itself.
        if (_picked is null || _busy) return _busy;
        _picked = null;
        Render();
        return true;
    }

    /// <summary>Enter: onay evresinde onay düğmesine basılır; seçim evresinde
    /// sayfa tuşa dokunmaz.</summary>
    public bool OnEnter()
    {
        if (_picked is null) return false;
        // Fire-and-forget; repeated Enter presses are harmless because `ConfirmAsync` returns at
        // once while `_busy` is set.
        _ = ConfirmAsync();
        return true;
    }

    /// <summary>Seçim evresindeyken folyo listesini yeniden çizer.</summary>
    public void Reload()
    {
        if (_picked is null) RenderList();
    }

    private async Task ConfirmAsync()
    {
        // The picked folio is captured before awaiting, so the send uses the folio that was
        // confirmed.
        var pick = _picked;
        if (pick is null || _busy) return;
        // State is recomputed here because the Enter path reaches this method even when the
        // confirm button is disabled by `blocked`.
        var (slot, useMeal, rest, blocked) = State(pick);
        if (blocked) return;
        var packages = _d.Meals();
        // A meal choice is built only when the meal is in use and both the package data and the
        // matching slot exist. The chosen ids are copied into an array.
        var meal = useMeal && packages is not null && slot is not null
            ? new MealChoice(slot.Meal, _covers, packages.Day, _chosen.ToArray())
            : null;
        // Busy is set and the view redrawn before awaiting, so the confirm step shows a
        // `LoadingBox` and disabled buttons.
        _busy = true;
        Render();
        bool done;
        try
        {
            if (_d.ConfirmMeal is not null)
            {
                done = await _d.ConfirmMeal(pick, meal, rest);
            }
            else
            {
                // Without `ConfirmMeal`, only the folio is passed; the meal choice and rest amount
                // are not sent.
                done = await _d.Confirm(pick);
            }
        }
        catch
        {
            // Any exception counts as not done, so the sheet stays open on the confirm step.
            done = false;
        }
        finally
        {
            _busy = false;
        }
        // Success closes through the owner's callback; failure redraws with buttons enabled again.
        if (done) _close();
        else Render();
    }

    /// <summary>
    /// Only the folio whose id equals `OwnFolioId` gets `OwnStamp`; every other folio passes null
    /// to the `MealPackage` helpers.
    /// </summary>
    private MealStamp? Own(PosFolio f) => f.Id == _d.OwnFolioId ? _d.OwnStamp : null;

    private MealPackageInfo? PackageOf(PosFolio f)
    {
        var meals = _d.Meals();
        // Null when no package data is available or the folio has no entry; the data is re-read on
        // each call.
        return meals?.ByFolio.GetValueOrDefault(f.Id);
    }

    private IReadOnlyList<MealLine> Eligible => MealPackage.EligibleLines(_mealLines);

    /// <summary>Sipariş satırları değişince son sürüm buraya iner; seçim
    /// evresindeyken liste yeniden çizilir.</summary>
    public void SetMealLines(IReadOnlyList<MealLine> lines)
    {
        _mealLines = lines;
        // In the confirm phase the new lines are stored without a redraw; they take effect on the
        // next `Render`.
        if (_picked is null) RenderList();
    }

    private (MealSlot? Slot, bool UseMeal, double RestAmount, bool Blocked) State(PosFolio f)
    {
        var pkg = PackageOf(f);
        // The slot is found by the current `_meal` key; a folio whose package lacks that key gives
        // no slot.
        var slot = pkg?.Meals.FirstOrDefault(s => s.Meal == _meal);
        // The meal counts only with the toggle on, a matching slot and at least one chosen line.
        var useMeal = _useMeal && slot is not null && _chosen.Count > 0;
        var rest = useMeal ? MealPackage.Rest(_d.Amount, _mealLines, _chosen) : _d.Amount;
        // Blocked only when something remains for the room. If `MealPackage.Rest` returns 0 for
        // amount 100, a folio whose `ChargeBlock` is set can still be confirmed.
        return (slot, useMeal, rest, rest > 0 && f.ChargeBlock(rest) is not null);
    }

    private void Pick(PosFolio f)
    {
        var pkg = PackageOf(f);
        // The default slot depends on the current hour and, for the own folio, its stamp.
        var slot = pkg is null ? null : MealPackage.DefaultSlot(pkg, _d.Hour(), Own(f));
        var eligible = Eligible;
        _useMeal = slot is not null && eligible.Count > 0;
        _meal = slot?.Meal;
        // Default covers come from the slot's remaining count and the ticket's guest count;
        // without a slot it is 1.
        _covers = slot is null ? 1 : MealPackage.DefaultCovers(MealPackage.SlotLeft(slot, Own(f)), _d.TicketGuests);
        // A fresh set so choices from a previously picked folio never carry over; with the meal
        // on, every eligible line starts chosen.
        _chosen = new HashSet<string>(_useMeal ? eligible.Select(l => l.LineId)
            : Array.Empty<string>(), StringComparer.Ordinal);
        _picked = f;
        Render();
    }

    private void Render()
    {
        if (_picked is { } f)
        {
            RenderConfirm(f);
            return;
        }
        // A WPF element can have only one parent, so the search box and list are detached from the
        // old column before being added to the new one.
        if (_search.Parent is Panel holder) holder.Children.Remove(_search);
        if (_list.Parent is Panel listHolder) listHolder.Children.Remove(_list);
        _body.Content = Ux.Column(8, _search, _list);
        // The selection phase has no footer actions.
        _footer.Content = null;
        RenderList();
    }

    private void RenderList()
    {
        var t = _d.Texts;
        // Folios are filtered by room name against the search text.
        var folios = RoomCharge.Folios(_d.Folios(), _d.RoomName, _search.Text);
        var stack = new StackPanel();
        var error = _d.Error();
        // An error takes priority over everything; loading shows only when no folios have arrived
        // yet.
        if (error is not null)
        {
            stack.Children.Add(Ux.Banner(error, BannerTone.Error, Ux.Id("pos-room-charge-error")));
            stack.Children.Add(Ux.Button(t.Retry, Ux.Id("pos-room-charge-retry"), _d.Retry, ButtonKind.Normal, true));
        }
        else if (_d.Loading() && folios.Count == 0)
        {
            stack.Children.Add(Ux.Group("pos-room-charge-loading", Ux.Muted(t.Loading), t.Loading));
        }
        else if (folios.Count == 0)
        {
            stack.Children.Add(Ux.Group("pos-room-charge-empty", Ux.Muted(t.RoomEmpty), t.RoomEmpty));
        }
        else
        {
            foreach (var f in folios)
                stack.Children.Add(FolioRow(RoomCharge.Row(f, _d.Amount, _d.RoomName)));
            // The hint appears when any listed folio blocks a charge of the full amount.
            if (folios.Any(f => f.ChargeBlock(_d.Amount) is not null))
                stack.Children.Add(Ux.Group("pos-room-charge-blocked-hint",
                    Ux.Caption(t.RoomBlockedHint), t.RoomBlockedHint));
        }
        _list.Content = stack;
    }

    private UIElement FolioRow(RoomChargeRow row)
    {
        var t = _d.Texts;
        var f = row.Folio;
        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        info.Children.Add(Ux.Text($"🛏️ {row.RoomName}", "Garvora.Text.Body", null, true, false));
        if (!string.IsNullOrEmpty(f.Label)) info.Children.Add(Ux.Caption(f.Label!));
        // A blocked row shows its reason. An open row shows the remaining limit, with "{amount}"
        // replaced, when `LimitLeft` has a value, and otherwise shows no note.
        var note = row.Blocked switch
        {
            "no_post" => t.RoomNoPost,
            "charge_limit" => t.RoomOverLimit,
            _ => row.LimitLeft is { } left ? t.RoomLimitLeft.Replace("{amount}", _d.Money(left), StringComparison.Ordinal) : null,
        };
        if (note is not null)
            info.Children.Add(Ux.Group("pos-room-charge-note-" + f.Id,
                row.Blocked is null ? Ux.Caption(note) : Ux.Text(note, "Garvora.Text.Body", Ux.Rgb(0xB91C1C, 1), true, true), note));
        var pkg = PackageOf(f);
        if (pkg is not null)
        {
            var mealNote = MealPackage.RowNote(t, pkg);
            info.Children.Add(Ux.Group("pos-room-charge-meal-note-" + f.Id,
                Ux.Text(mealNote, "Garvora.Text.Caption", Ux.Rgb(0x047857, 1), false, true), mealNote));
        }
        // A blocked row stays pickable when there are eligible lines and the package is open, so
        // the meal can take part of the amount.
        var locked = row.Blocked is not null
            && (Eligible.Count <= 0 || !MealPackage.Open(pkg, Own(f)));
        var pick = Ux.CardButton(Ux.Split(info, Ux.Caption($"{t.RoomBalance} {_d.Money(row.Balance)}")),
            "pos-room-charge-" + f.Id,
            $"{row.RoomName} · {t.RoomBalance} {_d.Money(row.Balance)}",
            delegate { Pick(f); });
        pick.IsEnabled = !_busy && !locked;
        pick.Margin = new Thickness(0, 0, 0, 6);
        var mine = _d.SettleOf?.Invoke(f);
        // A settle button is added only when both `SettleOf` yields a value and `Settle` is set;
        // `Payment` picks between the pay and close ids.
        if (mine is null || _d.Settle is null) return pick;
        var open = _d.Settle;
        var button = Ux.Button(mine.Value.Label,
            mine.Value.Payment ? Ux.Id("pos-folio-pay-" + f.Id) : Ux.Id("pos-folio-close-" + f.Id),
            delegate { open(f); }, ButtonKind.Normal, !_busy);
        button.Margin = new Thickness(6, 0, 0, 6);
        return Ux.Split(pick, button);
    }

    private void RenderConfirm(PosFolio f)
    {
        var t = _d.Texts;
        // A folio without a room id passes an empty string to `RoomName`.
        var label = _d.RoomName(f.RoomId ?? "");
        var (slot, useMeal, rest, blocked) = State(f);
        var step = new StackPanel { Tag = "pos-room-charge-confirm-step" };
        var question = t.RoomConfirm
            .Replace("{amount}", _d.Money(rest), StringComparison.Ordinal)
            .Replace("{room}", label, StringComparison.Ordinal);
        step.Children.Add(Ux.Group("pos-room-charge-confirm-text", Ux.Text(question, "Garvora.Text.Body", null, true, true), question));
        if (!string.IsNullOrEmpty(f.Label))
            step.Children.Add(Ux.Caption(t.RoomAccount.Replace("{name}", f.Label, StringComparison.Ordinal)));
        var pkg = PackageOf(f);
        // The meal panel appears only when the folio has a package with a slot matching `_meal`.
        if (pkg is not null && slot is not null) step.Children.Add(MealPanel(f, pkg, slot, rest));
        if (blocked)
            step.Children.Add(Ux.Banner(t.MealRestBlocked, BannerTone.Error,
                Ux.Id("pos-room-charge-rest-blocked")));
        step.Children.Add(Ux.Muted(t.RoomConfirmHint));
        // The slip is offered only when an amount is left for the room.
        if (rest > 0 && _d.Slip?.Invoke(f, rest) is { } slip) step.Children.Add(slip);
        if (_busy) step.Children.Add(new LoadingBox());
        _body.Content = Ux.Group("pos-room-charge-confirm-step", step, question);
        var back = Ux.Button(t.Back, Ux.Id("pos-room-charge-back"), delegate { OnBack(); }, ButtonKind.Normal, !_busy);
        // When the meal covers everything (rest 0 or less), the primary button uses the meal
        // confirm text.
        var confirm = Ux.Button(useMeal && rest <= 0 ? t.MealConfirmButton : t.RoomConfirmButton,
            Ux.Id("pos-room-charge-confirm"),
            delegate { _ = ConfirmAsync(); }, ButtonKind.Primary, !_busy && !blocked);
        _footer.Content = PosSheet.Actions(back, confirm);
    }

    private UIElement MealPanel(PosFolio f, MealPackageInfo pkg, MealSlot slot, double rest)
    {
        var t = _d.Texts;
        var eligible = Eligible;
        var panel = new StackPanel();
        // The toggle is disabled when there are no eligible lines; each change redraws so `rest`
        // and `blocked` are recomputed.
        panel.Children.Add(Check(t.MealUse, "pos-room-charge-meal-use", _useMeal, eligible.Count > 0,
            on => { _useMeal = on; Render(); }));
        if (eligible.Count == 0) panel.Children.Add(Ux.Caption(t.MealNoLines));
        if (_useMeal && eligible.Count > 0)
        {
            // Slot chips appear only when the package has more than one slot.
            if (pkg.Meals.Count > 1)
            {
                panel.Children.Add(Ux.Wrap(pkg.Meals.Select<MealSlot, UIElement>(s =>
                    Ux.Chip(MealPackage.Label(t, s.Meal), s.Meal == _meal, "pos-room-charge-meal-" + s.Meal, delegate
                    {
                        // A slot with zero left cannot be chosen; a null count compares unequal to
                        // 0, so it stays selectable.
                        if (MealPackage.SlotLeft(s, Own(f)) == 0) return;
                        _meal = s.Meal;
                        _covers = MealPackage.DefaultCovers(MealPackage.SlotLeft(s, Own(f)), _d.TicketGuests);
                        Render();
                    })).ToArray()));
            }
            var left = MealPackage.SlotLeft(slot, Own(f));
            var minus = Ux.Button("−", Ux.Id("pos-room-charge-covers-minus"),
                delegate { _covers--; Render(); }, ButtonKind.Normal, _covers > 1);
            var plus = Ux.Button("+", Ux.Id("pos-room-charge-covers-plus"),
                delegate { _covers++; Render(); }, ButtonKind.Normal, left is null || _covers < left);
            var count = Ux.Group("pos-room-charge-covers",
                Ux.Text(_covers.ToString(CultureInfo.InvariantCulture), "Garvora.Text.Body", null, true, true),
                _covers.ToString(CultureInfo.InvariantCulture));
            var counter = Ux.Row(Ux.Text(t.MealCovers, "Garvora.Text.Body", null, false, true), minus, count, plus);
            // The "left of limit" caption shows only when the remaining count is known and the
            // slot has a positive limit.
            if (left is { } n && slot.Limit > 0)
                counter.Children.Add(Ux.Caption(t.MealLeft
                    .Replace("{left}", n.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)
                    .Replace("{limit}", slot.Limit.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal)));
            panel.Children.Add(counter);
            panel.Children.Add(Ux.Caption(t.MealLines));
            foreach (var line in eligible)
                panel.Children.Add(Check($"{line.Name} × {line.Quantity.ToString(CultureInfo.InvariantCulture)} · {_d.Money(line.Gross)}",
                    "pos-room-charge-meal-line-" + line.LineId, _chosen.Contains(line.LineId),
                    true, on => { if (on) _chosen.Add(line.LineId); else _chosen.Remove(line.LineId); Render(); }));
            // Shows the amount still posted to the room, or a no-rest text when the package covers
            // it all.
            var left_line = rest > 0
                ? t.MealRest.Replace("{amount}", _d.Money(rest), StringComparison.Ordinal)
                : t.MealNoRest;
            panel.Children.Add(Ux.Group("pos-room-charge-meal-rest",
                Ux.Text(left_line, "Garvora.Text.Body", null, true, true), left_line));
        }
        var box = new Border
        {
            BorderBrush = Ux.Rgb(0xE5E7EB, 1), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10), Margin = new Thickness(0, 6, 0, 6), Child = panel,
        };
        return Ux.Group("pos-room-charge-meal", box, t.MealUse);
    }

    private static CheckBox Check(string label, string testId, bool on, bool enabled, EmptyToggleHandler changed)
    {
        // `IsChecked` is set before the handlers are attached, so building the box never fires
        // `changed`.
        var box = new CheckBox { Content = label, IsChecked = on, IsEnabled = enabled, Margin = new Thickness(0, 4, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center };
        AutomationProperties.SetAutomationId(box, testId);
        box.Checked += delegate { changed(true); };
        box.Unchecked += delegate { changed(false); };
        return box;
    }
}
