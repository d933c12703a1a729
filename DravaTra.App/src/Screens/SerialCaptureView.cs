using System;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.Controller;
using DravaTra.Money.Comp;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using DravaTra.Scan;

namespace DravaTra.App.Screens;

/// <summary>
/// The <b>serial / IMEI capture</b> for a ticket line whose item is serial-tracked.
/// <para>
/// <b>The scanner must work here</b>: while the dialog is open, scans are routed into its own text box
/// through <see cref="PosOrderController.ScanIntercept"/> — a routed scan overwrites the field and is
/// checked like a typed one.
/// </para>
/// <para>
/// <b>A number already sold</b>: the typed value is asked of the server; a sale not returned makes the
/// dialog warn, naming the receipt and its date, and a second OK on the same number confirms. A number
/// already on another line of this ticket is refused locally.
/// </para>
/// <para>
/// <b>Splitting</b>: when saving leaves a remainder line, the dialog asks again for that remainder.
/// </para>
/// </summary>
internal static class SerialCaptureView
{
    /// <summary>Whether a capture chain is open — <see cref="OpenAsync"/> is always called from the UI,
    /// and only one capture is shown at a time.</summary>
    private static bool _open;

    /// <summary>
    /// Wires the controller's serial ask to the dialog. It must be called once per taking, or each
    /// ask would open a dialog per subscription.
    /// </summary>
    public static void Attach(PosShell shell, PosTaking taking)
    {
        var ctl = taking.Controller;
        ctl.AttachSerialHost();
        // The controller raises the ask (possibly off the UI thread); the dialog opens on the UI thread.
        ctl.SerialAsk.Changed += lineId =>
        {
            // A null ask is the cleared state that OpenAsync writes back when a chain ends, so
            // there is nothing to open.
            if (lineId == null)
            {
                return;
            }
            // The hop to the dispatcher keeps OpenAsync and its _open flag on the UI thread, so
            // the flag needs no lock.
            _ = shell.Dispatcher.BeginInvoke(() => OpenAsync(shell, taking.Session, ctl, lineId));
        };
    }

    public static async Task OpenAsync(FrameworkElement anchor, PosSession session, PosOrderController ctl, string lineId)
    {
        // A second ask while a chain is open is dropped, not queued. The running chain already
        // follows the split remainders.
        if (_open)
        {
            return;
        }
        _open = true;
        try
        {
            // A split line's remainder is asked too: the unit that carries the serial holds it, and the
            // remainder asks again after the cut. A remainder with nothing to ask ends the chain.
            string? id = lineId;
            while (id != null)
            {
                id = await ShowOneAsync(anchor, session, ctl, id);
            }
        }
        finally
        {
            // The flag is cleared and the ask reset even when a dialog throws, or no later ask
            // could ever open.
            _open = false;
            ctl.SerialAsk.Value = null;
        }
    }

