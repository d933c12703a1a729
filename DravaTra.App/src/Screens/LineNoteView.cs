/*
 * Edits one ticket line's cook note as a LineNoteDraft, which holds the selected presets and free
 * text. Preset chips toggle entries in the draft, and the text box replaces its free text. Each
 * change calls Refresh, which rebuilds the chips and the length counter. Apply composes the draft
 * into one string and passes it on, or passes null when the result is empty.
 */
using System.Windows.Automation;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Host;

namespace DravaTra.App.Screens;

/// <summary>
/// A cook's note for one line: quick presets plus free text.
/// </summary>
internal sealed class LineNoteView : System.Windows.Controls.UserControl, IPosSheet {
    private readonly System.Action<string?> _apply;
    private readonly System.Windows.Controls.TextBox _free;
    private LineNoteDraft _draft;
    private readonly string[] _presets = [
        PosAppStrings.PosTakingNotePresetNoOnion,
        PosAppStrings.PosTakingNotePresetNoGarlic,
        PosAppStrings.PosTakingNotePresetSpicier,
        PosAppStrings.PosTakingNotePresetNotSpicy,
        PosAppStrings.PosTakingNotePresetSauceAside,
        PosAppStrings.PosTakingNotePresetTakeaway,
    ];
    private readonly System.Windows.Controls.WrapPanel _chips = new();
    private readonly System.Windows.Controls.TextBlock _counter = Ux.Caption("");

    public LineNoteView(TicketLine line, System.Action<string?> apply, System.Action close) {
        _apply = apply;
        // Parse is given the existing note and the preset list. The draft's Selected sets the chip
        // states, and its Free fills the text box.
        _draft = LineNoteDraft.Parse(line.Note, _presets);
        _free = new() {
            Text = _draft.Free, AcceptsReturn = false, TextWrapping = System.Windows.TextWrapping.Wrap,
            MinHeight = 56, Padding = new(8, 6, 8, 6), MaxLength = 140,
        };
        AutomationProperties.SetAutomationId(_free, "pos-line-note-text");
        AutomationProperties.SetName(_free, PosAppStrings.PosTakingLineNoteHint);
        _free.ToolTip = PosAppStrings.PosTakingLineNoteHint;
        // The with-expression swaps in a new draft value that has the edited free text, then
        // redraws.
        _free.TextChanged += (_, _) => { _draft = _draft with { Free = _free.Text }; Refresh(); };

        System.Windows.Controls.TextBlock name = Ux.Muted(line.Name);
        System.Windows.Controls.StackPanel body = Ux.Column(8, name, _chips,
            Ux.Labeled(PosAppStrings.PosTakingLineNoteHint, _free), _counter);
        System.Windows.Controls.Button clear = Ux.Button(
            PosAppStrings.PosTakingLineNoteClear, Ux.Id("pos-line-note-clear"),
            () => _apply(null));
        System.Windows.Controls.Button ok = Ux.Button(
            PosAppStrings.PosTakingLineNoteApply, Ux.Id("pos-line-note-apply"),
            Apply, ButtonKind.Primary);
        Content = PosSheet.Frame(PosAppStrings.PosTakingLineNoteTitle, body, close,
            "pos-line-note-sheet", PosSheet.Actions(clear, ok), saveSession: true, trapFocus: true);
        // Focus waits for Loaded, because the box must be in the visual tree before it can take
        // focus.
        Loaded += (_, _) => _free.Focus();
        Refresh();
    }

    /// <summary>
    /// Enter applies the note the same way the Apply button does, and returns true.
    /// </summary>
    public bool OnEnter() { Apply(); return true; }

    private void Apply() {
        string composed = _draft.Compose(_presets);
        // An empty composed note becomes null, the same result Clear gives.
        _apply(composed.Length > 0 ? composed : null);
    }

    private void Refresh() {
        _chips.Children.Clear();
        foreach (string preset in _presets) {
            string captured = preset;
            System.Windows.Controls.Primitives.ToggleButton chip = Ux.Chip(preset,
                _draft.Selected.Contains(preset),
                Ux.Id("pos-note-preset-" + preset),
                () => { _draft = _draft.Toggle(captured); Refresh(); });
            chip.MinHeight = 48;
            _chips.Children.Add(chip);
        }
        // The counter measures the composed note, not only the text box, so selected presets count
        // toward the figure.
        _counter.Text = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{_draft.Compose(_presets).Length}/{140}");
    }
}
