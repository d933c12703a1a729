/*
 * Edits a guest's allergy alert as a set of allergen codes plus a short note, and hands the result
 * to the save callback. Both the incoming value and every draft pass through
 * GuestAllergies.Normalize, so comparisons with GuestAllergies.Same see values of the same form.
 * Each chip toggle or note edit calls Refresh. Refresh rebuilds the chips and the counter, and
 * enables Save only while the draft differs from the starting value. Clear, which appears only
 * when an allergy already existed, saves null and skips the draft.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.Core.Orders;
using DravaTra.Catalog;
using DravaTra.Host;

namespace DravaTra.App.Screens;

/// <summary>
/// A guest-level allergy alert: allergen codes plus a short note.
/// </summary>
internal sealed class GuestAllergyView : System.Windows.Controls.UserControl, IPosSheet {
    private readonly GuestAllergy? _initial;
    private readonly string _locale;
    private readonly System.Action<GuestAllergy?> _save;
    private readonly System.Windows.Controls.TextBox _note;
    private readonly System.Windows.Controls.Button _ok;
    private IReadOnlyList<string> _codes;
    private readonly System.Windows.Controls.WrapPanel _chips = new();
    private readonly System.Windows.Controls.TextBlock _counter = Ux.Caption("");

    public GuestAllergyView(GuestAllergy? value, string locale,
        System.Action<GuestAllergy?> save, System.Action close) {
        // The value is normalized once here, so the later Same checks against _initial compare two
        // normalized values.
        _initial = GuestAllergies.Normalize(value);
        _locale = locale;
        _save = save;
        // With no starting allergy, the selection begins as an empty list.
        _codes = _initial?.Codes ?? [];
        _note = new() {
            Text = _initial?.Note ?? "", AcceptsReturn = false,
            TextWrapping = System.Windows.TextWrapping.Wrap, MinHeight = 56,
            Padding = new(8, 6, 8, 6), MaxLength = 120,
        };
        AutomationProperties.SetAutomationId(_note, "pos-guest-allergy-note");
        AutomationProperties.SetName(_note, PosAppStrings.PosTakingGuestAllergyNote);
        _note.ToolTip = PosAppStrings.PosTakingGuestAllergyNotePlaceholder;
        // Every keystroke runs Refresh, which updates the counter and decides again whether Save
        // is enabled.
        _note.TextChanged += (_, _) => Refresh();

        System.Windows.Controls.TextBlock hint = Ux.Muted(
            PosAppStrings.PosTakingGuestAllergyHint);
        AutomationProperties.SetAutomationId(_chips, "pos-guest-allergy-codes");
        System.Windows.Controls.StackPanel body = Ux.Column(8, hint,
            Ux.Section(PosAppStrings.PosTakingGuestAllergyAllergens), _chips,
            Ux.Labeled(PosAppStrings.PosTakingGuestAllergyNote, _note), _counter);
        _ok = Ux.Button(PosAppStrings.PosTakingGuestAllergySave,
            Ux.Id("pos-guest-allergy-save"), Save, ButtonKind.Primary, false);
        System.Windows.Controls.Button cancel = Ux.Button(
            PosAppStrings.PosTakingGuestAllergyCancel, Ux.Id("pos-guest-allergy-cancel"),
            close);
        List<System.Windows.UIElement> actions = [];
        // Clear is offered only when there was something to clear. It calls the save callback with
        // null directly and does not build a draft.
        if (_initial is not null) {
            actions.Add(Ux.Button(PosAppStrings.PosTakingGuestAllergyClear,
                Ux.Id("pos-guest-allergy-clear"), () => _save(null),
                ButtonKind.Danger));
        }
        actions.Add(cancel);
        actions.Add(_ok);
        Content = PosSheet.Frame("⚠ " + PosAppStrings.PosTakingGuestAllergyTitle,
            body, close, "pos-guest-allergy-modal",
            PosSheet.Actions([.. actions]), saveSession: true, trapFocus: true);
        // This first Refresh fills the chips and the counter and sets the Save state; without it
        // the panel opens blank.
        Refresh();
    }

    public bool OnEnter() {
        GuestAllergy? draft = Draft();
        // Enter saves only a non-null draft that differs from the starting value, and returns true
        // in every case.
        if (draft is not null && !GuestAllergies.Same(draft, _initial)) { Save(); }
        return true;
    }

    /// <summary>
    /// Rebuilt on each call from the current codes and note text, so it always matches what is on
    /// screen.
    /// </summary>
    private GuestAllergy? Draft() =>
        GuestAllergies.Normalize(new GuestAllergy(_codes, _note.Text));

    private void Save() => _save(Draft());

    private void Refresh() {
        _chips.Children.Clear();
        // Every known code gets a chip; a chip is shown as selected when its code is in _codes.
        foreach (string code in GuestAllergies.Codes) {
            string captured = code;
            System.Windows.Controls.Primitives.ToggleButton chip = Ux.Chip(
                Allergens.EmojiOf(code) + " " + TakingGuestAllergy.NameOf(code, _locale),
                _codes.Contains(code), Ux.Id("pos-guest-allergy-code-" + code),
                () => { _codes = GuestAllergies.Toggle(_codes, captured); Refresh(); });
            chip.MinHeight = 48;
            _chips.Children.Add(chip);
        }
        // The count is the raw note length against 120, the same limit as the box's MaxLength,
        // formatted with the invariant culture.
        _counter.Text = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{_note.Text.Length}/120");
        // Comparing against _initial means that undoing every edit disables Save again.
        _ok.IsEnabled = !GuestAllergies.Same(Draft(), _initial);
    }
}
