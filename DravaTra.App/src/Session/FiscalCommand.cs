using System;

namespace DravaTra.App.Session
{
    /// <summary>
    /// A typed command of the local FISCAL gateway (tax printer) OR the payment TERMINAL gateway —
    /// two documented contracts (docs/fiscal-printer.md, docs/payment-terminal.md), ONE shared
    /// pattern. Each command's value is where the LAN fallback applies (a WAN caller — the remote
    /// desktop — routes through the cloud's party relay instead), whether it changes money, and how
    /// long it may take: printer work nests the gateway's OperationLock (25s) inside its own HTTP
    /// client timeout; a tendered terminal leg waits out a cashier/customer who may take minutes.
    /// Add a command when a new endpoint is consumed.
    /// </summary>
    public sealed record FiscalCommand(
        string Cloud, string Path, bool Mutating, bool NeedsConfirm, bool OnLan, TimeSpan Timeout,
        string Method = "POST") // operator commands are GET (docs/fiscal-printer.md)
    {
        /// <summary>
        /// Must stay above the gateway's 25s OperationLock, so a command still waiting on the lock
        /// is not cut off by its own HTTP timeout first; 45s leaves 20s beyond the lock.
        /// </summary>
        private static readonly TimeSpan Fiscal = TimeSpan.FromSeconds(45);
        /// <summary>
        /// A tendered leg (void, refund, settle) waits on a person at the terminal, so it gets
        /// 130s, nearly four times the short terminal timeout.
        /// </summary>
        private static readonly TimeSpan TerminalLong = TimeSpan.FromSeconds(130);
        private static readonly TimeSpan TerminalShort = TimeSpan.FromSeconds(35);

        /// <summary>
        /// Only status, sale and the two non-mutating terminal calls take the LAN fallback; every
        /// other command does not.
        /// </summary>
        public static readonly FiscalCommand Status = new("fiscal.status", "/fiscal/status", false, false, true, TimeSpan.FromSeconds(15), "GET");
        public static readonly FiscalCommand Sale = new("fiscal.sale", "/fiscal/sale", true, false, true, Fiscal);
        public static readonly FiscalCommand XReport = new("fiscal.x", "/fiscal/x-report", true, false, false, Fiscal);
        /// <summary>
        /// Z report and cancel are the only fiscal commands that need confirmation; Z closes the
        /// fiscal day.
        /// </summary>
        public static readonly FiscalCommand ZReport = new("fiscal.z", "/fiscal/z-report", true, true, false, Fiscal);
        public static readonly FiscalCommand OpenShift = new("fiscal.open-shift", "/fiscal/open-shift", true, false, false, Fiscal);
        public static readonly FiscalCommand Cash = new("fiscal.cash", "/fiscal/cash", true, false, false, Fiscal);
        public static readonly FiscalCommand Cancel = new("fiscal.cancel", "/fiscal/cancel", true, true, false, Fiscal);

        public static readonly FiscalCommand TerminalStatus = new("terminal.status", "/terminal/status", false, false, true, TerminalShort, "GET");
        public static readonly FiscalCommand TerminalVoid = new("terminal.void", "/terminal/void", true, true, false, TerminalLong);
        public static readonly FiscalCommand TerminalRefund = new("terminal.refund", "/terminal/refund", true, true, false, TerminalLong);
        public static readonly FiscalCommand TerminalSettle = new("terminal.settle", "/terminal/settle", true, true, false, TerminalLong);
        /// <summary>
        /// Reconcile moves no money, so it shares the short timeout with terminal status.
        /// </summary>
        public static readonly FiscalCommand TerminalReconcile = new("terminal.reconcile", "/terminal/reconcile", false, false, true, TerminalShort);
    }
}
