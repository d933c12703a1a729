/*
 * Builds the modal sheets for saving a design: a save-target chooser, a result sheet with
 * retry/resume/discard, a conflict chooser, a profile-limit sheet, a generic confirm and a picker
 * over other profiles. Each static factory first declares a null sheet local, builds buttons whose
 * handlers close that sheet through the shell and then call the caller's callback, and only then
 * constructs the sheet, so the captured local holds the instance by the time a handler runs. The
 * private constructor wraps the body in the shared frame and stores an optional Enter action for
 * OnEnter. The choosers keep their selection in a captured local and rebuild their rows on every
 * click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI.Theme;
using IconName = DravaTra.Icons.PosIconName;

namespace DravaTra.App.Design.Save;

public sealed class PosDesignSaveSheet : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    /// <summary>
    /// Action run when Enter is pressed; null means the sheet leaves Enter to its caller.
    /// </summary>
    private readonly Action? _onEnter;
    private PosDesignSaveSheet(PosShell shell, string title, UIElement body, string testId, Action? onEnter = null, UIElement? footer = null, UIElement? focus = null)
    {
        _shell = shell;
        _onEnter = onEnter;
        // The frame gets Close as its dismiss handler, no action or back button, and the wide
        // layout.
        Content = PosSheet.Frame(title, body, Close, testId, footer, action: null, back: null, wide: true,
            selectable: true);
        AutomationProperties.SetName(this, title);
        // When a focus element is given it is focused as the sheet opens; otherwise focus is left
        // to the frame.
        if (focus is not null) PosDesignSheetKit.FocusOnOpen(this, focus);
    }
    private void Close() => _shell.Close(this);
    /// <summary>
    /// Reports whether Enter was consumed: false when no action was supplied, so the caller can
    /// handle the key itself, otherwise runs the action and returns true.
    /// </summary>
    public bool OnEnter()
    {
        if (_onEnter is null) return false;
        _onEnter();
        return true;
    }

    /// <summary>
    /// Builds a radio-style option row whose "●" or "○" prefix marks selection; primary wins over
    /// selected, so primary false and selected true gives a Tonal button, and neither gives Normal.
    /// </summary>
    private static UIElement Choice(string label, string? hint, string testId, IconName icon, Action run,
        bool primary = false, bool selected = false, bool enabled = true)
    {
        Button button = Ux.Button((selected ? "● " : "○ ") + label, Ux.Id(testId), run,
            primary ? ButtonKind.Primary : selected ? ButtonKind.Tonal : ButtonKind.Normal, enabled);
        PosDesignSheetKit.Icon(button, icon);
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.TouchTarget("Pos.Size.Target");
        AutomationProperties.SetName(button, label);
        // The item status is cleared to an empty string for unselected rows, so only the chosen
        // row reports "selected".
        AutomationProperties.SetItemStatus(button, selected ? "selected" : "");
        // With a hint the button keeps only 2 units below it and the caption under it supplies the
        // 10-unit gap, so spacing matches rows without hints.
        button.Margin = new Thickness(0, 0, 0, hint is null ? 10 : 2);
        if (hint is null) return button;
        AutomationProperties.SetHelpText(button, hint);
        TextBlock caption = Ux.Caption(hint);
        caption.TextWrapping = TextWrapping.Wrap;
        caption.Margin = new Thickness(4, 0, 0, 10);
        return Ux.Column(0, button, caption);
    }
    /// <summary>
    /// Standard footer button sized to the normal touch target; Danger below uses the critical size
    /// resource instead.
    /// </summary>
    private static Button Action(string label, string testId, Action run, ButtonKind kind = ButtonKind.Normal,
        bool enabled = true)
    {
        Button b = Ux.Button(label, Ux.Id(testId), run, kind, enabled);
        b.TouchTarget("Pos.Size.Target");
        return b;
    }
    private static UIElement Footer(params UIElement[] buttons) => PosDesignSheetKit.Footer(buttons);
    private static Button Danger(string label, string testId, Action run)
    {
        Button b = Ux.Button(label, Ux.Id(testId), run, ButtonKind.Danger);
        b.TouchTarget("Pos.Size.Critical");
        return b;
    }
    /// <summary>
    /// Null children are skipped, so callers can pass optional parts inline; Confirm with null text
    /// yields an empty panel.
    /// </summary>
    private static StackPanel Body(params UIElement?[] children)
    {
        StackPanel panel = new();
        foreach (UIElement? child in children)
            if (child is not null) panel.Children.Add(child);
        return panel;
    }
    private static TextBlock Para(string text, string? testId = null)
    {
        TextBlock t = Ux.Text(text, "Garvora.Text.Body");
        t.TextWrapping = TextWrapping.Wrap;
        t.Margin = new Thickness(0, 0, 0, 12);
        if (testId is not null) AutomationProperties.SetAutomationId(t, testId);
        return t;
    }

    /// <summary>
    /// The string passed to save is "device" or "workspace", starting at "device"; the two option
    /// rows toggle it and Refresh redraws the sheet to match.
    /// </summary>
    internal static PosDesignSaveSheet Choose(PosShell shell, PosDesignSaveChoice c, Action<string> save)
    {
        PosDesignSaveSheet? sheet = null;
        string target = "device";
        StackPanel options = new();
        StackPanel extra = new();
        // The handler reads target when clicked, so it saves the latest selection, and closes the
        // sheet before calling save.
        Button ok = Action(PosAppStrings.DesignModeSave, "pos-dm-save-ok", () => { shell.Close(sheet!); save(target); },
            ButtonKind.Primary, enabled: true);
        // Refresh discards and recreates every option row and note from the current target, so
        // each option handler checks keyboard focus before calling it, because the clicked button
        // is removed, and then moves focus to ok if it was inside the sheet.
        void Refresh()
        {
            options.Children.Clear();
            options.Children.Add(Choice(PosAppStrings.DesignModeSaveDevice,
                PosAppStrings.DesignModeSaveDeviceHint(c.DeviceName), "pos-dm-save-device", PosDesignIcons.Device,
                () => { bool wasInside = sheet is not null && sheet.IsKeyboardFocusWithin; target = "device"; Refresh(); if (wasInside) ok.Focus(); },
                selected: target == "device"));
            // The workspace option appears only when the choice allows it; its label prefers
            // TargetName over WorkspaceName, and its notes are joined with ". " or dropped
            // entirely when there are none.
            if (c.WorkspaceOption)
            {
                List<string> notes = [];
                if (c.AffectedKnown) notes.Add(PosAppStrings.DesignModeSaveWorkspaceHint(c.Affected));
                if (c.DropsProfile) notes.Add(PosAppStrings.DesignModeSaveDropsProfile);
                options.Children.Add(Choice(PosAppStrings.DesignModeSaveWorkspace(c.TargetName ?? c.WorkspaceName),
                    notes.Count > 0 ? string.Join(". ", notes) : null,
                    "pos-dm-save-workspace", PosDesignIcons.Workspace,
                    () => { bool wasInside = sheet is not null && sheet.IsKeyboardFocusWithin; target = "workspace"; Refresh(); if (wasInside) ok.Focus(); },
                    selected: target == "workspace"));
            }
            extra.Children.Clear();
            // The list of other affected profiles is shown only while workspace is selected and
            // the list is non-empty.
            if (target == "workspace" && c.Others.Count > 0)
            {
                string line = $"{PosAppStrings.DesignModeSaveOthers} {string.Join(", ", c.Others.Select(o => o.Name))}";
                TextBlock t = Ux.Caption(line);
                t.TextWrapping = TextWrapping.Wrap;
                t.Margin = new Thickness(4, 0, 0, 10);
                extra.Children.Add(Ux.Group("pos-dm-save-others", t, line));
            }
            // For a device save the name caption is shown, plus an info banner when c.Rebind is
            // set.
            if (target == "device")
            {
                TextBlock t = Ux.Caption($"{PosAppStrings.DesignModeSaveName}: {c.DeviceName}");
                t.Margin = new Thickness(4, 0, 0, 8);
                AutomationProperties.SetAutomationId(t, "pos-dm-save-name");
                extra.Children.Add(t);
                if (c.Rebind) extra.Children.Add(Ux.Banner(PosAppStrings.DesignModeSaveRebind(c.WorkspaceName),
                    BannerTone.Info, "pos-dm-save-rebind"));
            }
        }
        Refresh();
        StackPanel body = new();
        body.Children.Add(options);
        body.Children.Add(extra);
        // Enter does the same as the ok button: close, then save the current target.
        sheet = new PosDesignSaveSheet(shell, PosAppStrings.DesignModeSaveTitle, body, "pos-dm-save-sheet", onEnter: () => { shell.Close(sheet!); save(target); }, footer:
            Footer(Action(PosAppStrings.DesignModeBack, "pos-dm-save-back",
                () => shell.Close(sheet!)), ok), focus: ok);
        return sheet;
    }

    /// <summary>
    /// Shows a warning banner with a back button and optional discard, resume and retry; the
    /// focused and Primary button is retry, else resume, else back, so with both resume and retry
    /// given, resume is Normal, retry is Primary and focused, and Enter runs retry.
    /// </summary>
    internal static PosDesignSaveSheet Result(PosShell shell, string text, string testId, Action? retry, Action? resume, Action? discard)
    {
        PosDesignSaveSheet? sheet = null;
        // Wraps a callback so the sheet closes before the callback runs.
        Action Close(Action a) => () => { shell.Close(sheet!); a(); };
        Button back = Action(PosAppStrings.DesignModeBack, "pos-dm-save-result-back", () => shell.Close(sheet!),
            ButtonKind.Normal);
        List<UIElement> buttons = [back];
        // Discard goes through PosDesignSheetKit.TwoStep with a second label ending in a question
        // mark, in Danger style.
        if (discard is not null) buttons.Add(PosDesignSheetKit.TwoStep(PosAppStrings.DesignModeResumeDiscard,
            $"{PosAppStrings.DesignModeDiscardOk}?", "pos-dm-save-discard", Close(discard), ButtonKind.Danger));
        UIElement primary = back;
        if (resume is not null)
        {
            Button resumeButton = Action(PosAppStrings.DesignModeResumeContinue, "pos-dm-save-resume",
                Close(resume), retry is null ? ButtonKind.Primary : ButtonKind.Normal);
            buttons.Add(resumeButton);
            primary = resumeButton;
        }
        if (retry is not null)
        {
            Button retryButton = Action(PosAppStrings.DesignModeSaveRetry, "pos-dm-save-retry", Close(retry), ButtonKind.Primary);
            buttons.Add(retryButton);
            primary = retryButton;
        }
        StackPanel body = Body(Ux.Banner(text, BannerTone.Warning, testId));
        sheet = new PosDesignSaveSheet(shell, PosAppStrings.DesignModeSaveTitle, body, testId + "-sheet",
            onEnter: retry is null ? null : Close(retry), footer: Footer(buttons.ToArray()), focus: primary);
        return sheet;
    }

    /// <summary>
    /// The choose callback receives "copy", "mine" or "theirs"; the sheet has no footer and no
    /// Enter action, and focus starts on the copy row.
    /// </summary>
    internal static PosDesignSaveSheet Conflict(PosShell shell, string body, IReadOnlyList<string> diff,
        Action<string> choose, int ops = 0)
    {
        PosDesignSaveSheet? sheet = null;
        Action Close(string r) => () => { shell.Close(sheet!); choose(r); };
        StackPanel detail = new() { Margin = new Thickness(0, 0, 0, 10) };
        foreach (string line in diff) detail.Children.Add(Ux.Caption("· " + line));
        Button copy = ChoiceRow(PosAppStrings.DesignModeConflictCopy, "pos-dm-conflict-copy",
            IconName.Copy, Close("copy"), primary: true);
        // With a positive ops count the take button's second label uses the count-based title,
        // otherwise the generic label with a question mark.
        Button take = PosDesignSheetKit.TwoStep(PosAppStrings.DesignModeConflictTake,
            ops > 0 ? PosAppStrings.DesignModeDiscardTitle(ops) : $"{PosAppStrings.DesignModeDiscardOk}?", "pos-dm-conflict-take",
            Close("theirs"), ButtonKind.Normal);
        // The diff group is left out when diff is empty, and the copy row is always listed before
        // the overwrite and take rows.
        StackPanel panel = Body(Para(body), diff.Count > 0
            ? Ux.Group("pos-dm-conflict-diff", detail, string.Join("; ", diff))
            : null,
            copy,
            ChoiceRow(PosAppStrings.DesignModeConflictOverwrite, "pos-dm-conflict-overwrite", IconName.Save, Close("mine")),
            Hinted(AsRow(take, IconName.Design), PosAppStrings.DesignModeSourceTakeConfirm));
        sheet = new PosDesignSaveSheet(shell, PosAppStrings.DesignModeConflictTitle, panel, "pos-dm-conflict", onEnter: null, footer: null, focus: copy);
        return sheet;
    }
    /// <summary>
    /// Restyles an existing button as a full-width, left-aligned row with an icon and a 10-unit
    /// bottom gap, without changing its touch-target size.
    /// </summary>
    private static Button AsRow(Button b, IconName icon)
    {
        PosDesignSheetKit.Icon(b, icon);
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.Margin = new Thickness(0, 0, 0, 10);
        return b;
    }
    /// <summary>
    /// Puts a wrapped caption under the button and sets the same text as its help text; the
    /// button's margin shrinks to 2 so the caption carries the gap.
    /// </summary>
    private static UIElement Hinted(Button b, string hint)
    {
        b.Margin = new Thickness(0, 0, 0, 2);
        AutomationProperties.SetHelpText(b, hint);
        TextBlock t = Ux.Caption(hint);
        t.TextWrapping = TextWrapping.Wrap;
        t.Margin = new Thickness(4, 0, 0, 10);
        return Ux.Column(0, b, t);
    }
    private static Button ChoiceRow(string label, string testId, IconName icon, Action run,
        bool primary = false, bool enabled = true)
    {
        Button b = Ux.Button(label, Ux.Id(testId), run, primary ? ButtonKind.Primary : ButtonKind.Normal, enabled);
        PosDesignSheetKit.Icon(b, icon);
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.TouchTarget("Pos.Size.Target");
        b.Margin = new Thickness(0, 0, 0, 10);
        return b;
    }

    /// <summary>
    /// Offers a move to the workspace when allowed and one retire row per profile; retireAndSave
    /// receives the chosen row's WorkspaceId.
    /// </summary>
    internal static PosDesignSaveSheet Limit(PosShell shell, bool workspaceOption,
        IReadOnlyList<PosDesignProfileRow> retire, Action toWorkspace, Action<string> retireAndSave)
    {
        PosDesignSaveSheet? sheet = null;
        Action Close(Action a) => () => { shell.Close(sheet!); a(); };
        StackPanel body = Body(Ux.Banner(PosAppStrings.DesignModeSaveLimit, BannerTone.Warning, "pos-dm-save-limit-text"));
        ((DependencyObject)body.Children[0]).SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 12));
        Button back = Action(PosAppStrings.DesignModeBack, "pos-dm-save-limit-back", () => shell.Close(sheet!), ButtonKind.Normal);
        UIElement focus = back;
        // When the workspace option is offered it is Primary and takes focus; otherwise focus
        // stays on back.
        if (workspaceOption)
        {
            Button workspace = ChoiceRow(PosAppStrings.DesignModeSaveLimitWorkspace, "pos-dm-save-limit-workspace",
                PosDesignIcons.Workspace, Close(toWorkspace), primary: true);
            body.Children.Add(workspace);
            focus = workspace;
        }
        // Each retire row's test id ends with its WorkspaceId, and an empty list adds no rows,
        // leaving just the banner and back.
        foreach (PosDesignProfileRow r in retire)
        {
            Button two = PosDesignSheetKit.TwoStep(PosAppStrings.DesignModeSaveLimitRetire(r.DeviceName ?? r.Name),
                $"{PosAppStrings.DesignModeResetOk}?", "pos-dm-save-limit-retire-" + r.WorkspaceId, Close(()
                => retireAndSave(r.WorkspaceId)), ButtonKind.Normal);
            body.Children.Add(Hinted(AsRow(two, PosDesignIcons.Retire),
                PosDesignSaveRules.ProfileCaption(r, PosAppStrings.DesignModeOtherStale)));
        }

        sheet = new PosDesignSaveSheet(shell, PosAppStrings.DesignModeSaveTitle, body, "pos-dm-save-limit", onEnter: null,
            footer: Footer(back), focus: focus);
        return sheet;
    }
    /// <summary>
    /// Back always closes the sheet, then calls the optional back callback; ok and Enter both close
    /// and then run ok.
    /// </summary>
    internal static PosDesignSaveSheet Confirm(PosShell shell, string title, string? text, string okLabel, string testId,
        string okId, string backId, string backLabel, Action ok, Action? back = null, bool danger = false)
    {
        PosDesignSaveSheet? sheet = null;
        Action Close(Action a) => () => { shell.Close(sheet!); a(); };
        Button backb = Action(backLabel, backId, () => { shell.Close(sheet!); back?.Invoke(); }, ButtonKind.Normal);
        // In danger mode the ok button uses Danger style and the critical touch size, and focus
        // starts on back instead of ok.
        Button okb = danger
            ? Danger(okLabel, okId, Close(ok))
            : Action(okLabel, okId, Close(ok), ButtonKind.Primary);
        StackPanel body = Body(text is null ? null : Para(text));
        sheet = new PosDesignSaveSheet(shell, title, body, testId, onEnter: Close(ok), footer: Footer(backb, okb), focus: danger ? backb : okb);
        return sheet;
    }

    /// <summary>
    /// The take callback receives the chosen row's WorkspaceId; nothing is chosen at first, so ok
    /// starts disabled.
    /// </summary>
    internal static PosDesignSaveSheet Others(PosShell shell, IReadOnlyList<PosDesignProfileRow> rows, Action<string> take)
    {
        PosDesignSaveSheet? sheet = null;
        StackPanel list = new();
        string? chosen = null;
        // Declared before Rebuild so the local function can capture it; it is assigned before the
        // first Rebuild call.
        Button ok = null!;
        void Rebuild()
        {
            list.Children.Clear();
            foreach (PosDesignProfileRow r in rows)
            {
                string note = PosDesignSaveRules.ProfileCaption(r, PosAppStrings.DesignModeOtherStale);
                System.Windows.Controls.Primitives.ToggleButton row = Ux.ListItem($"{r.Name} — {note}",
                    "pos-dm-other-" + r.WorkspaceId,
                    () => { bool wasInside = sheet is not null && sheet.IsKeyboardFocusWithin; chosen = r.WorkspaceId; Rebuild(); if (wasInside) ok?.Focus(); },
                    chosen == r.WorkspaceId);
                row.TouchTarget("Pos.Size.Target");
                AutomationProperties.SetName(row, r.Name + " — " + note);
                row.Margin = new Thickness(0, 0, 0, 6);
                list.Children.Add(row);
            }

            // Keeps ok enabled exactly while a row is chosen.
            if (ok is not null) ok.IsEnabled = chosen is not null;
        }

        ok = Action(PosAppStrings.DesignModeOtherTake, "pos-dm-other-ok",
            () => { if (chosen is string c) { shell.Close(sheet!); take(c); } }, ButtonKind.Primary, enabled: false);
        Rebuild();
        StackPanel body = Body(Para(PosAppStrings.DesignModeSourceTakeConfirm), list);
        Button back = Action(PosAppStrings.DesignModeBack, "pos-dm-other-back", () => shell.Close(sheet!), ButtonKind.Normal);
        sheet = new PosDesignSaveSheet(shell, PosAppStrings.DesignModeOtherTitle, body, "pos-dm-other-sheet", onEnter:
            () => { if (chosen is string c) { shell.Close(sheet!); take(c); } }, footer: Footer(back, ok),
            focus: list.Children.Count > 0 ? (UIElement)list.Children[0]! : back);
        return sheet;
    }
}
