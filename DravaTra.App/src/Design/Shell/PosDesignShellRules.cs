using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DravaTra.Design.Session;

namespace DravaTra.App.Design.Shell;

// The choices the Design Mode shell makes. Narrow facts in and a step out, a path out — no
// Sql, no Registry, no Window, no stopwatch, no Dispatcher — so every rule has a machine proof.
// WPF reads the live objects once, calls something here, and keeps it.

// What WPF reads before it decides anything. Facts, not its objects.
public sealed record PosDesignEntryFacts(
    bool PaymentOpen,
    bool PinPadOpen,
    bool DeviceBusy,
    bool CanPublish,
    bool WorkstationLocked,
    PosDesignTicketState Ticket,
    bool HasDraft = false);

public static class PosDesignShellRules
{
    public const string ApprovalReason = "design-mode:enter";

    // Payment and PinPad block first: “BUSY!” is not locked.
    public static PosDesignEntryStep Entry(PosDesignEntryFacts f,
        bool approved = false, bool ticketHandled = false, bool resumeChosen = false, bool sheetPassed = false)
    {
        if (f.PaymentOpen || f.PinPadOpen) return PosDesignEntryStep.BlockedPayment;
        if (f.DeviceBusy) return PosDesignEntryStep.BlockedDevice;

        var allowed = approved || (f.CanPublish && !f.WorkstationLocked);

        // The sheet stands up after the fact. Cancel leaves the whole shell where it was.
        if (!sheetPassed) return allowed ? PosDesignEntryStep.Sheet : PosDesignEntryStep.SheetLocked;

        // Past the sheet only Open stands, and only with exactly what it needs. Without
        // permission or approval the sheet stays locked.
        if (!allowed) return PosDesignEntryStep.SheetLocked;
        if (f.Ticket == PosDesignTicketState.HasNewLines && !ticketHandled) return PosDesignEntryStep.Unsaved;
        if (f.HasDraft && !resumeChosen) return PosDesignEntryStep.Resume;
        return PosDesignEntryStep.Open;
    }

    // Design Mode authority is exactly owner and manager.
    public static bool CanDesignRole(string role) => RoleCode(role) is "owner" or "manager";

    // Whether choosing Design Mode asks a stronger approval first.
    public static bool NeedsApproval(PosDesignEntryFacts f) => !f.CanPublish || f.WorkstationLocked;

    // What the current ticket holds when Design Mode is asked for.
    public static PosDesignTicketState Ticket(int newLines, bool hasTargetOrder) =>
        newLines <= 0
            ? (hasTargetOrder ? PosDesignTicketState.Open : PosDesignTicketState.Empty)
            : PosDesignTicketState.HasNewLines;

    // The same facts as the Core entry state; a ticket with new lines counts as open there.
    public static PosDesignEntryState CoreState(PosDesignEntryFacts f, bool approved) =>
        new(f.Ticket == PosDesignTicketState.HasNewLines ? PosDesignTicketState.Open : f.Ticket,
            f.PaymentOpen, f.DeviceBusy, f.CanPublish && !f.WorkstationLocked, approved);

    // The sheet first, then placing, then a selection, then the whole session.
    public static PosDesignEscStep Esc(bool sheetOpen, bool placing, bool selected, bool dirty) =>
        sheetOpen ? PosDesignEscStep.CloseSheet
        : placing ? PosDesignEscStep.CancelPlace
        : selected ? PosDesignEscStep.ClearSelection
        : (dirty ? PosDesignEscStep.AskExit : PosDesignEscStep.ExitNow);

    // Stable log codes: how entry was asked for, how it was approved, how it ended.
    public static string Code(PosDesignVia via) => via switch
    { PosDesignVia.Command => "command", PosDesignVia.Keys => "keys", PosDesignVia.SafeBanner => "safeBanner", _ => "menu" };

    public static string Code(PosDesignApproval a) => a switch
    { PosDesignApproval.Pin => "pin", PosDesignApproval.Remote => "remote", _ => "none" };

    public static string Code(PosDesignExitOutcome o) => o switch
    {
        PosDesignExitOutcome.Saved => "saved",
        PosDesignExitOutcome.SavedLocal => "savedLocal",
        PosDesignExitOutcome.Denied => "denied",
        PosDesignExitOutcome.NoFile => "noFile",
        PosDesignExitOutcome.Deferred => "deferred",
        PosDesignExitOutcome.Discarded => "discarded",
        PosDesignExitOutcome.AutoDeferred => "autoDeferred",
        _ => "failed",
    };