    /// <summary>
    /// One position's dialog. The id names the LINE the ask raised for — the wrapper or an ask-worthy
    /// remainder a split left behind; every apply / dismiss acts on it, and the returned id is the
    /// remainder's (the chain re-enters with it) or <c>null</c> when the chain is done.
    /// </summary>
    private static async Task<string?> ShowOneAsync(FrameworkElement anchor, PosSession session, PosOrderController ctl, string lineId)
    {
        var t = PosSerialTexts.ForLocale(session.Locale);
        // Only a line that still wants a serial is asked. A stale id ends the chain instead of
        // failing.
        var line = ctl.Taking.Value.Lines.FirstOrDefault(l => l.LineId == lineId && PosSerial.IsActive(l));
        if (line == null)
        {
            // The line is gone (edited/dismissed between the pop and now) — nothing to capture, and a
            // queued re-ask for a removed line must not park a modal over an unrelated view.
            return null;
        }
        // The item no longer has serial tracking, so there are no rules to check against and the
        // chain ends.
        var tracking = ctl.SerialTrackingOf(line.ItemId);
        if (tracking == null)
        {
            return null;
        }
        bool canEdit = ctl.SerialCanEdit;
        bool imei = tracking.Imei;
        string? rest = null;
        bool applied = false;
        bool checking = false;
        (string Serial, string Warning)? soldWarn = null;
        GarvoraDialog? dialog = null;

        var body = Ux.Column(10);
        var intro = Ux.Caption(t.Intro);
        intro.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(intro);
        // Only a line that covers several units needs the split wording — the serial is entered once
        // and the remainder asks again.
        if (line.Quantity > 1)
        {
            var note = Ux.Text(PosSerialTexts.Fill(t.SplitHint, "n", Num(line.Quantity)), "Garvora.Text.Body");
            note.TextWrapping = TextWrapping.Wrap;
            AutomationProperties.SetAutomationId(note, Ux.Id("pos-serial-split-hint"));
            body.Children.Add(note);
        }
        // An IMEI field takes at most 24 characters and a free serial at most 80. The real format
        // check is PosSerial.Check.
        var input = Ux.Input(Ux.Id("pos-serial-input"), imei ? t.LabelImei : t.LabelSerial, line.SerialNumber ?? "", maxLength: imei ? 24 : 80);
        input.IsEnabled = canEdit;
        body.Children.Add(Ux.Labeled(imei ? t.LabelImei : t.LabelSerial, input));
        if (tracking.Required)
        {
            body.Children.Add(Ux.Muted(t.RequiredNote));
        }
        // One status slot: a checking note, a server warning and a rejection are all replies to the
        // cashier's confirm and the same place tells them — never two texts at once.
        var status = new ContentControl { IsTabStop = false, Focusable = false };
        body.Children.Add(status);
        // Rejection, checking and the soft warning share the one slot; a null text clears it.
        void Show(string? text, BannerTone tone, string testId) =>
            status.Content = text == null ? null : Ux.Banner(text, tone, Ux.Id(testId));

        // While a sold warning is pending, the primary button confirms only for the warned number;
        // a changed value is saved (and checked) afresh.
        input.TextChanged += (_, _) =>
        {
            // This also fires when a save writes the canonical number back. A value that differs
            // from the warned one turns the button back into a plain save.
            if (soldWarn is { } pending && dialog != null)
            {
                dialog.PrimaryText = pending.Serial == input.Text.Trim() ? t.ConfirmSold : t.Save;
            }
        };

        async Task ApplyAsync(string? serial)
        {
            // The checking flag is held through the apply too, so a second OK, a scan or Clear
            // while it runs cannot apply the line twice.
            if (checking)
            {
                return;
            }
            checking = true;
            LineEditResult r;
            try
            {
                r = await ctl.ApplyLineSerialAsync(line.LineId, serial, session.Life);
            }
            finally
            {
                checking = false;
            }
            if (r.Ok)
            {
                // applied and rest must be set before the close, because the code after ShowAsync
                // reads them.
                Applied(serial, r.RestLineId);
            }
            else
            {
                // Stay open: the dialog names why and offers the way out (skip / close).
                Show(FailText(r, session.Locale), BannerTone.Error, "pos-serial-error");
            }
        }

        void Applied(string? serial, string? restLine)
        {
            session.ShowFlash(serial != null ? PosSerialTexts.Fill(t.SavedToast, "number", serial) : t.ClearedToast);
            applied = true;
            rest = restLine;
            dialog?.RequestClose(true);
        }

        async Task SaveTypedAsync(string raw)
        {
            // The checking flag stops a double OK or a scan arriving mid-check or mid-apply from
            // starting a second server query.
            if (!canEdit || checking)
            {
                return;
            }
            var check = PosSerial.Check(raw, tracking.Kind);
            if (!check.Ok)
            {
                Show(check.Reason switch
                {
                    "empty" => t.ErrEmpty,
                    "tooLong" => t.ErrTooLong,
                    "imeiFormat" => t.ErrImeiFormat,
                    _ => t.ErrImeiChecksum
                }, BannerTone.Error, "pos-serial-error");
                return;
            }
            // Check returns the normalised number. That value, not the raw text, is compared,
            // queried and saved.
            var serial = check.Value!;
            // A number already on another line of this ticket is refused locally.
            if (ctl.SerialTakenInTicket(line.LineId, serial) != null)
            {
                Show(t.ErrInTicket, BannerTone.Error, "pos-serial-error");
                return;
            }
            // The sold warning: saving re-uses the confirmed number without asking the server again.
            if (soldWarn is { } confirmed && confirmed.Serial == serial)
            {
                await ApplyAsync(serial);
                return;
            }
            checking = true;
            Show(t.Checking, BannerTone.Info, "pos-serial-checking");
            SerialSale? sale;
            try
            {
                // The flag is released even if the query throws, so the dialog can still save
                // afterwards.
                sale = await ctl.SerialSoldNotReturnedAsync(serial, session.Life);
            }
            finally
            {
                checking = false;
            }
            // Clears the checking note before either outcome shows its own text.
            Show(null, BannerTone.Info, "");
            if (sale != null)
            {
                // The next OK confirms the warned number. The number shown is the canonical one.
                input.Text = serial;
                // An IssuedAt that is missing or unparseable leaves the date blank instead of
                // failing the warning.
                var when = sale.Receipt.IssuedAt is { } at && DateTimeOffset.TryParse(at, out var issued)
                    ? issued.ToLocalTime().ToString("g") : "";
                // Two fills, one per placeholder. A receipt without a number shows "—".
                var warning = PosSerialTexts.Fill(PosSerialTexts.Fill(t.WarnSold, "number", sale.Receipt.Number?.ToString() ?? "—"), "date", when);
                soldWarn = (serial, warning);
                Show(warning, BannerTone.Warning, "pos-serial-sold-warn");
                if (dialog != null)
                {
                    dialog.PrimaryText = t.ConfirmSold;
                }
                return;
            }
            await ApplyAsync(serial);
        }

        // One action row, built for the line's state: a line with a serial gets Clear, an optional
        // line without one gets Skip.
        Button? clearBtn = null, skipBtn = null;
        if (line.SerialNumber != null)
        {
            // Clearing saves a null serial through the same apply path, so a rejection stays
            // visible in the dialog.
            clearBtn = Ux.Button(t.Clear, Ux.Id("pos-serial-clear"), () => _ = ApplyAsync(null));
            clearBtn.IsEnabled = canEdit;
            clearBtn.HorizontalAlignment = HorizontalAlignment.Left;
            body.Children.Add(clearBtn);
        }
        else if (!tracking.Required)
        {
            // Closing with false leaves applied unset, so the line is dismissed after ShowAsync
            // returns.
            skipBtn = Ux.Button(t.Skip, Ux.Id("pos-serial-skip"), () => dialog?.RequestClose(false));
            skipBtn.HorizontalAlignment = HorizontalAlignment.Left;
            body.Children.Add(skipBtn);
        }

        var title = line.Name + (tracking.WarrantyMonths is { } m ? " · " + PosSerialTexts.Fill(t.WarrantyMonths, "n", m.ToString()) : "");
        // Returning false from BeforePrimary keeps the dialog open. SaveTypedAsync closes it only
        // after a successful apply.
        dialog = new GarvoraDialog
        {
            Title = "#️⃣ " + (imei ? t.TitleImei : t.TitleSerial) + " — " + title,
            Content = body,
            PrimaryText = t.Save,
            SecondaryText = t.Close,
            IsPrimaryEnabled = canEdit,
            PrimaryTestId = Ux.Id("pos-serial-save"),
            SecondaryTestId = Ux.Id("pos-serial-close"),
            // The save runs on its own and closes the dialog itself when it succeeds.
            BeforePrimary = () => { _ = SaveTypedAsync(input.Text); return false; }
        };
        // A scan is routed into the dialog's own text box and checked like a typed number.
        ctl.ScanIntercept = code =>
        {
            // The scanned code overwrites the field and goes through the same checks, including
            // the sold warning.
            _ = anchor.Dispatcher.BeginInvoke(() => { input.Text = code; _ = SaveTypedAsync(code); });
            return new(code, ScanTone.Success, false);
        };
        try
        {
            await GarvoraDialogs.ShowAsync(anchor, dialog.TestId("pos-serial-modal"));
        }
        finally
        {
            // The intercept is removed however the dialog ends, so later scans no longer write
            // into a closed dialog.
            ctl.ScanIntercept = null;
        }
        if (!applied)
        {
            // Skip / Esc / close: the line stays without a serial.
            ctl.SerialDismiss(line.LineId);
        }
        // A null here ends the chain. A remainder id re-enters ShowOneAsync for that line.
        return rest;
    }

