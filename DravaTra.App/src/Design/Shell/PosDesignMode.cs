/*
 * Runs the register's on-screen design mode, with one instance per shell. Entry passes through
 * ContinueAsync, which asks PosDesignShellRules for the next step and may open a sheet, ask for
 * PIN approval or offer a saved draft, then calls itself again with more flags set. Once the step
 * is Open it reaches StartAsync, which loads the location file, opens a PosDesignSession, swaps in
 * sample ticket data and attaches the overlay. Edits go through Apply, Undo and Redo, and each
 * ends in AfterStep. Exit and SaveAsync close the session, hand the draft to DesignOutbox and call
 * Teardown, which undoes the session-scoped subscriptions. Outside a session, FlushAsync pushes
 * pending drafts whenever connectivity returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Save;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Model;
using DravaTra.Design.Sample;
using DravaTra.Design.Session;
using DravaTra.Design.Texts;
using DravaTra.Design.Write;
using DravaTra.Display;
using DravaTra.Money;

namespace DravaTra.App.Design.Shell;

public sealed class PosDesignMode
{
    /// <summary>
    /// Keyed weakly on the shell, so the table does not keep a shell alive; GetValue builds the
    /// instance lazily, once per shell.
    /// </summary>
    static readonly ConditionalWeakTable<PosShell, PosDesignMode> All = new();
    public static PosDesignMode For(PosShell shell) => All.GetValue(shell, static s => new PosDesignMode(s));

    readonly PosShell _shell;
    PosSession S => _shell.Session;
    ICoreLog Log => _shell.Window.Log;
    PosDesignSession? _session;
    /// <summary>
    /// True only while a session exists and is not closed; Teardown nulls _session, so Active turns
    /// false as soon as teardown begins.
    /// </summary>
    public bool Active => _session is { Closed: false };
    public PosDesignSession? Session => _session;
    /// <summary>
    /// Set by Select: true when the current selection came from keyboard navigation, false for
    /// pointer or programmatic selection.
    /// </summary>
    public bool KeyboardFocus { get; private set; }
    public event Action? Changed;

    PosDesignOverlay? _overlay;
    PosDesignSampleData? _sample;
    /// <summary>
    /// Gets the first chance at each chord while a session is active; returning true consumes the
    /// key. Teardown clears it.
    /// </summary>
    internal Func<string, Key, bool>? KeyHook { get; set; }
    public event Action<string>? ActionRequested;
    /// <summary>
    /// Snapshot of shell state that the entry rules read: payment in progress, pending PIN request,
    /// busy card or shift flow, role permission, workstation lock and the current ticket. Draft
    /// presence is filled in later by ContinueAsync.
    /// </summary>
    PosDesignEntryFacts Facts()
    {
        var taking = S.Controller.Taking.Value;
        var op = _shell.Models.Operator;
        return new PosDesignEntryFacts(_shell.Checkout?.IsPaying ?? false, op.Pad.Value.Request is not null,
            _shell.Models.Card.Flow.Busy || _shell.Models.Shift.State.Value.Busy, CanDesign(),
            _shell.Window.Workstation.State.Locked,
            PosDesignShellRules.Ticket(taking.Lines.Count, taking.TargetOrder is not null), false);
    }
    /// <summary>
    /// A non-empty operator role decides alone; without one, the session's CanHallAdmin flag is
    /// used instead.
    /// </summary>
    internal bool CanDesign()
    {
        var role = S.Operator.Value.Operator?.Role;
        return role is { Length: > 0 } ? PosDesignShellRules.CanDesignRole(role) : S.CanHallAdmin;
    }
    /// <summary>
    /// Evaluates the entry rules with every flag false and reports only the payment and device
    /// blocks; any other step returns null, meaning there is no blocker to show.
    /// </summary>
    public string? BlockedReason()
    {
        var facts = Facts();
        return PosDesignShellRules.Entry(facts, false, false, false, false) switch
        {
            PosDesignEntryStep.BlockedPayment => PosAppStrings.DesignModeEntryBlockedPayment,
            PosDesignEntryStep.BlockedDevice => PosAppStrings.DesignModeEntryBlockedDevice,
            _ => null,
        };
    }
    /// <summary>
    /// Ignored while a session is running or starting; the sheet receives both the facts and the
    /// step already computed from them.
    /// </summary>
    public void OpenEntry(PosDesignVia via)
    {
        if (Active || _starting) return;
        var facts = Facts();
        _shell.Open(new PosDesignEntrySheet(this, via, facts, PosDesignShellRules.Entry(facts, false, false, false, false)),
            "design-entry", SheetPlacement.Center, 480);
    }
    /// <summary>
    /// Only the browser launch is guarded. The catch covers the exception kinds Process.Start
    /// raises with shell execute, and then flashes the designer URL so it can be opened by hand.
    /// </summary>
    internal async void OpenSite()
    {
        var (url, autoLoginFailed) = await S.DesignerLaunchAsync("windows");
        try
        {
            // UseShellExecute opens the URL with the system's default handler; the using only
            // disposes the returned Process handle.
            using var p = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            S.MarkDesignerOpened();
            if (autoLoginFailed) S.ShowFlash(PosAppStrings.WinDesignAutoSignInFailed);
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            S.ShowFlash(PosAppStrings.WinDesignBrowserFailed(S.DesignerUrl("windows")));
        }
    }
    readonly PosSafeViewTapCounter _taps = new();
    /// <summary>
    /// Incoming order IDs already seen in this session, compared ordinally; StartAsync reseeds it
    /// so only later arrivals count as new.
    /// </summary>
    HashSet<string> _known = new(StringComparer.Ordinal);
    /// <summary>
    /// These handlers flush pending drafts whenever the network comes back online or the order feed
    /// reconnects. Unlike the session-scoped handlers, they are not removed by Teardown and stay
    /// for the shell's lifetime.
    /// </summary>
    PosDesignMode(PosShell shell)
    {
        _shell = shell;
        S.Network.Online.Changed += on => { if (on) _ = FlushAsync(); };
        S.Monitor.FeedStateChanged += st => { if (st == Garvora.Core.Net.WsState.Connected) _ = FlushAsync(); };
        S.DesignOutbox.Changed += OnPendingChanged;
        _ = FlushAsync();
    }

    /// <summary>
    /// _account is cached across sessions through ??=; _loc, _key and _workspaceName describe the
    /// session that is open.
    /// </summary>
    string? _loc, _account, _key, _workspaceName;
    PosDesignVia _via;
    PosDesignApproval _approval = PosDesignApproval.None;
    PosDesignActor? _approver;
    string? _operatorAtEntry;
    /// <summary>
    /// Set for the whole asynchronous start so that OpenEntry, ContinueAsync and
    /// OpenAfterPendingAsync refuse to start a second session.
    /// </summary>
    bool _starting;
    /// <summary>
    /// Makes FlushAsync arm the saved-draft preview only on its first run.
    /// </summary>
    bool _pendingArmed;
    (string Loc, string File)? _sessionFile;
    internal const string DefaultWorkspaceName = "Основное";
    /// <summary>
    /// Opens a session for the current location. resume, when given, replays a stored draft and
    /// keeps its original start time.
    /// </summary>
    async Task StartAsync(PosDesignVia via, PosDesignEntryFacts facts, bool approved, PosDesignDraft? resume)
    {
        var location = S.Controller.Taking.Value.Location;
        // Without a location there is nothing to design, so it returns without any message.
        if (location is null) return;
        // Raised before the first await; the finally clause clears it on every path, including the
        // early returns.
        _starting = true;
        // Closes every open sheet before the design layer appears.
        _shell.CloseAll<UIElement>();
        try
        {
            _account ??= await S.Auth.Sessions.CurrentOwnerIdAsync(S.Life);
            var read = await S.ReadDesignFileAsync(location.Id, S.Life);
            // A missing file or an empty owner id ends the start with the no-file flash.
            if (read is null || _account is not { Length: > 0 })
            {
                S.ShowFlash(PosAppStrings.DesignModeSaveNoFile);
                return;
            }
            var (file, etag, _) = read.Value;
            _sessionFile = (location.Id, file.ToJsonString());
            // A legacy file with no workspaces node gets an in-memory default workspace, so the
            // session always has a workspace to edit.
            if (PosDesignSave.WorkspacesRaw(file) is null) MigrateForPreview(file);
            var active = ActiveWorkspace(file, S.Controller.Taking.Value.View.Workspace.Workspace?.Id, S.DeviceId);
            // Null only when the file has no workspaces at all, which ends the start without a
            // message.
            if (active is null) return;
            var formFactor = PosFormFactors.Id(S.FormFactor);
            var part = PosDesignSession.PartFor(PosDesignSave.WorkspacesRaw(file)?[active] as System.Text.Json.Nodes.JsonObject, formFactor);
            // Passing the resumed draft's StartedAt keeps the context time equal to the original
            // session's start.
            var ctx = Context(resume?.StartedAt);
            var start = new PosDesignStart(file, active, part, ctx, location.Id, etag,
                new PosScreenDesignOptions { FormFactor = formFactor, FunctionPad = true });
            var session = PosDesignSession.Open(start, PosDesignShellRules.CoreState(facts, approved), resume);
            _session = session;
            _loc = location.Id;
            _key = await S.DesignKeyAsync(location.Id, S.Life);
            _via = via;
            _workspaceName = PosDesignJson.Str((PosDesignSave.WorkspacesRaw(file)?[active] as System.Text.Json.Nodes.JsonObject)?["name"]);
            _operatorAtEntry = S.Operator.Value.Operator?.Sub;
            // From here on, these subscriptions, the overlay and the sample view are exactly what
            // Teardown reverses.
            session.Gate.Refused += OnRefused;
            _sample = PosDesignSample.Build(location.BusinessType, MenuOf(S.Controller.Taking.Value), location.Currency);
            // The taking view now renders SampleView output instead of the live ticket.
            _shell.TakingView?.SetDesignView(SampleView);
            SetPreview(true);
            try
            {
                // Holds the customer display on an empty idle input for the length of the session;
                // a failure is only logged so it cannot block entry.
                _shell.Checkout?.HoldCustomerScreen(CustomerScreenInput.Of(Array.Empty<string>(), false, false, null, null, location.DisplayName, S.Locale));
            }
            catch (Exception ex) { Log.Warn("pos.design", "заставка экрана покупателя", ex); }
            // Seeds the seen set with current incoming orders, so OnOrders reacts only to orders
            // that arrive after entry.
            _known = new HashSet<string>(IncomingIds(S.Monitor.Orders), StringComparer.Ordinal);
            S.Monitor.OrdersChanged += OnOrders;
            _shell.Models.Operator.Pad.Changed += OnPad;
            S.Operator.Changed += OnOperator;
            _overlay = new PosDesignOverlay(_shell, this);
            _shell.ShowDesignLayer(_overlay);
            // The editor is attached first because the view-state attachment takes it as an
            // argument.
            var editor = PosDesignEditor.Attach(this, _overlay);
            PosDesignViewState.Attach(this, _overlay, editor);
            PosDesignSaveHost.Attach(this, _overlay);
            Log.Info("pos.design", PosDesignShellRules.EnterLog(via, S.Me.Value?.Role, _approval, part, resume is not null));
            Changed?.Invoke();
        }
        catch (Exception ex)
        {
            Log.Warn("pos.design", "вход в режим настройки", ex);
            Teardown();
            S.ShowFlash(PosAppStrings.DesignModeSaveError);
        }
        finally { _starting = false; }
    }
    /// <summary>
    /// Entry state machine. Each sheet callback calls this again with one more flag set (approved,
    /// ticketHandled, resumeChosen) until the rules return Open.
    /// </summary>
    internal async Task ContinueAsync(PosDesignVia via, bool approved,
        bool ticketHandled = false, bool resumeChosen = false, PosDesignDraft? resume = null)
    {
        if (Active || _starting) return;
        var loc = S.Controller.Taking.Value.Location?.Id;
        _account ??= await S.Auth.Sessions.CurrentOwnerIdAsync(S.Life);
        // A pending outbox entry is keyed by owner, location and device; no owner or no location
        // means there is none.
        var pending = _account is { Length: > 0 } owner && loc is not null ? S.DesignOutbox.Get(owner, loc, S.DeviceId) : null;
        // Only an unsaved pending draft can be resumed; a saved one is handed to
        // PosDesignSaveHost.TakePending in the Open step.
        var draft = pending is { Saved: false } ? pending.Draft : null;
        var facts = Facts() with { HasDraft = draft?.Ops is { Count: > 0 } };
        switch (PosDesignShellRules.Entry(facts, approved, ticketHandled, resumeChosen, true))
        {
            case PosDesignEntryStep.BlockedPayment:
                S.ShowFlash(PosAppStrings.DesignModeEntryBlockedPayment);
                return;
            case PosDesignEntryStep.BlockedDevice:
                S.ShowFlash(PosAppStrings.DesignModeEntryBlockedDevice);
                return;
            // Locked workstation: a PIN approval is requested. If it succeeds and the approver's
            // role may design, the method calls itself with approved set to true.
            case PosDesignEntryStep.SheetLocked:
            {
                var approval = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.DesignMode, "design-mode:enter");
                Log.Info("pos.design", "design.approval " + (approval is null ? "no" : "yes role=" + PosDesignShellRules.RoleCode(approval.ByRole)));
                if (approval is null) return;
                if (!PosDesignShellRules.CanDesignRole(approval.ByRole))
                {
                    Log.Info("pos.design", "design.approval role=" + PosDesignShellRules.RoleCode(approval.ByRole) + " refused");
                    S.ShowFlash(PosAppStrings.DesignModeEntryManagerOnly);
                    return;
                }
                _approver = new PosDesignActor(approval.BySub, approval.ByName, PosDesignShellRules.RoleCode(approval.ByRole));
                // Recording the approval makes Actor attribute later writes to the approver rather
                // than to the signed-in user.
                _approval = PosDesignApproval.Pin;
                await ContinueAsync(via, true, ticketHandled, resumeChosen, resume);
                return;
            }
            // An open ticket has to be saved first; the bill save callback resumes with
            // ticketHandled true.
            case PosDesignEntryStep.Unsaved:
                _shell.Open(PosDesignEntrySheet.Unsaved(this,
                    () => _shell.TakingView?.SaveBillForDesign(() => _ = ContinueAsync(via, approved, true, resumeChosen, resume))),
                    "design-entry-unsaved", SheetPlacement.Center, 480);
                return;
            // Offers the draft: resume passes it on, and discard drops the outbox entry and passes
            // null. Both set resumeChosen so the question is not asked twice.
            case PosDesignEntryStep.Resume:
                _shell.Open(PosDesignEntrySheet.Resume(this, draft!, WorkspaceName(draft!.Workspace),
                    () => _ = ContinueAsync(via, approved, ticketHandled, true, draft),
                    () =>
                    {
                        if (_account is { Length: > 0 } account && loc is not null)
                            S.DesignOutbox.Discard(account, loc, S.DeviceId);
                        _ = ContinueAsync(via, approved, ticketHandled, true, null);
                    }),
                    "design-resume", SheetPlacement.Center, 480);
                return;
            case PosDesignEntryStep.Open:
                // Entry without approval clears any approver left over from an earlier session.
                if (!approved)
                {
                    _approval = PosDesignApproval.None;
                    _approver = null;
                }
                // True means the save host has taken over the saved pending write, which later
                // re-enters through OpenAfterPendingAsync.
                if (pending is { Saved: true } saved && PosDesignSaveHost.TakePending(this, saved, via, approved)) return;
                await StartAsync(via, facts, approved, resume);
                return;
        }
    }
    /// <summary>
    /// Skips the entry rules and starts straight away, using fresh facts; does nothing while a
    /// session is active or starting.
    /// </summary>
    internal Task OpenAfterPendingAsync(PosDesignVia via, bool approved, PosDesignDraft? resume)
        => !Active && !_starting ? StartAsync(via, Facts(), approved, resume) : Task.CompletedTask;
    internal string? Account => _account;
    internal string? FileKey => _key;
    internal string? Loc => _loc;
    internal async Task<string?> AccountAsync() => _account ??= await S.Auth.Sessions.CurrentOwnerIdAsync(S.Life);
    internal PosDesignContext ContextNow() => Context();
    internal PosDesignActor ActorNow() => Actor();
    /// <summary>
    /// Looks the id up in the live workspace list. An unknown id other than "default" falls back to
    /// the id itself, so "ws2" yields "ws2", while an unknown "default" yields null.
    /// </summary>
    string? WorkspaceName(string id)
    {
        var name = S.Controller.Taking.Value.View.Workspaces?.Workspaces.FirstOrDefault(w => w.Id == id)?.Name;
        if (name is null && id != "default") return id;
        return name;
    }
    /// <summary>
    /// The device name falls back to the machine name when no register name is set; Now is the ISO
    /// form of the current UTC time unless a start time is passed in.
    /// </summary>
    PosDesignContext Context(string? now = null) => new()
    {
        Platform = "windows",
        DeviceId = S.DeviceId,
        DeviceName = string.IsNullOrWhiteSpace(S.Prefs.RegisterName) ? Environment.MachineName : S.Prefs.RegisterName,
        FormFactor = PosFormFactors.Id(S.FormFactor),
        Now = now ?? PosDesignJson.IsoTime(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
    };

    /// <summary>
    /// Builds a single "default" workspace named DefaultWorkspaceName. If screenLayout does not
    /// sanitize, the layout is built from appearance as version 1; otherwise screenLayout is
    /// deep-cloned, because a System.Text.Json node cannot have two parents.
    /// </summary>
    internal static void MigrateForPreview(System.Text.Json.Nodes.JsonObject file)
    {
        var likeScreen = PosDesignLayout.SanitizeLayout(file["screenLayout"]) is null
            ? new System.Text.Json.Nodes.JsonObject
            {
                ["v"] = 1,
                ["base"] = PosDesignLayout.DerivePart(file["appearance"] as System.Text.Json.Nodes.JsonObject, true),
            }
            : file["screenLayout"]!.DeepClone();
        file["workspaces"] = new System.Text.Json.Nodes.JsonObject
        {
            ["default"] = new System.Text.Json.Nodes.JsonObject
            {
                ["id"] = "default", ["name"] = DefaultWorkspaceName, ["rev"] = 0, ["layout"] = likeScreen,
            },
        };
        file["workspaceRouting"] = new System.Text.Json.Nodes.JsonObject { ["defaultWorkspaceId"] = "default" };
    }
    /// <summary>
    /// Workspace choice in priority order: the one on screen, the device's byDevice route, the
    /// routing default, then the first entry. For example, if "a" is shown but missing and byDevice
    /// maps this device to an existing "b", the result is "b".
    /// </summary>
    internal static string? ActiveWorkspace(System.Text.Json.Nodes.JsonObject file, string? shown, string? deviceId)
    {
        var ws = PosDesignSave.WorkspacesRaw(file);
        if (ws is null || ws.Count == 0) return null;
        if (shown is not null && ws[shown] is System.Text.Json.Nodes.JsonObject) return shown;
        var routing = file["workspaceRouting"] as System.Text.Json.Nodes.JsonObject;
        if (deviceId is not null)
        {
            var mine = PosDesignJson.Str(routing?["byDevice"]?[deviceId]);
            if (mine is not null && ws[mine] is System.Text.Json.Nodes.JsonObject) return mine;
        }
        var def = PosDesignJson.Str(routing?["defaultWorkspaceId"]);
        if (def is not null && ws[def] is System.Text.Json.Nodes.JsonObject) return def;
        // Reached only when every earlier candidate is absent or not an object; the workspaces
        // object is known to be non-empty here.
        return ws.First().Key;
    }
    /// <summary>
    /// Null when the live view has no categories, so the sample builder gets no menu.
    /// </summary>
    static CdnMenu? MenuOf(TakingUi t) => t.Categories.Count > 0 ? new CdnMenu { Categories = [.. t.Categories] } : null;
    /// <summary>
    /// Returns the live view unchanged when no sample exists, that is, outside a session.
    /// </summary>
    TakingUi SampleView(TakingUi live)
    {
        var sample = _sample;
        if (sample is null) return live;
        // Line ids run "sample_line1", "sample_line2" and so on; an empty sample name becomes the
        // sample label plus the same one-based index, formatted with the invariant culture.
        var lines = sample.Ticket.Select((l, i) => new TicketLine
        {
            LineId = "sample_line" + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
            ItemId = l.ItemId,
            Name = l.Name.Length > 0 ? l.Name : PosAppStrings.DesignModeSample + " " + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
            Quantity = l.Quantity,
            ItemPrice = l.Price,
        }).ToList();
        // Copies the live view but clears the sent lines, the target order, the notes, the guest
        // data and the submit state, so the preview shows only the sample ticket.
        return live with
        {
            Lines = lines, SentLines = Array.Empty<TicketLine>(), TargetOrder = null, Editing = null,
            EditingPreset = null, OrderNotes = null, SentNotes = null, GuestAllergy = null, SentGuestAllergy = null,
            TabName = null, SentTabName = null, Guests = null, SentGuests = null,
            Submitting = false, DraftMode = false, UnsentCount = 0, Error = null,
        };
    }
    /// <summary>
    /// Does nothing when the session rejects or ignores the selection, so Changed fires only on a
    /// real change.
    /// </summary>
    public void Select(string? id, bool fromKeyboard = false)
    {
        if (_session is not { Closed: false }) return;
        if (!_session.Select(id)) return;
        KeyboardFocus = fromKeyboard;
        Changed?.Invoke();
    }
    /// <summary>
    /// Applies one edit op and logs its op code with any error code. On success it toasts and runs
    /// AfterStep; on failure it shows the refusal text, refreshes the view and returns the error to
    /// the caller.
    /// </summary>
    public PosDesignOpError? Apply(System.Text.Json.Nodes.JsonObject op, string? toast = null)
    {
        if (_session is not { Closed: false }) return null;
        var err = _session.Apply(op);
        Log.Info("pos.design", PosDesignShellRules.OpLog(PosDesignJson.Str(op["op"]) ?? "?", err?.Code));
        if (err is not null) _overlay?.Toast(new PosDesignModeNamesTexts(S.Text).Refuse(err.Code) ?? PosAppStrings.DesignModeSaveError, false);
        else if (toast is not null) _overlay?.Toast(toast, true);
        if (err is null) { AfterStep(); return null; }
        _shell.TakingView?.RefreshDesign();
        Changed?.Invoke();
        return err;
    }
    /// <summary>
    /// AfterStep runs only when the session actually undid a step.
    /// </summary>
    public void Undo()
    {
        if (_session is { Closed: false } s && s.Undo()) AfterStep();
    }
    public void Redo()
    {
        if (_session is { Closed: false } s && s.Redo()) AfterStep();
    }
    internal void AfterRevert() => AfterStep();
    /// <summary>
    /// Shared by every successful change: reinstalls the preview hook so view settings are read
    /// again, then redraws and notifies listeners.
    /// </summary>
    void AfterStep()
    {
        SetPreview(true);
        _shell.TakingView?.RefreshDesign();
        Changed?.Invoke();
    }
    /// <summary>
    /// The toast uses the overlay's display name, falling back to the raw id. A refused hide stops
    /// here; otherwise the selection is cleared because the hidden element can no longer be
    /// selected.
    /// </summary>
    public void HideSelected()
    {
        var id = _session?.Selected;
        if (id is null) return;
        var name = _overlay?.NameOf(id) ?? id;
        if (Apply(PosDesignOp.Hide(id), PosAppStrings.DesignModeToastHidden(name)) is not null) return;
        _session?.Select(null);
        AfterStep();
    }
    /// <summary>
    /// Returns true when the key is consumed. Inactive, it handles only the design-open chord, and
    /// only when no sheet is open. Active, it consumes every key except Alt+F4, so unmapped keys do
    /// not reach the register.
    /// </summary>
    public bool TryKey(KeyEventArgs e)
    {
        // Alt combinations arrive as Key.System, with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var mods = Keyboard.Modifiers;
        var name = KeyName(key);
        var chord = name is null ? null : PosDesignShellRules.Chord(mods.HasFlag(ModifierKeys.Control), mods.HasFlag(ModifierKeys.Alt), mods.HasFlag(ModifierKeys.Shift), name);
        if (!Active)
        {
            if (chord is not null && PosDesignShellRules.DesignKeys["designOpen"].Contains(chord) && !_shell.HasSheets)
            {
                var blocked = BlockedReason();
                if (blocked is not null) { S.ShowFlash(blocked); return true; }
                OpenEntry(PosDesignVia.Keys);
                return true;
            }
            return false;
        }
        if (key == Key.F4 && mods.HasFlag(ModifierKeys.Alt)) return false;
        if (KeyHook?.Invoke(chord!, key) == true) return true;
        switch (chord is null ? null : PosDesignShellRules.KeyAction(chord))
        {
            case "back": Esc(); break;
            case "selectNext": Step(1); break;
            case "selectPrev": Step(-1); break;
            // Only arrow keys map to this action in practice; any other key defaults to Down.
            case "selectNear": Select(_overlay?.Registry.Near(_session?.Selected, key switch
            {
                Key.Left => PosDesignDirection.Left,
                Key.Right => PosDesignDirection.Right,
                Key.Up => PosDesignDirection.Up,
                _ => PosDesignDirection.Down,
            }), true); break;
            case "hide": HideSelected(); break;
            case "undo": Undo(); break;
            case "redo": Redo(); break;
            case "save": OpenSave(); break;
            case "keys": OpenHelp(); break;
            case "viewScreen": break;
            // Named actions not handled above are forwarded to ActionRequested.
            case { } a: ActionRequested?.Invoke(a); break;
        }
        return true;
    }
    /// <summary>
    /// Passes the selectable ids (the second tuple item) so the registry steps through reachable
    /// elements only.
    /// </summary>
    void Step(int step)
    {
        var selectable = _session?.Selectable().Select(s => s.Item2).ToList();
        Select(_overlay?.Registry.Next(_session?.Selected, step, selectable), true);
    }
    /// <summary>
    /// Maps keys to the names that chords use: D0–D9 become digits (Key.D3 gives '0'+3, "3"),
    /// letters and F keys keep their enum names, and any unlisted key gives null, so no chord is
    /// built.
    /// </summary>
    static string? KeyName(Key key) => key switch
    {
        >= Key.D0 and <= Key.D9 => ((char)('0' + (key - Key.D0))).ToString(),
        >= Key.A and <= Key.Z => key.ToString(),
        >= Key.F1 and <= Key.F24 => key.ToString(),
        Key.Left => "ArrowLeft", Key.Right => "ArrowRight", Key.Up => "ArrowUp", Key.Down => "ArrowDown",
        Key.Escape => "Escape", Key.Enter => "Enter", Key.Tab => "Tab", Key.Delete => "Delete", Key.Insert => "Insert",
        Key.Space => "Space",
        Key.Apps => "ContextMenu",
        _ => null,
    };
    /// <summary>
    /// The rules choose between clearing the selection, exiting at once or asking; the second
    /// argument is always false here.
    /// </summary>
    public void Esc()
    {
        if (_session is not { Closed: false } s) return;
        switch (PosDesignShellRules.Esc(_shell.HasSheets, false, s.Selected is not null, s.Dirty))
        {
            case PosDesignEscStep.ClearSelection: Select(null); break;
            case PosDesignEscStep.ExitNow: Exit(PosDesignExitKind.Cancel); break;
            case PosDesignEscStep.AskExit: AskExit(); break;
        }
    }
    /// <summary>
    /// A session with no changes exits straight away; a dirty one first shows the op count and asks
    /// before discarding.
    /// </summary>
    public void Cancel()
    {
        if (_session is not { Closed: false } s) return;
        if (!s.Dirty) { Exit(PosDesignExitKind.Cancel); return; }
        _shell.Open(PosDesignEntrySheet.Discard(this, s.Ops.Count, () => Exit(PosDesignExitKind.Cancel)),
            "design-discard", SheetPlacement.Center, 440);
    }
    public void AskExit() => _shell.Open(PosDesignEntrySheet.ExitAsk(this,
        () => OpenSave(),
        () => Exit(PosDesignExitKind.Apply),
        () => Exit(PosDesignExitKind.Cancel)),
        "design-exit", SheetPlacement.Center, 440);
    /// <summary>
    /// Apply defers the draft to the outbox when it has ops. Cancel drops the outbox entry unless a
    /// saved pending write exists, which is kept. auto only changes the logged outcome to
    /// AutoDeferred.
    /// </summary>
    public void Exit(PosDesignExitKind kind, bool auto = false)
    {
        if (_session is not { Closed: false } session) return;
        var ops = session.Ops.Count;
        if (kind == PosDesignExitKind.Apply && _account is { Length: > 0 } account)
        {
            if (ops > 0) S.DesignOutbox.Defer(account, session.ToDraft());
        }
        else if (kind == PosDesignExitKind.Cancel && _account is { Length: > 0 } owner && _loc is { } loc
            && S.DesignOutbox.Get(owner, loc, S.DeviceId) is not { Saved: true })
        {
            S.DesignOutbox.Discard(owner, loc, S.DeviceId);
        }
        session.Exit(kind, "device");
        Teardown();
        Log.Info("pos.design", PosDesignShellRules.ExitLog(kind == PosDesignExitKind.Apply ? (auto ? PosDesignExitOutcome.AutoDeferred : PosDesignExitOutcome.Saved) : PosDesignExitOutcome.Discarded, ops, null));
    }
    /// <summary>
    /// Save is offered only for a dirty, open session.
    /// </summary>
    public void OpenSave() { if (_session is { Closed: false, Dirty: true }) PosDesignSaveHost.Open(this); }

    /// <summary>
    /// Returns null without side effects unless the session is open and dirty and the account, key
    /// and location are known. The session is closed and torn down before the write is awaited, so
    /// the screen leaves design mode right away.
    /// </summary>
    public async Task<PosDesignWrite?> SaveAsync(string target = "device", bool quiet = false)
    {
        if (_session is not { Closed: false } s || !s.Dirty || _account is not { Length: > 0 } account || _key is not { } key || _loc is not { } loc) return null;
        var draft = s.ToDraft(target);
        var ctx = s.Start.Context;
        var ops = s.Ops.Count;
        s.Exit(PosDesignExitKind.Save, target);
        Teardown();
        PosDesignWrite w;
        try { w = await S.DesignOutbox.SaveAsync(account, key, draft, ctx, Actor(), ct: S.Life); }
        catch (Exception ex) { Log.Warn("pos.design", "запись настройки экрана", ex); w = new PosDesignWrite(PosDesignSaveKind.Failure); }
        var (outcome, text) = w.Kind switch
        {
            PosDesignSaveKind.Saved => (PosDesignExitOutcome.Saved, PosAppStrings.DesignModeSavedCloud),
            PosDesignSaveKind.Deferred or PosDesignSaveKind.Guarded => (PosDesignExitOutcome.SavedLocal, PosAppStrings.DesignModeSavedLocal),
            PosDesignSaveKind.NoFile => (PosDesignExitOutcome.NoFile, PosAppStrings.DesignModeSaveNoFile),
            PosDesignSaveKind.Refused => (PosDesignExitOutcome.Denied, PosAppStrings.DesignModeSaveDenied),
            PosDesignSaveKind.NeedsPerson => (PosDesignExitOutcome.Failed, PosAppStrings.DesignModePendingConflict),
            _ => (PosDesignExitOutcome.Failed, PosAppStrings.DesignModeSaveError),
        };
        Log.Info("pos.design", PosDesignShellRules.ExitLog(outcome, ops, target) + " " + w.LogLine);
        // Only a write confirmed as Saved that returned text is applied to the live settings.
        if (w.Kind == PosDesignSaveKind.Saved && w.Text is { } written)
            await S.ApplyWrittenDesignAsync(loc, written);
        // quiet suppresses only the flash; logging and applying still happen.
        if (!quiet) S.ShowFlash(text);
        return w;
    }
    /// <summary>
    /// After a PIN approval the approver is the actor; otherwise it is the signed-in user.
    /// </summary>
    PosDesignActor Actor() => _approval == PosDesignApproval.Pin && _approver is not null
        ? _approver
        : new PosDesignActor(S.Me.Value?.Sub, S.Me.Value?.Name, PosDesignShellRules.RoleCode(S.Me.Value?.Role));
    /// <summary>
    /// _session is cleared first so Active is already false while the rest runs. Preview stays on
    /// only if this device still has a saved pending draft.
    /// </summary>
    void Teardown()
    {
        var session = _session; _session = null;
        if (session is not null)
        {
            session.Gate.Refused -= OnRefused;
            if (!session.Closed) session.Dispose();
        }
        S.Monitor.OrdersChanged -= OnOrders;
        _shell.Models.Operator.Pad.Changed -= OnPad;
        S.Operator.Changed -= OnOperator;
        if (_overlay is not null) _shell.ShowDesignLayer(null);
        _overlay = null;
        KeyHook = null;
        _sample = null;
        SetPreview(HasSavedPending());
        _shell.TakingView?.SetDesignView(null);
        // The customer display is released under a guard, so a display error cannot stop teardown.
        try { _shell.Checkout?.ReleaseCustomerScreen(); }
        catch (Exception ex) { Log.Warn("pos.design", "экран покупателя после режима", ex); }
        Changed?.Invoke();
    }
    void OnRefused(PosWriteRefusal r) => Log.Info("pos.design", PosDesignShellRules.GateLog(r.Point.ToString()));
    /// <summary>
    /// Pad and operator events are marshalled to the dispatcher. A lock, or any change of operator
    /// since entry, exits with Apply and auto set, which defers the draft.
    /// </summary>
    void OnPad(PinPadUiState st) => _shell.Dispatcher.BeginInvoke(() =>
    {
        if (Active && _shell.Models.Operator.IsLocked)
            Exit(PosDesignExitKind.Apply, auto: true);
    });
    void OnOperator(OperatorUiState st)
    {
        _shell.Dispatcher.BeginInvoke(() =>
        {
            if (Active && st.Operator?.Sub != _operatorAtEntry)
                Exit(PosDesignExitKind.Apply, auto: true);
        });
    }
    /// <summary>
    /// Shows the incoming notice only for new incoming orders and adds them to the seen set, so
    /// each order triggers it once.
    /// </summary>
    void OnOrders(OrdersUi u) => _shell.Dispatcher.BeginInvoke(() =>
    {
        if (!Active) return;
        var fresh = PosDesignShellRules.NewIncoming(IncomingPairs(u), _known);
        if (fresh.Count == 0) return;
        _known.UnionWith(fresh);
        _overlay?.ShowIncoming();
    });
    /// <summary>
    /// Covers both listed orders and orders awaiting acceptance.
    /// </summary>
    static IEnumerable<(string OrderId, string Source)> IncomingPairs(OrdersUi u) =>
        u.Orders.Concat(u.AwaitingAcceptance).Select(o => (o.OrderId, o.Source));
    static IEnumerable<string> IncomingIds(OrdersUi u) => IncomingPairs(u).Where(o => PosDesignShellRules.IsIncomingSource(o.Source)).Select(o => o.OrderId);
    /// <summary>
    /// Defers the draft and leaves design mode before opening online orders in hand-off mode.
    /// </summary>
    internal void IncomingExit()
    {
        Exit(PosDesignExitKind.Apply, auto: true);
        _shell.OpenOnlineOrders(handoffOnly: true);
    }
    internal void OpenHelp() => _shell.Open(PosDesignEntrySheet.Help(this), "design-keys", SheetPlacement.Center, 520);
    /// <summary>
    /// Each call counts a tap. When the counter enables, safe view is toggled; otherwise a hint
    /// with the remaining taps is returned, if the rules give a count.
    /// </summary>
    public (string? Hint, bool Enable) TapVersion()
    {
        var tap = _taps.Tap();
        if (tap.Enable) { SetSafeView(!S.SafeView, "taps"); return (null, true); }
        return (PosDesignShellRules.SafeTapsLeft(tap) is { } left ? PosAppStrings.DesignModeSafeTaps(left) : null, false);
    }
    public void SetSafeView(bool on, string via)
    {
        S.SetSafeView(on);
        Log.Info("pos.design", PosDesignShellRules.SafeViewLog(on, via));
    }
    bool _previewOn;
    /// <summary>
    /// Turning the preview off when it is already off is skipped; turning it on always reinstalls
    /// the hook, and AfterStep relies on that.
    /// </summary>
    void SetPreview(bool on)
    {
        if (!on && !_previewOn) return;
        _previewOn = on;
        S.SetViewPreview(on ? Preview : null);
    }
    /// <summary>
    /// Preview source in priority order: the open session for the same location, then safe view,
    /// then the raw settings when no account is known, otherwise any pending draft overlaid on the
    /// stored file.
    /// </summary>
    DravaTra.Catalog.PosViewSettings Preview(string loc, DravaTra.Catalog.PosViewSettings raw)
    {
        if (_session is { Closed: false } s && loc == _loc) return s.PreviewSettings(raw);
        if (S.SafeView) return PosSession.SafeViewOf(raw);
        if (Account is not { Length: > 0 } account) return raw;
        string? peek = null;
        try { peek = S.Storage.PeekText(S.Auth.Sessions.Brand.DataBucket, PosViewSettingsRepository.LocationPath(account, loc)); }
        catch (Exception ex) { Log.Warn("pos.design", "файл точки для черновика на кассе", ex); }
        // When storage has no readable copy, the file captured at start is used for that location.
        if (peek is null && _sessionFile is { } sf && sf.Loc == loc) peek = sf.File;
        // Context is supplied only for drafts started on this device, carrying their original
        // start time.
        return S.DesignOutbox.OverlayView(account, loc, S.DeviceId, raw, peek, d => d.DeviceId == S.DeviceId ? Context(d.StartedAt) : null);
    }
    /// <summary>
    /// Storage I/O or access errors are read as "no saved pending draft".
    /// </summary>
    bool HasSavedPending()
    {
        if (Account is not { Length: > 0 } account) return false;
        try { return S.DesignOutbox.Store.List(account).Any(p => p.Saved && p.Draft.DeviceId == S.DeviceId); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }
    /// <summary>
    /// Written changes and other devices' drafts are ignored; during a session or its start, the
    /// session's own preview stays in charge.
    /// </summary>
    void OnPendingChanged(PosDesignPendingChange c)
    {
        if (c.Written || c.DeviceId != S.DeviceId) return;
        OnUi(() => { if (!Active && !_starting) SetPreview(HasSavedPending()); });
    }
    /// <summary>
    /// Runs inline on the UI thread, otherwise queues it on the shell's dispatcher.
    /// </summary>
    void OnUi(Action a)
    {
        if (_shell.Dispatcher.CheckAccess()) a(); else _shell.Dispatcher.BeginInvoke(a);
    }
    /// <summary>
    /// Skipped while a session is active. The first run arms the saved-draft preview, then each
    /// pending draft is written and every confirmed write is applied on the UI thread. Cancellation
    /// propagates; other errors are only logged.
    /// </summary>
    public async Task FlushAsync()
    {
        try
        {
            _account ??= await S.Auth.Sessions.CurrentOwnerIdAsync(S.Life);
            if (_account is not { Length: > 0 } account || Active) return;
            if (!_pendingArmed)
            {
                _pendingArmed = true;
                OnUi(() => { if (!Active && !_starting && HasSavedPending()) SetPreview(true); });
            }
            string WritePath(string loc) => PosViewSettingsRepository.LocationPath(account, loc);
            var results = await S.DesignOutbox.FlushAsync(account, WritePath, d => d.DeviceId == S.DeviceId ? Context(d.StartedAt) : null, S.Life);
            foreach (var (pending, write) in results)
            {
                Log.Info("pos.design", "design.flush " + write.LogLine);
                if (write.Kind == PosDesignSaveKind.Saved && write.Text is { } text)
                    await _shell.Dispatcher.InvokeAsync(() => S.ApplyWrittenDesignAsync(pending.Draft.LocationId, text)).Task.Unwrap();
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { Log.Warn("pos.design", "досылка настройки экрана", ex); }
    }
    /// <summary>
    /// A badge only for a saved pending draft at the current location; a draft that needs a person
    /// shows the conflict text instead.
    /// </summary>
    public string? PendingNote() => Account is { Length: > 0 } account && S.Controller.Taking.Value.Location?.Id is { } loc
        && S.DesignOutbox.Get(account, loc, S.DeviceId) is { Saved: true } p
        ? (p.NeedsPerson ? PosAppStrings.DesignModePendingConflict : PosAppStrings.DesignModePendingBadge) : null;
    /// <summary>
    /// The target reads "device" when the session's workspace is this device's own profile,
    /// otherwise "workspace"; the name falls back to the workspace label.
    /// </summary>
    internal string Title() => PosAppStrings.DesignModeTitle(
        _workspaceName ?? PosAppStrings.DesignModeTargetWorkspace,
        PosDesignSave.DeviceProfileId(_session?.Start.File, S.DeviceId) == _session?.Start.Workspace
            ? PosAppStrings.DesignModeTargetDevice : PosAppStrings.DesignModeTargetWorkspace);
    internal PosShell Shell => _shell;
    internal PosDesignModeNamesTexts Names => new(S.Text);
}
