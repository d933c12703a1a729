/*
 * Asks for the void reason and the waste-or-return choice for a pending TakingVoidGate ask, and
 * answers the gate exactly once. Attach watches the gate's Ask on the UI dispatcher: it closes an
 * open sheet whose ask is no longer the current object, and opens a new sheet for a non-null ask
 * with reason chips built from the location's settings. The _answered flag lets only one of
 * Confirm, Cancel, OnClosed or a replacement call Answer. Refresh rebuilds the chips, disposition
 * radios and footer after each reason edit, so the confirm button follows CanConfirm.
 */
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// <summary>
/// Shell-hosted sheet asking for the void reason and, where the policy allows,
/// whether the items go to waste or are returned. Confirm answers the gate with
/// the composed reason; Esc or backdrop answers with null.
/// </summary>
public sealed class VoidAskView : UserControl, IPosSheet
{
    private readonly TakingVoidGate _gate;
    private readonly VoidAsk _ask;
    /// <summary>
    /// Null when the policy needs no reason; ReasonText then yields an empty string.
    /// </summary>
    private readonly TextBox? _reason;
    private readonly WrapPanel _chips = new();
    private readonly StackPanel _dispositions = new();
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    private readonly IReadOnlyList<string> _reasonChips;
    /// <summary>
    /// Starts as Return and changes only through the radios shown under WasteChoice, but is always
    /// passed to Compose.
    /// </summary>
    private VoidDisposition _disposition = VoidDisposition.Return;
    /// <summary>
    /// Set before any Answer call so a later close or cancel does not answer a second time.
    /// </summary>
    private bool _answered;

    private VoidAskView(
        TakingVoidGate gate,
        VoidAsk ask,
        IReadOnlyList<string> reasonChips)
    {
        _gate = gate;
        _ask = ask;
        _reasonChips = reasonChips;
        var body = new StackPanel();
        body.Children.Add(Ux.Text(string.Join(", ", ask.Names), bold: true));
        if (ask.Policy.RequireReason)
        {
            body.Children.Add(Heading(PosAppStrings.VoidReasonLabel));
            body.Children.Add(_chips);
            _reason = Ux.Input(
                Ux.Id("void-ask-reason"),
                PosAppStrings.VoidReasonLabel, maxLength: 200);
            // Every keystroke re-runs Refresh so the selected chip and the confirm button's
            // enabled state track the text.
            _reason.TextChanged += (_, _) => Refresh();
            body.Children.Add(_reason);
        }
        if (ask.Policy.WasteChoice)
        {
            _dispositions.Margin = new(0, 12, 0, 0);
            body.Children.Add(_dispositions);
        }
        Content = PosSheet.Frame(
            PosAppStrings.VoidTitle,
            body,
            Cancel,
            "void-ask-sheet",
            _footer);
        // Focus goes to the reason box on load only when the policy asked for one.
        Loaded += (_, _) => _reason?.Focus();
        Refresh();
    }

    /// <summary>Opens while the gate's Ask is set — the host shows it through the shell
    /// and closes it when the ask changes.</summary>
    public static void Attach(PosShell shell, PosTaking taking)
    {
        VoidAskView? open = null;
        taking.VoidGate.Ask.Changed += ask => shell.Dispatcher.BeginInvoke(() =>
        {
            // A different or null ask replaces this sheet; marking it answered first keeps its
            // OnClosed from sending null for the new ask.
            if (open is { } current && !ReferenceEquals(current._ask, ask))
            {
                open = null;
                current._answered = true;
                shell.Close(current);
            }
            // A non-null open here means the same ask was raised again, so no second sheet is
            // built.
            if (ask == null || open != null) return;
            var session = taking.Session;
            string[] fallback =
            [
                PosAppStrings.PosReasonCashierError,
                PosAppStrings.PosReasonGuestDecline,
                PosAppStrings.PosReasonDishDefect,
                PosAppStrings.PosReasonLongWait,
                PosAppStrings.PosReasonTestTraining,
            ];
            // The chip list comes from the reasons configured for the current location and the
            // session locale, with the five built-in reasons passed as fallback.
            var chips = TakingVoidGate.ReasonChips(
                session.TakingSettings.ReasonsOf(taking.Controller.Taking.Value.Location?.Id),
                session.Locale, fallback);
            open = new(taking.VoidGate, ask, chips);
            shell.Open(open, "void-ask", SheetPlacement.Center, width: 520);
        });
    }

    public bool OnEnter()
    {
        // Enter counts as handled even when Confirm declines.
        Confirm();
        return true;
    }

    public void OnClosed()
    {
        if (_answered) return;
        _answered = true;
        _gate.Answer(null);
    }

    private string ReasonText => _reason?.Text ?? "";

    private void Confirm()
    {
        // With no acceptable reason Confirm does nothing and the sheet stays open.
        if (_answered || !TakingVoidGate.CanConfirm(_ask.Policy, ReasonText)) return;
        _answered = true;
        _gate.Answer(TakingVoidGate.Compose(_ask.Policy, ReasonText, _disposition));
    }

    private void Cancel()
    {
        if (_answered) return;
        _answered = true;
        _gate.Answer(null);
    }

    private static TextBlock Heading(string text)
    {
        var title = Ux.Caption(text);
        title.Margin = new(0, 12, 0, 4);
        return title;
    }

    private void Refresh()
    {
        if (_reason is not null)
        {
            _chips.Children.Clear();
            foreach (var reason in _reasonChips)
            {
                var value = reason;
                // Tapping a chip replaces the reason text; its TextChanged re-runs Refresh, which
                // marks that chip as selected.
                _chips.Children.Add(Ux.Chip(
                    value, ReasonText == value, null,
                    () => _reason.Text = value));
            }
        }
        if (_ask.Policy.WasteChoice)
        {
            _dispositions.Children.Clear();
            var options = new[]
            {
                (VoidDisposition.Waste, PosAppStrings.VoidWasteOption, PosAppStrings.VoidWasteHint),
                (VoidDisposition.Return, PosAppStrings.VoidReturnOption, PosAppStrings.VoidReturnHint),
            };
            foreach (var (disposition, label, hint) in options)
            {
                var useDisposition = disposition;
                // Radios are rebuilt on each Refresh, with IsChecked taken from _disposition so
                // the choice survives the rebuild.
                var option = new RadioButton
                {
                    GroupName = "void-disposition",
                    IsChecked = _disposition == disposition,
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    Content = Ux.Column(0, Ux.Text(label), Ux.Caption(hint)),
                };
                MoneyUx.Target(option);
                // The automation id carries the disposition's wire name.
                System.Windows.Automation.AutomationProperties.SetAutomationId(option, "void-ask-" + VoidDispositions.Wire(disposition));
                System.Windows.Automation.AutomationProperties.SetName(option, label);
                // Checking a radio only records the choice; nothing is sent until Confirm.
                option.Checked += (_, _) => _disposition = useDisposition;
                _dispositions.Children.Add(option);
            }
        }
        // Confirm is enabled only when CanConfirm accepts the current text, while Cancel is always
        // enabled.
        var confirm = Ux.Button(PosAppStrings.VoidConfirm, Ux.Id("void-ask-confirm"), Confirm, ButtonKind.DangerSolid,
            TakingVoidGate.CanConfirm(_ask.Policy, ReasonText));
        _footer.Content = PosSheet.Actions(Ux.Button(PosAppStrings.PosCancel, null, Cancel, ButtonKind.Quiet, true), confirm);
    }
}