    /// <summary>
    /// Maps a failed apply to the cashier's text. Unknown outcomes fall back to the generic
    /// failure, with the detail in parentheses when there is one.
    /// </summary>
    internal static string FailText(LineEditResult r, string locale)
    {
        var t = PosCompTexts.ForLocale(locale);
        return r.Outcome switch
        {
            LineEditOutcome.NeedsNetwork => t.NeedsNetwork,
            LineEditOutcome.CompGone => t.CompGone,
            // A set/clear rejected by the server is a definite «no» — told as the known failure,
            // never as a network break.
            LineEditOutcome.Rejected or LineEditOutcome.SelfCheckRejected => r.Detail ?? PosAppStrings.PosFlashActionFailed,
            _ => !string.IsNullOrEmpty(r.Detail)
                ? PosAppStrings.PosFlashActionFailed + " (" + r.Detail + ")"
                : PosAppStrings.PosFlashActionFailed
        };
    }

    /// <summary>
    /// Whole quantities print without decimals. Otherwise up to three places with an invariant
    /// point: 3 gives "3", 2.5 gives "2.5", 1.23456 gives "1.235".
    /// </summary>
    private static string Num(double q) => q.ToString(q == Math.Floor(q) ? "0" : "0.###", CultureInfo.InvariantCulture);
}
