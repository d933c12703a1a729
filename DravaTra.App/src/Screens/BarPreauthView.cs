using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Hotel;

namespace DravaTra.App.Screens;

// The badge <see cref="BarPreauthView"/> — a card pre-authorisation for a
// bar/restaurant bill (`DravaTra.Hotel.BarPreauth`'s orchestration plus the
// modal's state machine), the shell reading its data off the taking's
// seams (payments runtime, terminal, folio reader/saver, money).
//
// ONE job: place / resume / release a hold on the folio's bill. Every
// terminal call AND the WAL write runs HERE, on the Ui thread, guarded by the
// modal's own states, so two overlapping UI calls never interleave.

/// <summary>
/// The bar pre-authorisation sheet: places, resumes or releases a card hold
/// on the folio's bill. Every terminal call AND the WAL write runs HERE, on
/// the Ui thread, guarded by the modal's own states.
/// </summary>
public sealed class BarPreauthView : UserControl, IPosSheet
{
    readonly BarPreauthViewData _d;
    readonly Action _close;
    readonly ContentControl _body = new() { IsTabStop = false, Focusable = false };
    readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };
    readonly System.Windows.Controls.TextBox _amount;
    Stage _stage = Stage.Idle;
    string? _declineReason;

    /// <summary>Builds the modal over <paramref name="data" />.</summary>
    public BarPreauthView(BarPreauthViewData data, Action close)
    {
        _d = data;
        _close = close;
        var currency = string.IsNullOrEmpty(data.Currency) ? "" : $", {data.Currency}";
        _amount = Ux.Input(Ux.Id("pos-bar-preauth-amount"), data.Texts.AmountLabel + currency);
        // Only the footer is rebuilt per keystroke, so the Place button's enabled state follows
        // the typed amount; a full Render would also detach and re-add the amount box.
        _amount.TextChanged += (_, _) => RenderFooter();
        Content = PosSheet.Frame(
            $"💳 {data.Texts.Title}", _body, Dismiss,
            ariaLabel: "pos-bar-preauth-modal", buttons: _footer, spec: Ux.Id("pos-bar-preauth-x"));
        Render();
        // A constructor can't await, so the start-up runs fire-and-forget; it moves the stage
        // through Set.
        _ = StartAsync();
    }

    /// <summary>
    /// These four stages mean a terminal call, a probe or the WAL write is in flight; close, back
    /// and Reload are all held off until it ends.
    /// </summary>
    private bool Busy => _stage is Stage.Probing or Stage.Placing or Stage.Resuming or Stage.Releasing;

    /// <inheritdoc />
    public bool CanDismiss => !Busy;

    /// <inheritdoc />
    public event Action? Closed;

    /// <inheritdoc />
    public void OnClosed() => Closed?.Invoke();

    /// <inheritdoc />
    public bool OnBack()
    {
        // Back from the release confirmation only cancels it; while busy, Back is swallowed so the
        // sheet can't leave mid-call.
        if (_stage == Stage.ConfirmRelease) { _stage = Stage.Idle; Render(); return true; }
        return Busy;
    }

    /// <inheritdoc />
    public bool OnEnter() => false;

    /// <inheritdoc />
    public void Reload()
    {
        // While busy, the completing call renders through Set, so Reload does nothing.
        if (!Busy) Render();
    }

    private void Dismiss()
    {
        if (!Busy) _close();
    }

    // Opening the modal RESUMES an interrupted place-hold FIRST: a durable
    // record for THIS folio → resume it BEFORE anything else — never a second
    // card authorisation while one may hang. Otherwise, with no active hold,
    // the terminal is probed for pre-authorisation support.
    private async Task StartAsync()
    {
        if (await ResumeAsync()) return;
        // An active hold is shown as it stands and needs no probe; with no terminal the sheet goes
        // straight to Unsupported.
        if (Hotel.BarPreauth.ActiveTerminalHold(_d.Folio()) is not null || _d.Terminal is null)
        {
            if (_d.Terminal is null) Set(Stage.Unsupported);
            return;
        }

        Set(Stage.Probing);
        bool? probed;
        try
        {
            probed = await _d.Bridge.PreauthSupportedAsync(
                string.IsNullOrEmpty(_d.Terminal.Id) ? null : _d.Terminal.Id, CancellationToken.None);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            probed = null;
        }

        // Only an explicit true enables placing; false and null both land on Unsupported.
        Set(probed == true ? Stage.Idle : Stage.Unsupported);
    }

    private async Task<bool> ResumeAsync()
    {
        var pending = Hotel.BarPreauth.ReadPendingHold(_d.Journal, _d.LocationId);
        // A pending record for a different folio is left in the journal untouched, and this sheet
        // carries on as normal.
        if (pending is null || pending.FolioId != _d.FolioId) return false;
        Set(Stage.Resuming);
        var r = await Hotel.BarPreauth.ResumeHoldAsync(_d.Bridge, pending, _d.Journal, _d.LocationId, _d.By);
        // The record's own op id is passed so a successful save retires that exact record.
        await FinishAsync(r, pending.OpId);
        return true;
    }

    private async Task PlaceAsync()
    {
        var minor = Hotel.BarPreauth.HoldAmountMinor(_amount.Text);
        var terminal = _d.Terminal;
        // The Busy check stops a second tap from starting a second authorisation; a non-positive
        // amount never reaches the terminal.
        if (terminal is null || minor <= 0 || Busy) return;
        // This op id keys the WAL record and is what FinishAsync clears after the save.
        var opId = Hotel.BarPreauth.NewHoldOpId(_d.FolioId);
        Set(Stage.Placing);
        // Stamped in UTC; an empty terminal id is stored as null, and a missing vendor falls back
        // to the terminal name.
        var pending = new PendingHold(
            opId, _d.FolioId, minor, _d.Currency, Hotel.BarPreauth.IsoNow(DateTimeOffset.UtcNow),
            string.IsNullOrEmpty(terminal.Id) ? null : terminal.Id,
            terminal.Vendor ?? terminal.Name);
        var r = await Hotel.BarPreauth.PlaceHoldAsync(_d.Bridge, pending, _d.Journal, _d.LocationId, _d.By);
        await FinishAsync(r, opId);
    }

    // Every outcome shares one ending: persist-or-toast, retire the record
    // only when the folio has HELD (a save failure keeps the authorisation
    // live on the terminal — the record stays for the resume).
    private async Task FinishAsync(PlaceHoldResult r, string opId)
    {
        switch (r)
        {
            case PlaceHoldResult.Held held:
                // The save must succeed before the record is cleared; clearing first would lose
                // the only trace of a live authorisation.
                var saved = await _d.Save(_d.FolioId, held.Hold);
                if (saved.Success)
                {
                    Hotel.BarPreauth.ClearPendingHold(_d.Journal, _d.LocationId, opId);
                    _d.Notify(_d.Texts.Held
                        .Replace("{amount}", _d.MoneyMinor(held.Hold.AmountMinor), StringComparison.Ordinal)
                        .Replace("{card}", Hotel.BarPreauth.CardLabel(held.Hold), StringComparison.Ordinal));
                    Set(Stage.Idle);
                }
                else
                {
                    // The authorisation is live on the terminal but the save
                    // failed — the record STAYS (resume next open).
                    _d.Notify((_d.Texts.SaveFailed + " " + saved.Error).Trim());
                    // Unknown disables the amount box and swaps Place for Check again, so no
                    // second hold is placed over an unverified one.
                    Set(Stage.Unknown);
                }
                break;
            case PlaceHoldResult.Declined d:
                _declineReason = d.Reason;
                Set(Stage.Declined);
                break;
            case PlaceHoldResult.Unsupported:
                Set(Stage.Unsupported);
                break;
            case PlaceHoldResult.JournalFailed jf:
                // Nothing was authorised (the WAL write failed before the
                // call).
                _d.Notify((_d.Texts.SaveFailed + " " + jf.Error).Trim());
                // Idle is correct because no authorisation exists; the cashier may simply retry.
                Set(Stage.Idle);
                break;
            default:
                // Any other result is treated as unverified, leaving the durable record in place
                // for a later resume.
                Set(Stage.Unknown);
                break;
        }
    }

    // Releases the ACTIVE hold through the terminal; the local record flips
    // to voided only on a confirmed release.
    private async Task ReleaseAsync()
    {
        // The folio is re-read here because a save may have changed it since the last render.
        var hold = Hotel.BarPreauth.ActiveTerminalHold(_d.Folio());
        if (hold is null) return;
        Set(Stage.Releasing);
        var (ok, error, _) = await Hotel.BarPreauth.ReleaseHoldAsync(
            _d.Bridge, hold, _d.Terminal?.Id);
        if (!ok)
        {
            // A release error with no text falls back to the no-terminal wording; Trim drops the
            // joining space when either part is empty.
            _d.Notify((_d.Texts.ReleaseFailed + " " + (error ?? _d.Texts.NoTerminal)).Trim());
            Set(Stage.Idle);
            return;
        }

        // The local hold flips to voided only after the terminal confirmed the release, stamped
        // with the release time.
        var saved = await _d.Save(_d.FolioId, hold with { Status = "voided",
            At = Hotel.BarPreauth.IsoNow(DateTimeOffset.UtcNow) });
        _d.Notify(saved.Success ? _d.Texts.Released : (_d.Texts.SaveFailed + " " + saved.Error).Trim());
        Set(Stage.Idle);
    }

    private void Set(Stage s)
    {
        _stage = s;
        Render();
    }

    private void Render()
    {
        var t = _d.Texts;
        var body = new StackPanel();
        var folio = _d.Folio();
        // The body rebuilds — detach the amount box from its old parent first.
        if (_amount.Parent is Panel attached) attached.Children.Remove(_amount);

        if (folio is null)
        {
            _body.Content = body;
            RenderFooter();
            return;
        }

        // With no label, the first 8 characters of the id are shown; Math.Min covers shorter ids,
        // e.g. "ab12" shows as "ab12".
        body.Children.Add(Ux.Text(string.IsNullOrEmpty(folio.Label) ? folio.Id[..Math.Min(8, folio.Id.Length)] : folio.Label,
            "Garvora.Text.Body", bold: true));

        var hold = Hotel.BarPreauth.ActiveTerminalHold(folio);
        // If the hold vanished while confirming, this falls through to the no-hold layout.
        if (_stage == Stage.ConfirmRelease && hold is not null)
        {
            body.Children.Add(Ux.Section(t.ReleaseConfirmTitle));
            var confirm = t.ReleaseConfirm
                .Replace("{amount}", _d.MoneyMinor(hold.AmountMinor), StringComparison.Ordinal);
            body.Children.Add(Ux.Group("pos-bar-preauth-release-confirm-text", Ux.Text(confirm, "Garvora.Text.Body"), confirm));
        }
        else if (hold is not null)
        {
            var active = new StackPanel();
            var line = t.ActiveHold
                .Replace("{amount}", _d.MoneyMinor(hold.AmountMinor), StringComparison.Ordinal)
                .Replace("{card}", Hotel.BarPreauth.CardLabel(hold), StringComparison.Ordinal);
            active.Children.Add(Ux.Banner(line, BannerTone.Success));
            active.Children.Add(Ux.Muted(t.ActiveHoldHint));
            if (Hotel.BarPreauth.HoldIsStale(hold, DateTimeOffset.UtcNow))
            {
                var stale = t.Stale.Replace("{hours}",
                    ((int)Math.Floor(Hotel.BarPreauth.HoldAgeHours(hold, DateTimeOffset.UtcNow))).ToString(),
                    StringComparison.Ordinal);
                active.Children.Add(Ux.Banner(stale, BannerTone.Warning, Ux.Id("pos-bar-preauth-stale")));
            }

            body.Children.Add(Ux.Group("pos-bar-preauth-active", active, line));
        }
        else
        {
            body.Children.Add(Ux.Muted(t.Intro));
            switch (_stage)
            {
                case Stage.Unsupported:
                    body.Children.Add(Ux.Banner(
                        _d.Terminal is null ? t.NoTerminal : t.Unsupported,
                        BannerTone.Warning, Ux.Id("pos-bar-preauth-unsupported")));
                    break;
                default:
                {
                    // The amount stays locked during any call and while an earlier hold is
                    // unverified.
                    _amount.IsEnabled = !Busy && _stage != Stage.Unknown;
                    body.Children.Add(Ux.Labeled(
                        t.AmountLabel + (string.IsNullOrEmpty(_d.Currency) ? "" : ", " + _d.Currency), _amount));
                    body.Children.Add(Ux.Caption(t.AmountHint));
                    if (_stage == Stage.Placing && _d.Terminal is { } tr)
                        body.Children.Add(Ux.Banner(t.TapCard.Replace("{terminal}", tr.Name, StringComparison.Ordinal),
                            BannerTone.Info));
                    if (_stage is Stage.Probing or Stage.Resuming)
                        body.Children.Add(Ux.Muted(
                            _stage == Stage.Resuming ? t.PendingFound : t.Checking));
                    if (_stage == Stage.Declined)
                        body.Children.Add(Ux.Banner(
                            t.Declined + (string.IsNullOrEmpty(_declineReason) ? "" : " (" + _declineReason + ")"),
                            BannerTone.Error, Ux.Id("pos-bar-preauth-declined")));
                    if (_stage == Stage.Unknown)
                        body.Children.Add(Ux.Banner(t.Unknown, BannerTone.Warning,
                            Ux.Id("pos-bar-preauth-unknown")));
                    break;
                }
            }
        }

        if (Busy)
            body.Children.Add(new Garvora.UI.Controls.LoadingBox());
        _body.Content = Ux.Group("pos-bar-preauth-body", body, t.Title);
        RenderFooter();
    }

    /// <summary>
    /// Footer precedence: release confirm, then release, then Check again, then Place; Place is
    /// hidden once the terminal is Unsupported.
    /// </summary>
    private void RenderFooter()
    {
        var t = _d.Texts;
        var folio = _d.Folio();
        var held = Hotel.BarPreauth.ActiveTerminalHold(folio);
        var actions = new List<UIElement>
        {
            Ux.Button(t.Close, Ux.Id("pos-bar-preauth-close"), Dismiss, enabled: !Busy),
        };
        if (folio is not null && _d.Settle is { } s)
            actions.Add(Ux.Button(s.Label, Ux.Id("pos-bar-preauth-settle"), s.Run, enabled: !Busy));
        if (folio is not null && held is not null && _stage == Stage.ConfirmRelease)
            actions.Add(Ux.Button(t.Release, Ux.Id("pos-bar-preauth-release-confirm"),
                () => _ = ReleaseAsync(), ButtonKind.Danger, enabled: !Busy));
        else if (folio is not null && held is not null)
            actions.Add(Ux.Button(t.Release, Ux.Id("pos-bar-preauth-release"),
                () => Set(Stage.ConfirmRelease), ButtonKind.Danger, enabled: !Busy));
        else if (folio is not null && _stage == Stage.Unknown)
            actions.Add(Ux.Button(t.CheckAgain, Ux.Id("pos-bar-preauth-recheck"),
                () => _ = ResumeAsync(), ButtonKind.Primary, enabled: !Busy));
        else if (folio is not null && _stage != Stage.Unsupported)
            actions.Add(Ux.Button(
                _stage == Stage.Placing ? t.Placing : t.Place,
                Ux.Id("pos-bar-preauth-place"),
                () => _ = PlaceAsync(), ButtonKind.Primary,
                enabled: !Busy && _d.Terminal is not null
                    && Hotel.BarPreauth.HoldAmountMinor(_amount.Text) > 0));
        _footer.Content = PosSheet.Actions(actions.ToArray());
    }

    private enum Stage
    {
        Idle,
        // The one-shot capability probe is mid-flight.
        Probing,
        // The terminal can't hold a tab — a one-line note, never a failure.
        Unsupported,
        /// <summary>
        /// Placing, Resuming and Releasing are in-flight stages counted by Busy.
        /// </summary>
        Placing,
        Resuming,
        // A definitive terminal refusal — retryable.
        Declined,
        // The terminal call is UNVERIFIED — the durable record stays.
        Unknown,
        Releasing,
        /// <summary>
        /// A two-step release: the hold stays untouched until this confirmation is accepted.
        /// </summary>
        ConfirmRelease,
    }
}
