/*
 * Shows a modal for age-restricted lines and turns the cashier's answer into a single controller
 * call. Attach subscribes once to the controller's prompt changes. On the shell's dispatcher it
 * then opens a view, updates the open one in place, or closes it when the prompt clears or its
 * token changes. Each edit of the birth-date box reruns Refresh, which rebuilds the hint, the
 * verdict strip and the footer buttons from the parsed age. The _answered flag lets at most one of
 * confirm, refuse or later reach the controller per view, including the close path through
 * OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.App.Ui;
using DravaTra.Taking;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>SELL AGE-RESTRICTED — the interactive modal. The controller's prompt
/// (<see cref="PosOrderController.AgeCheck"/>) brings the lines and the required age; the cashier answers
/// with a birth date or by ID, refuses the sale, or postpones it. The result strip tones the card by the
/// outcome.</summary>
public sealed class AgeCheckView : UserControl, IPosSheet
{
    readonly PosOrderController _ctl;
    readonly AgeCheckTexts _tx;
    readonly Func<DateOnly> _today;
    readonly ContentControl _items = new() { IsTabStop = false, Focusable = false };
    readonly TextBox _dob;
    readonly ContentControl _hint = new() { IsTabStop = false, Focusable = false };
    readonly StackPanel _body = new();
    /// <summary>
    /// Required age the current frame was built for; Frame compares against it to decide whether to
    /// rebuild.
    /// </summary>
    int _title_age;
    readonly ContentControl _result = new() { IsTabStop = false, Focusable = false };
    readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// Set before any controller call, and by Attach before closing, so later clicks, Enter or the
    /// close callback do nothing.
    /// </summary>
    bool _answered;

    internal AgeCheckView(PosOrderController ctl, AgeCheckPrompt prompt, string locale, Func<DateOnly>? today = null)
    {
        _ctl = ctl;
        _tx = AgeCheckTexts.For(locale);
        // Without a supplied function the age is measured against today's local date.
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.Now));
        Prompt = prompt;

        _body.Children.Add(Ux.Caption(_tx.Subtitle));

        _items.Margin = new Thickness(0, 12, 0, 0);
        _body.Children.Add(_items);

        _dob = Ux.Input(Ux.Id("pos-age-check-dob"), _tx.BirthDate, "");
        _dob.ToolTip = _tx.BirthDatePlaceholder;
        // Every keystroke reruns the whole validation and button pass.
        _dob.TextChanged += (_, _) => Refresh();
        var dob_field = Ux.Labeled(_tx.BirthDate, Ux.Column(4, _dob, _hint));
        dob_field.Margin = new Thickness(0, 12, 0, 0);
        _body.Children.Add(dob_field);

        _result.Margin = new Thickness(0, 8, 0, 0);
        _body.Children.Add(_result);

        // Focus on arrival — the cashier types the DOB first.
        Loaded += (_, _) => _dob.Focus();

        Update(prompt);
    }

    /// <summary>Chrome + frame, once per required age; later refreshes keep the frame.</summary>
    void Frame(int minAge)
    {
        // Same required age and a frame already built: keep it, so only the parts inside the frame
        // change.
        if (_title_age == minAge && Content is not null) return;
        _title_age = minAge;
        // A WPF element can have only one parent, so body and footer are detached from the old
        // frame before being placed in a new one.
        if (_body.Parent is Border b0) b0.Child = null;
        if (_footer.Parent is Border b1) b1.Child = null;
        bool rebuilt = Content is not null;
        Content = PosSheet.Frame("🔞 " + AgeCheckTexts.Fill(_tx.Title, ("n", minAge)),
            _body, Later, "pos-age-check-modal", _footer);
        // On a rebuild the birth-date box moves into a new tree, so focus is restored after
        // layout; the first build relies on the Loaded handler.
        if (rebuilt) Dispatcher.BeginInvoke(() => _dob.Focus());
    }

    internal AgeCheckPrompt Prompt { get; private set; }

    /// <summary>Attach-once: point the controller's settings sources at this session, then open, update
    /// or close the modal as the controller's prompt changes.</summary>
    public static void Attach(
        PosShell shell, PosTaking taking)
    {
        var ctl = taking.Controller;
        var s = taking.Session;
        ctl.AgeCheckSettingsOf = s.TakingSettings.AgeCheckOf;
        ctl.EgaisSettingsOf = s.TakingSettings.EgaisOf;
        ctl.AgeCheck.AttachHost();
        AgeCheckView? open = null;
        // Prompt changes are marshalled to the shell's dispatcher before any view is touched.
        ctl.AgeCheck.Prompt.Changed += p => shell.Dispatcher.BeginInvoke(() =>
        {
            // A cleared prompt, or one with a different token, closes the open view; a new token
            // then opens a fresh view below.
            if (open is { } o && (p is null || o.Prompt.Token != p.Token))
            {
                open = null;
                // Marked answered so the close callback's Later does not postpone a prompt that is
                // already gone.
                o._answered = true;
                shell.Close(o);
            }
            if (p is null) return;
            if (open is { } o2) o2.Update(p);
            else
            {
                open = new AgeCheckView(ctl, p, s.Locale);
                shell.Open(open, "pos-age-check", SheetPlacement.Center, 520);
            }
        });
        ctl.AgeCheck.Noticed += (string text) => shell.Dispatcher.BeginInvoke(() =>
            s.ShowFlash(text));
    }

    internal void Update(AgeCheckPrompt p)
    {
        Prompt = p;
        Frame(p.MinAge);
        var items = new StackPanel();
        // The heading and bullets appear only when there are lines; an empty list leaves the items
        // area blank.
        if (p.Lines.Count > 0)
        {
            items.Children.Add(Ux.Text(_tx.ItemsLabel, "Garvora.Text.Body", bold: true));
            foreach (var l in p.Lines)
                items.Children.Add(Ux.Text($"• {l.Label}", "Garvora.Text.Body"));
        }
        _items.Content = p.Lines.Count > 0 ? Ux.Group("pos-age-check-items", items, _tx.ItemsLabel) : null;
        Refresh();
    }

    /// <summary>
    /// Null for a blank box and also when parsing fails; Refresh tells the two apart by the trimmed
    /// text.
    /// </summary>
    DateOnly? Birth => _dob.Text.Trim().Length > 0
        ? AgeCheckRules.ParseBirthDate(_dob.Text, _today())
        : null;

    int? Years => Birth is { } d ? AgeCheckRules.FullYears(d, _today()) : null;

    /// <summary>Single pass after every input event: the hint line (what is missing or wrong), the
    /// result strip (the verdict, toned), and the confirm button — confirm by birth date once the age
    /// passes the rule, otherwise confirm by ID, disabled while the birth date reads under age.</summary>
    void Refresh()
    {
        bool invalid = _dob.Text.Trim().Length > 0 && Birth is null;
        _hint.Content = invalid
            ? MoneyUx.Toned(Ux.Caption(_tx.BirthDateInvalid), BannerTone.Error)
            : Ux.Caption(_tx.BirthDateHint);

        int? years = Years;
        // With MinAge 18, a parsed age of 17 is under and toned as an error, while 18 is toned as
        // success.
        bool under = years is { } y && y < Prompt.MinAge;
        var tone = under ? BannerTone.Error : BannerTone.Success;
        _result.Content = years is { } n
            ? Ux.Group("pos-age-check-result",
                MoneyUx.ToneBox(MoneyUx.ToneLine(
                    AgeCheckTexts.Fill(under ? _tx.AgeUnder : _tx.AgeOk, ("age", n)),
                    tone, "Pos.Text.Body", bold: true), tone))
            : null;

        // A passing age offers confirmation by birth date. Otherwise it offers confirmation by ID,
        // disabled only when a known age is under; a blank or invalid date leaves it enabled.
        var confirmDob = years is { } a && a >= Prompt.MinAge
            ? Ux.Button(AgeCheckTexts.Fill(_tx.ConfirmBirthDate, ("age", a)),
                Ux.Id("pos-age-check-confirm-dob"), ConfirmDob, ButtonKind.Primary)
            : Ux.Button(AgeCheckTexts.Fill(_tx.ConfirmId, ("n", Prompt.MinAge)),
                Ux.Id("pos-age-check-confirm-id"), ConfirmId, ButtonKind.Primary, enabled: !under);
        _footer.Content = PosSheet.Actions(
            Ux.Button(_tx.Refuse, Ux.Id("pos-age-check-refuse"), Refuse, ButtonKind.Danger),
            Ux.Button(_tx.Later, Ux.Id("pos-age-check-later"), Later, ButtonKind.Quiet),
            confirmDob);
    }

    void ConfirmDob()
    {
        // The age is checked again here, so only a known, passing age is ever sent.
        if (_answered || Years is not { } y || y < Prompt.MinAge) return;
        _answered = true;
        _ctl.ConfirmAge("birth_date", y);
    }

    void ConfirmId()
    {
        // Blocks only a known under-age date; a blank or unparseable date still allows the ID
        // confirmation.
        if (_answered || Years is { } y && y < Prompt.MinAge) return;
        _answered = true;
        _ctl.ConfirmAge("id_checked");
    }

    void Refuse()
    {
        if (_answered) return;
        _answered = true;
        _ctl.RefuseAgeSale();
    }

    void Later()
    {
        if (_answered) return;
        _answered = true;
        _ctl.AgeCheckLater();
    }

    public bool OnEnter()
    {
        // Enter acts only with a passing birth date; otherwise it returns false without touching
        // the controller.
        if (Years is not { } n || n < Prompt.MinAge) return false;
        ConfirmDob();
        return true;
    }
    /// <summary>
    /// Closing the sheet counts as postponing, unless an answer was already given.
    /// </summary>
    public void OnClosed() => Later();
}
