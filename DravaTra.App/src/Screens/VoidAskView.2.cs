/*
 * Prompts for what a void requires before it proceeds: a reason, picked from chips or typed, when
 * the policy requires one, and a waste-or-return choice when the policy asks for it. Attach
 * watches the gate's Ask value. On each change it closes a shown sheet whose ask is no longer the
 * current one, and for a new non-null ask it builds reason chips from the location's configured
 * reasons, the locale and a set of built-in labels, then opens a single sheet. The _answered flag
 * gives each sheet at most one answer to the gate: Confirm sends the composed reply, Cancel or
 * closing sends null, and a sheet closed because its ask changed sends nothing. Refresh rebuilds
 * the chips, radios and footer after every reason edit, so the confirm button's enabled state
 * follows CanConfirm.
 */
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Taking;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Void-policy prompt: a void that needs a reason, or one that needs the
/// waste/return choice.
///
/// Bound to the <see cref="TakingVoidGate"/> through its <see cref="VoidAsk"/>;
/// the gate is answered when the sheet is confirmed, cancelled or closed.
/// </summary>
public sealed class VoidAskView : UserControl, IPosSheet
{
    readonly TakingVoidGate _gate;
    readonly VoidAsk _ask;
    /// <summary>
    /// This stays null when the policy needs no reason; ReasonText then reads "" and no chips are
    /// built.
    /// </summary>
    readonly TextBox? _reason;
    readonly IReadOnlyList<string> _reasonChips;
    readonly WrapPanel _chips = new();
    readonly StackPanel _dispositions = new();
    readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// This default is passed to Compose even when the policy offers no waste choice, and it stays
    /// in effect until a radio is checked.
    /// </summary>
    VoidDisposition _disposition = VoidDisposition.CustomerReturned;
    /// <summary>
    /// Once set, the flag blocks any further answer from Confirm, Cancel or OnClosed.
    /// </summary>
    bool _answered;

    VoidAskView(TakingVoidGate gate, VoidAsk ask, IReadOnlyList<string> reasonChips)
    {
        _gate = gate;
        _ask = ask;
        _reasonChips = reasonChips;

        var body = new StackPanel();
        body.Children.Add(Ux.Text(string.Join(", ", ask.Names), "Garvora.Text.Body", paragraph: true));

        if (ask.Policy.RequireReason)
        {
            body.Children.Add(Heading(PosAppStrings.VoidReasonLabel));
            body.Children.Add(_chips);
            _reason = Ux.Input(Ux.Id("void-ask-reason"), PosAppStrings.VoidReasonLabel, maxLength: 200);
            _reason.TextChanged += (_, _) => Refresh();
            body.Children.Add(_reason);
        }

        if (ask.Policy.WasteChoice)
        {
            _dispositions.Margin = new Thickness(0, 12, 0, 0);
            body.Children.Add(_dispositions);
        }

        Content = PosSheet.Frame(PosAppStrings.VoidTitle, body, Cancel,
            "void-ask-sheet", footer: _footer);
        // When a reason box exists, it takes focus as soon as the sheet loads, so typing can start
        // at once.
        Loaded += (_, _) => _reason?.Focus();
        Refresh();
    }

