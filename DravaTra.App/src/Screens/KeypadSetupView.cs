/*
 * A WPF sheet for keypad bindings that shows the saved list and lets a user with the hall-admin
 * right add, edit, remove, import and export bindings. Render picks the list screen or the edit
 * screen depending on whether _draft is set, and rebuilds the body and footer each time it runs.
 * Every change goes through Commit, which saves through the store and replaces _list only when the
 * save succeeds. Capturing a trigger is a listen phase: StartListen switches the shell's HID mode,
 * hooks key and text preview handlers on the shell and starts a 6-second timeout, and StopListen
 * undoes all three. Detected, the timeout, OnBack and OnClosed all end listening through
 * StopListen.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DravaTra.Service.Keypad;
using DravaTra.App.Ui;
using Garvora.UI.Input;
using Garvora.Scan.Windows.Hid;

namespace DravaTra.App.Screens;

/// <summary>
/// Gomb-kiosztás: a kiosztások listája és egy „⌨ Figyel"-gombbal induló szerkesztő, amely rögzíti a lenyomott gombot
/// (vagy olvasó-bevitelt), és műveletet rendel hozzá.
/// </summary>
internal sealed class KeypadSetupView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly OrderTakingView _taking;
    private readonly PosKeypadTexts _t;
    /// <summary>
    /// Read once from the session; it enables the import, add, edit and remove controls.
    /// </summary>
    private readonly bool _canEdit;

    private readonly ContentControl _body;
    private readonly ContentControl _footer;
    /// <summary>
    /// The last successfully saved bindings; only Commit replaces it.
    /// </summary>
    private IReadOnlyList<KeypadBinding> _list;
    /// <summary>
    /// One-line status shown on the list screen; cleared when an add or edit starts.
    /// </summary>
    private string _message;

    /// <summary>
    /// Null means the list screen is shown; non-null means the edit screen.
    /// </summary>
    private Draft _draft;
    /// <summary>
    /// Non-null exactly while listening; StopListen uses it to know whether the handlers and HID
    /// mode still need undoing.
    /// </summary>
    private PosKeypadCapture _capture;
    private readonly DispatcherTimer _settle, _timeout;
    /// <summary>
    /// The HID mode saved by StartListen and restored by StopListen.
    /// </summary>
    private HidCaptureMode _hidBefore;
    /// <summary>
    /// Kept in fields so RemoveHandler receives the same delegate instances that AddHandler got.
    /// </summary>
    private readonly KeyEventHandler _onKey;
    private readonly TextCompositionEventHandler _onText;

    public KeypadSetupView(PosShell shell, OrderTakingView taking)
    {
        _shell = shell; _taking = taking;
        _t = PosKeypadTexts.ForLocale(shell.Session.Locale);
        _canEdit = shell.Session.CanHallAdmin;
        _body = new ContentControl { IsTabStop = false, Focusable = false };
        _footer = new ContentControl { IsTabStop = false, Focusable = false };
        _list = taking.KeypadStore.Load();

        // Each text input restarts this timer, so it fires 400 ms after the last character; Settle
        // then yields a trigger or null.
        _settle = new(DispatcherPriority.Input, Dispatcher) { Interval = System.TimeSpan.FromMilliseconds(400) };
        _settle.Tick += (_, _) =>
        {
            _settle.Stop();
            var t = _capture?.Settle();
            if (t != null) Detected(t);
        };
        // Started once per listen; if nothing is detected within 6000 ms, listening ends and the
        // edit screen shows the timeout banner.
        _timeout = new(DispatcherPriority.Input, Dispatcher) { Interval = System.TimeSpan.FromMilliseconds(6000) };
        _timeout.Tick += (_, _) =>
        {
            _timeout.Stop();
            // A late tick after the draft was closed or already captured does nothing.
            if (_draft is not { Listening: true }) return;
            StopListen();
            _draft.TimedOut = true;
            Render();
        };
        _onKey = OnListenKey;
        _onText = OnListenText;

        Content = PosSheet.Frame(_t.Title, _body, () => shell.Close(this), "pos-kp-modal", footer: _footer);
        Render();
    }

    /// <summary>
    /// Returns true when it consumed Back by discarding the draft; on the list screen it returns
    /// false so the caller handles Back.
    /// </summary>
    public bool OnBack()
    {
        if (_draft == null) return false;
        StopListen();
        _draft = null;
        Render();
        return true;
    }

    public bool OnEnter()
    {
        if (_draft is { Listening: true }) return true;     // figyelés közben az Enter nem zár be
        if (_draft is { } d && CanSave(d)) Save();
        // After a save _draft is null, so false is returned; true means the edit screen is still
        // open.
        return _draft != null;
    }

    /// <summary>
    /// Restores the HID mode and detaches the handlers if the sheet closes mid-listen.
    /// </summary>
    public void OnClosed() => StopListen();

    private void Render()
    {
        if (_draft is { } d) RenderEdit(d);
        else RenderList();
    }

    private void RenderList()
    {
        var col = Ux.Column(8);
        var help = Ux.Caption(_t.Help);
        help.TextWrapping = TextWrapping.Wrap;
        col.Children.Add(Ux.Group("pos-kp-help", help));
        if (!_canEdit)
            col.Children.Add(Ux.Banner(_t.NeedRight, BannerTone.Info, Ux.Id("pos-kp-need-right")));
        if (_message is { } msg)
            col.Children.Add(Ux.Group("pos-kp-import-msg", Ux.Text(msg, "Garvora.Text.Body", null, true, true), null));
        // The list group is still added below the empty note, with no rows.
        if (_list.Count == 0)
            col.Children.Add(Ux.Group("pos-kp-empty", Ux.Muted(_t.NoBindings)));

        var rows = Ux.Column(4);
        foreach (var b in _list) rows.Children.Add(BindingRow(b));
        col.Children.Add(Ux.Group("pos-kp-list", rows));

        _body.Content = col;

        // Add creates a draft with a fresh id and starts listening at once, so a new binding
        // begins with capture.
        Button[] btns = [
            Ux.Button("⬆ " + _t.Import, Ux.Id("pos-kp-import"), Import, enabled: _canEdit),
            Ux.Button("⬇ " + _t.Export, Ux.Id("pos-kp-export"), Export, enabled: _list.Count > 0),
            Ux.Button("＋ " + _t.AddBinding, Ux.Id("pos-kp-add"), () =>
            {
                _message = null;
                _draft = new Draft { Id = PosKeypad.NewId() };
                StartListen();
            }, ButtonKind.Primary, _canEdit),
            Ux.Button(_t.Done, Ux.Id("pos-kp-done"), () => _shell.Close(this)),
        ];
        _footer.Content = PosSheet.Actions(btns);
    }

    private UIElement BindingRow(KeypadBinding b)
    {
        var act = _t.Action(b.ActionId) + ArgLabel(b.ActionId, b.ActionArg);
        // Falls back to the raw action id when the localized text plus argument comes out empty.
        if (act is not { Length: > 0 }) act = b.ActionId;
        var col = Ux.Column(2);
        var pill = Ux.Pill(PosKeypad.Label(b.Trigger), BannerTone.Info, null);
        pill.HorizontalAlignment = HorizontalAlignment.Left;
        col.Children.Add(pill);
        col.Children.Add(Ux.Text(act, "Garvora.Text.Body", null, false, true));
        // Bindings for which Runs is false stay listed but get a warning caption.
        if (!PosKeypad.Runs(b))
        {
            var warn = Ux.Caption(_t.Unavailable);
            warn.SetResourceReference(TextBlock.ForegroundProperty, "Pos.WarningText");
            col.Children.Add(Ux.Group("pos-kp-unavailable-" + b.Id, warn));
        }
        var edit = Ux.Button("✎ " + _t.Edit, Ux.Id("pos-kp-edit-" + b.Id), () => Edit(b));
        var rem = Ux.Button("🗑 " + _t.Remove, Ux.Id("pos-kp-remove-" + b.Id), () => Remove(b), ButtonKind.Danger);
        rem.Margin = new Thickness(6, 0, 0, 0);
        var right = Ux.Row(edit, rem);
        // Without the right, edit and remove stay visible but disabled.
        right.IsEnabled = _canEdit;
        var row = Ux.Split(col, right);
        row.Margin = new Thickness(0, 4, 0, 4);
        return Ux.Group("pos-kp-binding-" + b.Id, row, PosKeypad.Label(b.Trigger) + " — " + act);
    }

    /// <summary>A művelet listájában kiírt, hogy a gomb mit csinál, ne csak sima azonosítók.</summary>
    private string ArgLabel(string actionId, string arg)
    {
        // For example, a Share argument "15" gives ": 15%"; an item or category id not found falls
        // back to the id itself; actions without an argument kind get "".
        if (string.IsNullOrEmpty(arg)) return "";
        return PosKeypad.Action(actionId)?.Arg switch
        {
            KeypadArg.Item => ": " + (Items().FirstOrDefault(i => i.Id == arg)?.Name ?? arg),
            KeypadArg.Category => ": " + (_taking.KeypadCategories.FirstOrDefault(c => c.Id == arg)?.Name ?? arg),
            KeypadArg.Share => ": " + arg + "%",
            _ => "",
        };
    }

    /// <summary>
    /// Flattens the categories and yields each item id once, in first-seen order, because the same
    /// item can sit in several categories.
    /// </summary>
    private IEnumerable<Garvora.Orders.Hall.CdnMenuItem> Items()
    {
        var seen = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var c in _taking.KeypadCategories)
            foreach (var i in c.Items)
                if (seen.Add(i.Id)) yield return i;
    }

    /// <summary>
    /// The capture area has three states: a listening banner, the captured trigger with a recapture
    /// button, or the listen button, with the timeout banner when the last attempt timed out.
    /// </summary>
    private void RenderEdit(Draft d)
    {
        var col = Ux.Column(8);
        if (d.Listening)
            col.Children.Add(Ux.Group("pos-kp-listening",
                Ux.Banner("⌨ " + _t.Listening, BannerTone.Info)));
        else if (d.Trigger is { } t)
        {
            var capt = Ux.Split(
                Ux.Text(_t.Detected.Replace("{trigger}", PosKeypad.Label(t), System.StringComparison.Ordinal), "Garvora.Text.Body", null, true, true),
                Ux.Button(_t.Recapture, Ux.Id("pos-kp-listen"), StartListen));
            col.Children.Add(Ux.Group("pos-kp-captured", capt));
        }
        else
        {
            if (d.TimedOut)
                col.Children.Add(Ux.Banner(_t.CaptureTimeout, BannerTone.Warning, Ux.Id("pos-kp-capture-error")));
            var listen = Ux.Button("⌨ " + _t.Listen, Ux.Id("pos-kp-listen"), StartListen, ButtonKind.Primary);
            listen.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(listen);
        }

        // Actions can be chosen only once a trigger exists and listening has stopped.
        if (d.Trigger is { } && !d.Listening)
        {
            col.Children.Add(Ux.Section(_t.PickAction));
            var actions = new WrapPanel();
            foreach (var a in PosKeypad.Actions)
            {
                if (!a.OnPc && d.ActionId != a.Id) continue;    // PC-n nem elérhető, kivéve a már kiválasztottat
                var c = Ux.Chip(_t.Action(a.Id), d.ActionId == a.Id, Ux.Id("pos-kp-action-" + a.Id),
                    () => { if (d.ActionId != a.Id) d.Arg = null; d.ActionId = a.Id; Render(); });
                c.Margin = new Thickness(0, 0, 6, 6);
                actions.Children.Add(c);
            }
            col.Children.Add(actions);
            // The argument picker appears only for actions whose Arg kind is not None.
            if (PosKeypad.Action(d.ActionId) is { Arg: not KeypadArg.None } a2)
                col.Children.Add(ArgPicker(d, a2.Arg));
            // The duplicate warning names the action of the binding Taken returns, and shows only
            // after an action is picked.
            if (d.Trigger is { } dt && PosKeypad.Taken(_list, dt, d.Id) is { } dup && d.ActionId != null)
            {
                var warn = _t.DuplicateWarn.Replace("{action}", _t.Action(dup.ActionId), System.StringComparison.Ordinal);
                col.Children.Add(Ux.Banner(warn, BannerTone.Warning, Ux.Id("pos-kp-dup-warn")));
            }
        }

        _body.Content = col;

        var back = Ux.Button(_t.Cancel, Ux.Id("pos-kp-cancel-add"), () => OnBack());
        // The same Taken lookup switches the save button to its overwrite caption and id; both
        // paths call Save.
        var overwrite = d.Trigger is { } tt && PosKeypad.Taken(_list, tt, d.Id) is not null;
        var save = Ux.Button(overwrite ? _t.Overwrite : _t.Save,
            overwrite ? Ux.Id("pos-kp-dup-overwrite") : Ux.Id("pos-kp-save"), Save, ButtonKind.Primary, CanSave(d));
        _footer.Content = PosSheet.Actions(back, save);
    }

    private UIElement ArgPicker(Draft d, KeypadArg kind)
    {
        // Item and any unknown kind share the searchable dish picker.
        switch (kind)
        {
            case KeypadArg.Item:
            default:
            {
                var search = Ux.Input(Ux.Id("pos-kp-search"), _t.SearchPlaceholder, d.Search, false, false, 80);
                var found = new ContentControl { IsTabStop = false, Focusable = false };
                // Rebuilds only the result chips in place, at most 40 matches; an empty query
                // lists the first 40 items.
                void FillFound()
                {
                    var q = d.Search.Trim();
                    var rows = new WrapPanel();
                    foreach (var it in Items().Where(i => q.Length == 0 || i.Name.Contains(q, System.StringComparison.CurrentCultureIgnoreCase)).Take(40))
                    {
                        var c = Ux.Chip(it.Name, d.Arg == it.Id, Ux.Id("pos-kp-arg-" + it.Id),
                            () => { d.Arg = it.Id; FillFound(); RenderFooterOnly(d); });
                        c.Margin = new Thickness(0, 0, 6, 6);
                        rows.Children.Add(c);
                    }
                    found.Content = rows;
                }
                // Storing the query in the draft lets a later full Render recreate the box with
                // the same text.
                search.TextChanged += (_, _) => { d.Search = search.Text; FillFound(); };
                FillFound();
                var colI = Ux.Column(4);
                colI.Children.Add(search);
                colI.Children.Add(found);
                return Ux.Labeled(_t.ArgDish, colI);
            }
            case KeypadArg.Category:
            {
                var cats = new WrapPanel();
                foreach (var c in _taking.KeypadCategories)
                {
                    var id = c.Id;
                    // Category picks call Render and rebuild the whole edit screen.
                    var ch = Ux.Chip(c.Name, d.Arg == id, Ux.Id("pos-kp-arg-" + id), () => { d.Arg = id; Render(); });
                    ch.Margin = new Thickness(0, 0, 6, 6);
                    cats.Children.Add(ch);
                }
                return Ux.Labeled(_t.ArgCategory, cats);
            }
            case KeypadArg.Share:
            {
                var input = Ux.Input(Ux.Id("pos-kp-arg-percent"), _t.ArgPercent, d.Arg ?? "", false, true, 6);
                // Updates only the save button rather than calling Render, which would recreate
                // the text box while typing.
                input.TextChanged += (_, _) => { d.Arg = input.Text.Trim(); RenderFooterOnly(d); };
                return Ux.Labeled(_t.ArgPercent, input);
            }
        }
    }

    private void RenderFooterOnly(Draft d)
    {
        // Depends on the footer being a StackPanel with back and save as its two children;
        // otherwise nothing changes.
        if (_footer.Content is StackPanel sp && sp.Children.Count == 2 && sp.Children[1] is Button save)
            save.IsEnabled = CanSave(d);
    }

    private static bool CanSave(Draft d)
    {
        // Saving needs a finished capture, a known action and, when the action takes one, a valid
        // argument.
        if (d is not { Listening: false } || d.Trigger == null) return false;
        if (PosKeypad.Action(d.ActionId) is not { } a) return false;
        return a.Arg == KeypadArg.None || ArgOk(a.Arg, d.Arg);
    }

    private static bool ArgOk(KeypadArg kind, string arg)
    {
        // Comma or dot decimals both parse: "12,5" becomes 12.5 and passes, while "0", "150" or
        // "abc" fail; other kinds accept any non-empty text.
        if (kind == KeypadArg.Share)
            return double.TryParse(arg?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var p)
                   && p > 0 && p <= 100;
        return !string.IsNullOrEmpty(arg);
    }

    private void Edit(KeypadBinding b)
    {
        _message = null;
        // Editing keeps the binding's id and trigger and opens without listening; Search starts
        // empty.
        _draft = new Draft { Id = b.Id, Trigger = b.Trigger, ActionId = b.ActionId, Arg = b.ActionArg };
        Render();
    }

    /// <summary>
    /// Removes by id and persists the remainder through Commit.
    /// </summary>
    private void Remove(KeypadBinding b) => Commit(_list.Where(x => x.Id != b.Id).ToList());

    private void Save()
    {
        if (_draft is not { } d || !CanSave(d)) return;
        var kind = PosKeypad.Action(d.ActionId).Arg;
        // Stores "12,5" as "12.5", and drops any leftover argument for actions that take none.
        var arg = kind == KeypadArg.None ? null : d.Arg?.Replace(',', '.');
        // The draft is cleared before Commit, so a failed save returns to the list with the error
        // message.
        _draft = null;
        Commit(PosKeypad.Put(_list, new KeypadBinding(d.Id, d.Trigger, d.ActionId, arg)));
    }

    private void Commit(IReadOnlyList<KeypadBinding> next)
    {
        // On failure _list stays unchanged and the import-error text is shown, also for save and
        // remove failures.
        if (!_taking.KeypadStore.Save(next))
        {
            _message = _t.ImportError;
            Render();
            return;
        }
        _list = next;
        // The order-taking view is notified only after a successful save.
        _taking.KeypadChanged();
        Render();
    }

    private void Import()
    {
        var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "JSON (*.json)|*.json|*.*|*.*" };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        try
        {
            var parsed = PosKeypad.Parse(System.IO.File.ReadAllText(dlg.FileName));
            // An empty parse result is treated like invalid JSON.
            if (parsed.Count == 0) throw new System.Text.Json.JsonException("no bindings");
            Commit(parsed);
            // Commit adopts the parsed list only on a successful save, so the count message
            // appears only then.
            if (ReferenceEquals(_list, parsed))
                _message = _t.Imported.Replace("{count}", parsed.Count.ToString(CultureInfo.CurrentCulture), System.StringComparison.Ordinal);
        }
        catch (System.Exception ex) when (ex is System.Text.Json.JsonException or System.IO.IOException or System.UnauthorizedAccessException)
        {
            // Only JSON, I/O and access errors are caught here; other exceptions propagate.
            _message = _t.ImportError;
        }
        Render();
    }

    private void Export()
    {
        // The same timestamp feeds the suggested file name and the exported content.
        var now = System.DateTimeOffset.UtcNow;
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            FileName = PosKeypad.ExportFileName(now),
            Filter = "JSON (*.json)|*.json",
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
        try { System.IO.File.WriteAllText(dlg.FileName, PosKeypad.ToFile(_list, now)); }
        catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException)
        {
            // Write errors show the exception text; a successful export shows no message and does
            // not re-render.
            _message = ex.Message;
            Render();
        }
    }

    // ---------- Gomb figyelése ----------

    private void StartListen()
    {
        if (_draft is not { } d) return;
        // Stopping first keeps a repeated call from attaching the handlers twice and from saving
        // Scanner as the mode to restore.
        StopListen();
        d.Listening = true;
        d.TimedOut = false;
        _capture = new PosKeypadCapture();
        // Figyelés közben a HID-olvasó rögzítési módját átállítjuk, leálláskor visszaállítjuk.
        _hidBefore = _shell.Hid.CaptureMode;
        _shell.Hid.CaptureMode = HidCaptureMode.Scanner;
        // Passing true also delivers events already marked handled by other elements.
        _shell.AddHandler(PreviewKeyDownEvent, _onKey, true);
        _shell.AddHandler(PreviewTextInputEvent, _onText, true);
        _timeout.Start();
        Keyboard.ClearFocus();      // focusban lévő TextBox ne fogyassza el a leütéseket
        Render();
    }

    private void StopListen()
    {
        // The timers are stopped even when not listening; the early return makes the mode restore
        // happen once.
        _settle.Stop();
        _timeout.Stop();
        if (_capture == null) return;
        _capture = null;
        _shell.RemoveHandler(PreviewKeyDownEvent, _onKey);
        _shell.RemoveHandler(PreviewTextInputEvent, _onText);
        _shell.Hid.CaptureMode = _hidBefore;
        if (_draft is { } d) d.Listening = false;
    }

    private void OnListenKey(object sender, KeyEventArgs e)
    {
        // Escape is left unhandled so it still reaches the sheet; every other key is swallowed
        // while listening, even one that StrokeOf cannot map.
        if (_capture is not { } c || e.Key == Key.Escape) return;   // az Esc nem rögzíthető
        e.Handled = true;
        if (OrderTakingView.StrokeOf(e) is not { } s) return;
        // A key stroke can finish the capture immediately, without waiting for the settle timer.
        if (c.OnKey(s, (long)e.Timestamp).Trigger is { } t) Detected(t);
    }

    private void OnListenText(object sender, TextCompositionEventArgs e)
    {
        // Empty or control-character input is ignored and left unhandled.
        if (_capture is not { } c || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0])) return;
        e.Handled = true;
        c.OnChar(e.Text, (long)e.Timestamp);
        _settle.Stop();
        _settle.Start();
    }

    private void Detected(KeypadTrigger t)
    {
        if (_draft is not { } d) return;
        // Listening stops before the trigger is stored, so the following Render shows the captured
        // state.
        StopListen();
        d.Trigger = t;
        Render();
    }

    /// <summary>
    /// Mutable editing state for one binding; Search survives full re-renders of the picker.
    /// </summary>
    private sealed class Draft
    {
        public required string Id;
        public KeypadTrigger Trigger;
        public string ActionId;
        public string Arg;
        public string Search = "";
        public bool Listening;
        public bool TimedOut;
    }
}
