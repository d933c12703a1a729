/*
 * Builds the small Design Mode sheets that open inside the shell: the entry choice, the
 * unsaved-bill warning, resume-or-discard of a draft, a discard confirmation, the exit question
 * and the keyboard list. Every sheet goes through one private constructor, which wraps a body and
 * optional footer in PosSheet.Frame, names the sheet for automation and can pick the element
 * focused on open. The public constructor fills the entry sheet, and static factories build the
 * others. Each button handler first closes its own sheet through the mode's shell and then runs
 * the action it was given. OnEnter runs an optional Enter action.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Save;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Icons;
using Garvora.UI.Theme;

namespace DravaTra.App.Design.Shell;

/// <summary>
/// The small in-sheet dialogs of Design Mode: entry, resume, discard, exit and the keys list.
/// Each raises through the normal sheet kit (<see cref="PosDesignSheetKit"/>), and its buttons
/// lift to the touch target size.
/// </summary>
public sealed class PosDesignEntrySheet : UserControl, IPosSheet
{
    /// <summary>
    /// Lets Build and the button lambdas reach the shell and continue the entry flow.
    /// </summary>
    private readonly PosDesignMode _mode;
    private readonly Action? _onEnter;
    /// <summary>
    /// Filled by an as-cast, so it stays null unless the body passed in is a StackPanel.
    /// </summary>
    private readonly StackPanel _body;
    /// <summary>
    /// Null unless the footer passed in is a WrapPanel; Build writes to it with ?. so a footer of
    /// any other type just gets no cancel button.
    /// </summary>
    private readonly WrapPanel _footer;

    /// <summary>
    /// The shared constructor behind every sheet; Close is handed to the frame as its close
    /// callback.
    /// </summary>
    private PosDesignEntrySheet(PosDesignMode mode, string title, UIElement body, string testId, Action? onEnter = null, UIElement? footer = null, UIElement? focus = null) : base()
    {
        _mode = mode;
        _onEnter = onEnter;
        _body = body as StackPanel;
        _footer = footer as WrapPanel;
        Content = PosSheet.Frame(title, body, Close, testId, footer);
        AutomationProperties.SetName(this, title);
        // A null focus leaves focus alone, so a caller such as Build can set it later.
        if(focus != null)
        {
            PosDesignSheetKit.FocusOnOpen(this, focus);
        }
    }

    /// <summary>
    /// Read through the mode on every call rather than stored.
    /// </summary>
    private PosShell Shell => _mode.Shell;

    private void Close()
    {
        Shell.Close(this);
    }

    /// <inheritdoc />
    public bool OnEnter()
    {
        // With no Enter action the sheet reports false, leaving Enter unhandled here.
        if(_onEnter == null)
        {
            return false;
        }
        _onEnter();
        return true;
    }

    // ------------------------------------------------------------------ ways in

    /// <summary>Entering Design Mode: one choice or the blocked notice, plus the site option.</summary>
    public PosDesignEntrySheet(PosDesignMode mode, PosDesignVia via, PosDesignEntryFacts facts, PosDesignEntryStep step) : this(mode, PosAppStrings.DesignModeEntryTitle, new StackPanel(), "pos-dm-entry", null, PosDesignSheetKit.Footer())
    {
        // Works only because the chained constructor got a fresh StackPanel as body, so the cast
        // in it set _body.
        Build(_body, via, facts, step);
    }

    private void Build(StackPanel col, PosDesignVia via, PosDesignEntryFacts facts, PosDesignEntryStep step)
    {
        // Blocked steps show only a warning and no way in; SheetLocked shows a manager-only notice
        // with an approve choice; any other step offers designing here as the primary choice. The
        // site choice and the cancel button follow in every case.
        switch(step)
        {
            case PosDesignEntryStep.BlockedPayment:
            case PosDesignEntryStep.BlockedDevice:
                // Both blocked steps share one warning banner, and the ternary picks its text.
                col.Children.Add(Ux.Banner(step == PosDesignEntryStep.BlockedPayment ? PosAppStrings.DesignModeEntryBlockedPayment : PosAppStrings.DesignModeEntryBlockedDevice,
                    BannerTone.Warning, "pos-dm-entry-blocked"));
                break;
            case PosDesignEntryStep.SheetLocked:
                col.Children.Add(Ux.Banner(PosAppStrings.DesignModeEntryManagerOnly, BannerTone.Info, "pos-dm-entry-locked"));
                col.Children.Add(Choice(PosAppStrings.DesignModeEntryApprove, null, "pos-dm-entry-approve", PosIconName.Shield,
                    () =>
                    {
                        Close();
                        // The sheet closes before ContinueAsync starts, and the call is not
                        // awaited; the approve and design-here choices pass the same arguments.
                        _mode.ContinueAsync(via, false, false, false, null);
                    }, out var approveHere));
                // Focus is set here because the constructor call above passed none.
                PosDesignSheetKit.FocusOnOpen(this, approveHere);
                break;
            default:
                col.Children.Add(Choice(PosAppStrings.DesignModeEntryHere, PosAppStrings.DesignModeEntryHereHint, "pos-dm-entry-here", PosIconName.Palette,
                    () =>
                    {
                        Close();
                        _mode.ContinueAsync(via, false, false, false, null);
                    }, out var designHere, primary: true));
                PosDesignSheetKit.FocusOnOpen(this, designHere);
                break;
        }
        // Added even when entry is blocked, so the site option stays reachable.
        col.Children.Add(Choice(PosAppStrings.DesignModeEntrySite, PosAppStrings.DesignModeEntrySiteHint, "pos-dm-entry-site", PosIconName.External,
            () =>
            {
                Close();
                _mode.OpenSite();
            }));
        var cancel = Act(PosAppStrings.DesignModeCancel, "pos-dm-entry-cancel", Close);
        // The left margin spaces cancel from anything already in the footer; it is added after the
        // footer is built.
        cancel.Margin = new Thickness(8, 4, 0, 4);
        _footer?.Children.Add(cancel);
    }

    /// <summary>
    /// The same as the overload below, for callers that do not need the button itself.
    /// </summary>
    private static UIElement Choice(string label, string? hint, string testId, PosIconName icon, Action run, bool primary = false)
    {
        return Choice(label, hint, testId, icon, run, out _, primary);
    }

    /// <summary>A large left-aligned choice button, optionally restated as a sentence beneath it.</summary>
    private static UIElement Choice(string label, string? hint, string testId, PosIconName icon, Action run, out Button button, bool primary = false)
    {
        var b = Ux.Button(label, Ux.Id(testId), run, primary ? ButtonKind.Primary : ButtonKind.Normal);
        button = b;
        PosDesignSheetKit.Icon(b, icon);
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        GarvoraTheme.TouchTarget(b, "Pos.Size.Target", false);
        // A bottom gap of 10 with no hint, or of 2 with one, so the caption sits just below and
        // carries the 10 gap itself.
        b.Margin = new Thickness(0, 0, 0, hint == null ? 10 : 2);
        if(hint == null)
        {
            return b;
        }
        // The hint is both read out as automation help text and shown as a wrapped caption.
        AutomationProperties.SetHelpText(b, hint);
        var caption = Ux.Caption(hint);
        caption.TextWrapping = TextWrapping.Wrap;
        caption.Margin = new Thickness(4, 0, 0, 10);
        return Ux.Column(0, b, caption);
    }

    // ------------------------------------------------------------------ dialogs

    private static UIElement Footer(params UIElement[] buttons) => PosDesignSheetKit.Footer(buttons);

    /// <summary>
    /// Every footer or dialog button gets the standard touch target size.
    /// </summary>
    private static Button Act(string label, string testId, Action run, ButtonKind kind = ButtonKind.Normal)
    {
        var b = Ux.Button(label, Ux.Id(testId), run, kind);
        GarvoraTheme.TouchTarget(b, "Pos.Size.Target", false);
        return b;
    }

    /// <summary>
    /// Called with no children it returns an empty panel, as for the Unsaved and Discard sheets.
    /// </summary>
    private static StackPanel Body(params UIElement[] children)
    {
        var col = new StackPanel();
        foreach(var child in children)
        {
            col.Children.Add(child);
        }
        return col;
    }

    private static TextBlock Para(string text)
    {
        var t = Ux.Text(text);
        t.TextWrapping = TextWrapping.Wrap;
        // The bottom margin of 12 separates a paragraph from what follows.
        t.Margin = new Thickness(0, 0, 0, 12);
        return t;
    }

    /// <summary>The bill on screen is unsaved and could become a filed sale — save / stay.</summary>
    internal static PosDesignEntrySheet Unsaved(PosDesignMode mode, Action saveBill)
    {
        // The handlers capture this variable, which is assigned when the sheet is built below; no
        // click can come before then, so the ! in them holds.
        PosDesignEntrySheet? sheet = null;
        var save = Act(PosAppStrings.DesignModeEntrySaveBill, "pos-dm-entry-save-bill", () =>
        {
            mode.Shell.Close(sheet!);
            saveBill();
        }, ButtonKind.Primary);
        var stay = Act(PosAppStrings.DesignModeEntryStay, "pos-dm-entry-stay", () => mode.Shell.Close(sheet!));
        // Focus starts on Save, and with no Enter action OnEnter returns false here.
        sheet = new PosDesignEntrySheet(mode, PosAppStrings.DesignModeEntryUnsavedTitle, Body(), "pos-dm-entry-unsaved", null, Footer(stay, save), save);
        return sheet;
    }

    /// <summary>Continue the saved draft — or discard it.</summary>
    internal static PosDesignEntrySheet Resume(PosDesignMode mode, DravaTra.Design.Session.PosDesignDraft draft, string? workspace, Action resume, Action discard)
    {
        PosDesignEntrySheet? sheet = null;
        // StartedAt is read as invariant text, taken as UTC when it has no offset, and shown in
        // local time in the short "g" form; an unparsable or null value shows a dash.
        var when = DateTimeOffset.TryParse(draft.StartedAt, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var at) ? at.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture) : "—";
        // A null workspace falls back to the generic workspace string.
        var line = Para(PosAppStrings.DesignModeResumeBody(draft.Ops.Count, when, workspace ?? PosAppStrings.DesignModeTargetWorkspace));
        var keep = Act(PosAppStrings.DesignModeResumeContinue, "pos-dm-resume-continue", () =>
        {
            mode.Shell.Close(sheet!);
            resume();
        }, ButtonKind.Primary);
        // Discarding needs two steps, and the second shows the discard title with the count of ops
        // in the draft.
        var drop = PosDesignSheetKit.TwoStep(PosAppStrings.DesignModeResumeDiscard, PosAppStrings.DesignModeDiscardTitle(draft.Ops.Count),
            "pos-dm-resume-discard", () =>
            {
                mode.Shell.Close(sheet!);
                discard();
            }, ButtonKind.Danger);
        // Enter closes the sheet and runs resume, the same as the continue button.
        sheet = new PosDesignEntrySheet(mode, PosAppStrings.DesignModeResumeTitle, Body(line), "pos-dm-resume", () =>
        {
            mode.Shell.Close(sheet!);
            resume();
        }, Footer(drop, keep), keep);
        return sheet;
    }

    /// <summary>Discard, asked as a sheet.</summary>
    internal static PosDesignEntrySheet Discard(PosDesignMode mode, int count, Action discard)
    {
        PosDesignEntrySheet? sheet = null;
        var go = Act(PosAppStrings.DesignModeDiscardOk, "pos-dm-discard-ok", () =>
        {
            mode.Shell.Close(sheet!);
            discard();
        }, ButtonKind.Danger);
        // Puts the Pos.Size.Critical target on this destructive button, on top of the standard one
        // Act gave it.
        GarvoraTheme.TouchTarget(go, "Pos.Size.Critical", false);
        var stay = Act(PosAppStrings.DesignModeBack, "pos-dm-discard-back", () => mode.Shell.Close(sheet!));
        // Focus starts on Back, not on the destructive button.
        sheet = new PosDesignEntrySheet(mode, PosAppStrings.DesignModeDiscardTitle(count), Body(), "pos-dm-discard", null, Footer(stay, go), stay);
        return sheet;
    }

    /// <summary>Leaving with unsaved work: save · keep as draft · discard · stay.</summary>
    internal static PosDesignEntrySheet ExitAsk(PosDesignMode mode, Action save, Action defer, Action discard)
    {
        PosDesignEntrySheet? sheet = null;
        // Without a session the count is 0.
        var count = mode.Session?.Ops.Count ?? 0;
        // With 3 ops the confirmation reads as the discard title for 3; with 0 it falls back to
        // the discard-OK label followed by a question mark.
        var kept = count > 0 ? PosAppStrings.DesignModeDiscardTitle(count) : PosAppStrings.DesignModeDiscardOk + "?";
        // Unlike Resume, no Danger kind is passed here, so TwoStep's default applies.
        var drop = PosDesignSheetKit.TwoStep(PosAppStrings.DesignModeExitDiscard, kept, "pos-dm-exit-discard",
            () =>
            {
                mode.Shell.Close(sheet!);
                discard();
            });
        // Aligned and spaced to match the Choice buttons, so discard reads as the third choice in
        // the list.
        PosDesignSheetKit.Icon(drop, PosIconName.Close);
        drop.HorizontalAlignment = HorizontalAlignment.Stretch;
        drop.HorizontalContentAlignment = HorizontalAlignment.Left;
        drop.Margin = new Thickness(0, 0, 0, 10);
        var producers = new StackPanel();
        producers.Children.Add(Choice(PosAppStrings.DesignModeExitSave, null,
            "pos-dm-exit-save", PosIconName.Save,
            () =>
            {
                mode.Shell.Close(sheet!);
                save();
            }, out var saveButton, primary: true));
        producers.Children.Add(Choice(PosAppStrings.DesignModeExitDefer, null, "pos-dm-exit-defer", PosIconName.Archive,
            () =>
            {
                mode.Shell.Close(sheet!);
                defer();
            }));
        producers.Children.Add(drop);
        // Save gets focus on open, and Stay is the only footer button.
        sheet = new PosDesignEntrySheet(mode, PosAppStrings.DesignModeExitTitle, producers, "pos-dm-exit", null,
            Footer(Act(PosAppStrings.DesignModeExitStay, "pos-dm-exit-stay", () => mode.Shell.Close(sheet!))),
            saveButton);
        return sheet;
    }

    /// <summary>The keyboard commands available in Design Mode.</summary>
    internal static PosDesignEntrySheet Help(PosDesignMode mode)
    {
        // Help is the only sheet here built without a footer, an Enter action or an initial focus.
        var col = Body(Para(PosAppStrings.DesignModeSampleHint));
        // Each call adds a DockPanel row, with the keys docked left and the description filling
        // the rest.
        void Key(string keys, string what)
        {
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
            var k = Ux.Text(keys, "Garvora.Text.Body", null, true, false);
            // The minimum width of 150 lines up the descriptions in one column.
            k.MinWidth = 150;
            DockPanel.SetDock(k, Dock.Left);
            row.Children.Add(k);
            row.Children.Add(Ux.Text(what));
            col.Children.Add(row);
        }
        // The key names are fixed text, while the descriptions come from localized strings.
        Key("Tab / Shift+Tab", PosAppStrings.DesignModeActNext + " / " + PosAppStrings.DesignModeActPrev);
        Key("← → ↑ ↓", PosAppStrings.DesignModeActNext);
        Key("Alt+← → ↑ ↓", PosAppStrings.DesignModeActMove);
        Key("Enter", PosAppStrings.DesignModeActProps);
        Key("Shift+F10", PosAppStrings.DesignModeMore);
        Key("F2", PosAppStrings.DesignModeActLabel);
        Key("Delete", PosAppStrings.DesignModeActHide);
        Key("Insert, Ctrl+L", PosAppStrings.DesignModeLibTitle);
        Key("Ctrl+Z", PosAppStrings.DesignModeUndo);
        Key("Ctrl+Y, Ctrl+Shift+Z", PosAppStrings.DesignModeRedo);
        Key("Ctrl+S", PosAppStrings.DesignModeSave);
        Key("Ctrl+1 · Ctrl+2", PosAppStrings.DesignModeViewScreen + " · " + PosAppStrings.DesignModeViewList);
        Key("Esc", PosAppStrings.DesignModeCancel);
        Key("Ctrl+Shift+D", PosAppStrings.DesignModeEntryTitle);
        return new PosDesignEntrySheet(mode, PosAppStrings.DesignModeKeys, col, "pos-dm-keys");
    }
}