    /// <summary>Bring the sheet up whenever the gate is asked, dismiss it when
    /// the ask resolves some other way than this view's own buttons.</summary>
    public static void Attach(PosShell shell, PosTaking taking)
    {
        VoidAskView? open = null;
        taking.VoidGate.Ask.Changed += ask =>
            shell.Dispatcher.BeginInvoke(() =>
            {
                // A different ask instance, including null, makes the shown sheet stale. The flag
                // is set before Close, so OnClosed does not answer null for an ask that was
                // already settled elsewhere.
                if (open is { } current && !ReferenceEquals(current._ask, ask))
                {
                    open = null;
                    current._answered = true;
                    shell.Close(current);
                }
                // If the changed value is the same instance as the shown ask, the open sheet is
                // simply left in place.
                if (ask is null || open is not null) return;

                var session = taking.Session;
                // The location may be absent, in which case ReasonsOf receives a null id.
                var reasons = session.TakingSettings.ReasonsOf(taking.Controller.Taking.Value.Location?.Id);
                var chips = TakingVoidGate.ReasonChips(
                    reasons, session.Locale,
                    new[]
                    {
                        PosAppStrings.PosReasonCashierError, PosAppStrings.PosReasonGuestDecline,
                        PosAppStrings.PosReasonDishDefect, PosAppStrings.PosReasonLongWait,
                        PosAppStrings.PosReasonTestTraining
                    });
                open = new VoidAskView(taking.VoidGate, ask, chips);
                shell.Open(open, "void-ask", SheetPlacement.Center, maxWidth: 520);
            });
    }

    /// <summary>Enter confirms wherever the focus is, provided confirmation is possible.</summary>
    public bool OnEnter()
    {
        Confirm();
        return true;
    }

    public void OnClosed()
    {
        if (_answered) return;
        _answered = true;
        _gate.Answer(null);
    }

    string ReasonText => _reason?.Text ?? "";

    void Confirm()
    {
        // Confirm is a no-op after an answer or while CanConfirm rejects the current reason text,
        // so Enter is harmless in both cases.
        if (_answered || !TakingVoidGate.CanConfirm(_ask.Policy, ReasonText)) return;
        _answered = true;
        _gate.Answer(TakingVoidGate.Compose(_ask.Policy, ReasonText, _disposition));
    }

    void Cancel()
    {
        if (_answered) return;
        _answered = true;
        _gate.Answer(null);
    }

    static TextBlock Heading(string text)
    {
        var t = Ux.Caption(text);
        t.Margin = new Thickness(0, 12, 0, 4);
        return t;
    }

    void Refresh()
    {
        if (_reason is not null)
        {
            _chips.Children.Clear();
            foreach (var label in _reasonChips)
            {
                var chosen = label;
                // Clicking a chip writes its label into the reason box. That raises TextChanged
                // and a Refresh, and the chip whose label equals the text exactly is then drawn as
                // chosen.
                _chips.Children.Add(Ux.Chip(chosen, ReasonText == chosen, onClick: () => _reason.Text = chosen));
            }
        }

        if (_ask.Policy.WasteChoice)
        {
            _dispositions.Children.Clear();
            (VoidDisposition Value, string Label, string Hint)[] options =
            {
                (VoidDisposition.AlreadyCooked, PosAppStrings.VoidWasteOption, PosAppStrings.VoidWasteHint),
                (VoidDisposition.CustomerReturned, PosAppStrings.VoidReturnOption, PosAppStrings.VoidReturnHint)
            };
            foreach (var (value, label, hint) in options)
            {
                var disposition = value;
                var radio = new RadioButton
                {
                    GroupName = "void-disposition",
                    IsChecked = _disposition == value,
                    MinHeight = 48,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = Ux.Column(0, Ux.Text(label, "Garvora.Text.Body", paragraph: true), Ux.Caption(hint))
                };
                // The automation id suffix comes from VoidDispositions.Wire for the option's
                // value.
                AutomationProperties.SetAutomationId(radio, "void-ask-" + VoidDispositions.Wire(value));
                AutomationProperties.SetName(radio, label);
                radio.Checked += (_, _) => _disposition = disposition;
                _dispositions.Children.Add(radio);
            }
        }

        var confirm = Ux.Button(PosAppStrings.VoidConfirm, Ux.Id("void-ask-confirm"), Confirm,
            ButtonKind.Primary, TakingVoidGate.CanConfirm(_ask.Policy, ReasonText));
        _footer.Content = PosSheet.Actions(
            Ux.Button(PosAppStrings.PosCancel, onClick: Cancel), confirm);
    }
}