    // What identity is in these logs — so name the vocabulary, whatever role strings POS
    // sends. Anything not recognised is “other”.
    public static string RoleCode(string role)
    {
        var r = (role ?? "").Trim().ToLowerInvariant();
        return r switch
        {
            "" => "unknown",
            "owner" or "admin" or "account" => "owner",
            "manager" or "управляющий" or "менеджер" => "manager",
            "cashier" or "официант" or "waiter" or "кассир" => "cashier",
            _ => r.All(c => c is >= 'a' and <= 'z' or '-' or '_' && true) && r.Length <= 24 ? r : "other",
        };
    }

    // One line. Operator vocabulary + stable parts, each passed through Safe.
    public static string EnterLog(PosDesignVia via, string role, PosDesignApproval approval,
        string part, bool resumed) =>
        $"design.enter via={Code(via)} role={RoleCode(role)} approval={Code(approval)} part={Safe(part)} resumed={(resumed ? "yes" : "no")}";

    public static string ExitLog(PosDesignExitOutcome outcome, int ops, string? target = null) =>
        "design.exit outcome=" + Code(outcome) + " ops=" + ops.ToString(CultureInfo.InvariantCulture)
        + (target == null ? "" : " target=" + Safe(target));

    public static string GateLog(string @class) => "design.gate class=" + Safe(@class);

    public static string SafeViewLog(bool on, string via) => "design.safeView " + (on ? "on" : "off") + " via=" + Safe(via);

    // What a placed atom was — a COUNT of steps is ops=, the atom itself is op=.
    public static string OpLog(string op, string? code) =>
        "design.op op=" + Safe(op) + (code == null ? "" : " code=" + Safe(code));

    // A log part: safe field characters, bounded, ASCII — never composed without this.
    public static string Safe(string? s) => string.IsNullOrEmpty(s)
        ? "-"
        : new string(s.Take(48).Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.' or ':' ? c : '_').ToArray());

    // The keys one action listens to — so help and the handler are the same rule.
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> DesignKeys { get; } =
        new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal)
        {
            ["designOpen"] = ["Ctrl+Shift+D"],
            ["selectNext"] = ["Tab"],
            ["selectPrev"] = ["Shift+Tab"],
            ["selectNear"] = ["ArrowLeft", "ArrowRight", "ArrowUp", "ArrowDown"],
            ["moveEarlier"] = ["Alt+ArrowLeft", "Alt+ArrowUp"],
            ["moveLater"] = ["Alt+ArrowRight", "Alt+ArrowDown"],
            ["properties"] = ["Enter"],
            ["actions"] = ["Shift+F10", "ContextMenu"],
            ["rename"] = ["F2"],
            ["hide"] = ["Delete"],
            ["toggleShown"] = ["Space"],
            ["library"] = ["Insert", "Ctrl+L"],
            ["undo"] = ["Ctrl+Z"],
            ["redo"] = ["Ctrl+Y", "Ctrl+Shift+Z"],
            ["save"] = ["Ctrl+S"],
            ["viewScreen"] = ["Ctrl+1"],
            ["viewList"] = ["Ctrl+2"],
            ["keys"] = ["F1"],
            ["placeHere"] = ["Enter", "Space"],
            ["back"] = ["Escape"],
        };

    public static string? KeyAction(string chord)
    {
        foreach (var (action, list) in DesignKeys)
        {
            if (action is "placeHere" or "toggleShown" or "designOpen") continue; // shared Enter / Space, or handled on its own
            if (list.Contains(chord)) return action;
        }
        return null;
    }

    public static string Chord(bool ctrl, bool alt, bool shift, string key) =>
        (ctrl ? "Ctrl+" : "") + (alt ? "Alt+" : "") + (shift ? "Shift+" : "") + key;

    // Whether an order came from somewhere other than this till's own staff.
    public static bool IsIncomingSource(string? source) =>
        !string.IsNullOrWhiteSpace(source)
        && source.Trim().ToLowerInvariant() is not ("pos" or "till" or "cashier" or "waiter" or "kiosk-staff");

    public static IReadOnlyList<string> NewIncoming(IEnumerable<(string Id, string Source)> now, IReadOnlySet<string> known) =>
        [.. now.Where(o => IsIncomingSource(o.Source) && !known.Contains(o.Id)).Select(o => o.Id).Distinct()];

    // What the timed authorisation says right now: null once it lifts (everything), else how
    // many taps are left on the current grant.
    public static int? SafeTapsLeft(PosSafeViewTap tap) => tap.Enable ? null : tap.Remaining;
}
