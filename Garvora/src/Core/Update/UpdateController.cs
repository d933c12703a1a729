/*
 * Drives one update offer through check, download and install, and exposes two views of it: State
 * for the banner and Row for the menu line. Each view raises Changed only when its value differs.
 * TickAsync, CheckNowAsync, InstallAsync and Reconcile lead into the private CheckAsync,
 * DownloadAsync and ApplyAsync. Those three share the _busy semaphore and skip, rather than wait,
 * while another one runs. Before starting the installer ApplyAsync saves a note with the target
 * version, and on the next run the constructor compares the running version with it to show
 * success or failure.
 */
using DravaTra.UpdateStatus;
using Garvora.Core.Support;
using Garvora.Platform.Update;

namespace Garvora.Core.Update;

/// <summary>
/// Обновление программы через канал установки: периодическая и ручная проверка, фоновая загрузка,
/// установка на свободной кассе, плашка для окна и итог прошлой установки после перезапуска.
/// </summary>
public sealed class UpdateController
{
    /// <summary>Как часто проверяется сервер обновлений в фоне.</summary>
    public static readonly TimeSpan CheckEvery = TimeSpan.FromHours(4);

    private readonly IUpdateChannel _channel;
    private readonly string _current;
    private readonly UpdateAttemptNote _note;
    private readonly ICoreLog _log;
    private readonly Func<bool>? _extraIdle;
    private readonly Func<DateTimeOffset> _clock;
    private readonly SemaphoreSlim _busy = new(1, 1);
    /// <summary>
    /// The newest offer found that is above the current version; it is replaced only when a check
    /// returns a newer one.
    /// </summary>
    private UpdateOffer? _offer;
    /// <summary>
    /// Together with _installWanted, this belongs to _offer's version and is reset when a check
    /// finds a different version.
    /// </summary>
    private bool _downloaded;
    private bool _installWanted;
    /// <summary>
    /// Null forces a check on the next tick; it is set only after a check gets an answer.
    /// </summary>
    private DateTimeOffset? _checkedAt;
    /// <summary>
    /// The version the cashier put off; its banner stays hidden while checks keep finding it.
    /// </summary>
    private string? _snoozed;

    /// <param name="extraIdle">Дополнительное условие простоя: когда задано и истинно, скачанное обновление ставится само.</param>
    public UpdateController(IUpdateChannel channel, string currentVersion, UpdateAttemptNote note, ICoreLog log,
        Func<bool>? extraIdle = null, Func<DateTimeOffset>? clock = null)
    {
        _channel = channel;
        _current = currentVersion;
        _note = note;
        _log = log;
        _extraIdle = extraIdle;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        Row = new UpdateRow(UpdateRowStage.Idle, currentVersion);
        State = new UpdateState(UpdateStage.None);
        // The note left by the previous run tells whether the installer it started did its job.
        if (note.Load() is { } attempt)
        {
            // Clearing the note before use means the outcome is reported only once.
            note.Clear();
            // Example: a note for 2.1.0 while 2.0.5 runs gives Failed with an Installer failure;
            // an equal or higher running version counts as success.
            var ok = Compare(currentVersion, attempt.Version) >= 0;
            State = ok
                ? new UpdateState(UpdateStage.Success, attempt.Version, Visible: true)
                : new UpdateState(UpdateStage.Failed, attempt.Version, Failure: UpdateFailure.Installer, Visible: true);
            log.Write(ok ? CoreLogLevel.Info : CoreLogLevel.Warn, "update",
                ok ? $"обновление до {attempt.Version} установлено" : $"обновление до {attempt.Version} не установилось, версия {currentVersion}");
        }
    }

    /// <summary>
    /// Raised after State or Row changes; because awaits use ConfigureAwait(false), it can fire
    /// from a background continuation.
    /// </summary>
    public event Action? Changed;

    /// <summary>Установщик запущен: окно должно закрыться, чтобы он заменил файлы.</summary>
    public event Action? CloseRequested;

    /// <summary>Этот вид установки обновляется сам.</summary>
    public bool Enabled => _channel.CanUpdate;

    public UpdateState State { get; private set; }

    public UpdateRow Row { get; private set; }

    /// <summary>Таймер окна: плановая проверка, загрузка найденного и самостоятельная установка в простое.</summary>
    public async Task TickAsync(bool free)
    {
        if (!Enabled) return;
        // The first tick checks at once because _checkedAt starts null; after that, checks come
        // every four hours, and a failed check is retried on the next tick.
        if (_checkedAt is null || _clock() - _checkedAt >= CheckEvery) await CheckAsync(free).ConfigureAwait(false);
        // Downloads start on their own only from Available; after a failed download, the next
        // check restores Available for the same version.
        if (_offer is not null && !_downloaded && State.Stage == UpdateStage.Available) await DownloadAsync().ConfigureAwait(false);
        // Installing needs a free till plus either the cashier's request or the extraIdle
        // condition.
        if (_downloaded && free && (_installWanted || _extraIdle?.Invoke() == true)) await ApplyAsync().ConfigureAwait(false);
    }

    /// <summary>Ручная проверка из меню; найденное снова показывается, даже если его откладывали.</summary>
    public async Task CheckNowAsync(bool free)
    {
        if (!Enabled) return;
        // Clearing the snooze makes the found version's banner visible again.
        _snoozed = null;
        await CheckAsync(free).ConfigureAwait(false);
    }

    /// <summary>Кассир нажал «Установить»: скачать при необходимости и поставить, как только касса свободна.</summary>
    public async Task InstallAsync(Func<bool> free)
    {
        if (!Enabled || _offer is null) return;
        _installWanted = true;
        // If the download fails, _installWanted stays set, so a later successful download installs
        // on the next free tick.
        if (!_downloaded && !await DownloadAsync().ConfigureAwait(false)) return;
        if (free()) await ApplyAsync().ConfigureAwait(false);
        else _log.Info("update", "установка ждёт свободной кассы");
    }

    /// <summary>После закрытия панели: отложенная установка продолжается, если касса освободилась.</summary>
    public void Reconcile(bool free)
    {
        // Only from Downloaded, so nothing starts during Applying or after a failure; the task is
        // not awaited.
        if (_installWanted && _downloaded && free && State.Stage == UpdateStage.Downloaded) _ = ApplyAsync();
    }

    /// <summary>«Позже»: плашка этой версии скрывается до новой сессии или более новой версии.</summary>
    public void Later()
    {
        _snoozed = _offer?.Version;
        // Dropping the request leaves only extraIdle able to install the downloaded update.
        _installWanted = false;
        Set(State with { Visible = false });
    }

    /// <summary>Закрыть плашку сбоя или запрета: остаётся известное предложение, без плашки.</summary>
    public void Dismiss()
    {
        _snoozed = _offer?.Version;
        // The stage is rebuilt from _offer and _downloaded, which drops the failure and any
        // progress value.
        Set(_offer is { } o
            ? new UpdateState(_downloaded ? UpdateStage.Downloaded : UpdateStage.Available, o.Version, o.SizeBytes)
            : new UpdateState(UpdateStage.None));
    }

    /// <summary>Начало сессии: отложенное снова предлагается, проверка — при ближайшем тике.</summary>
    public void SessionStarted()
    {
        _snoozed = null;
        _checkedAt = null;
        // The or belongs to the pattern, so the banner reappears only for a hidden Available or
        // Downloaded offer.
        if (_offer is not null && State.Stage is UpdateStage.Available or UpdateStage.Downloaded && !State.Visible)
            Set(State with { Visible = true });
    }

    /// <summary>Сводка для отчёта о регистре.</summary>
    public UpdateReport Report() => new(_current, _offer?.Version, State.Stage,
        State.Stage == UpdateStage.Failed ? State.Failure : null, _checkedAt);

    private async Task CheckAsync(bool free)
    {
        // Returns silently when another step holds _busy.
        if (!await _busy.WaitAsync(0).ConfigureAwait(false)) return;
        try
        {
            SetRow(Row with { Stage = UpdateRowStage.Checking });
            UpdateOffer? offer;
            // Exceptions that Failure cannot classify are not caught and reach the caller.
            try { offer = await _channel.CheckAsync(_current, CancellationToken.None).ConfigureAwait(false); }
            catch (Exception e) when (Failure(e) is not null)
            {
                _log.Warn("update", "проверка обновлений", e);
                SetRow(new UpdateRow(UpdateRowStage.Idle, _current));
                return;
            }
            _checkedAt = _clock();
            // Compare parses both sides as versions when it can, so offer 1.10 beats current 1.9,
            // which a plain string comparison would get wrong.
            if (offer is null || Compare(offer.Version, _current) <= 0)
            {
                SetRow(new UpdateRow(UpdateRowStage.UpToDate, _current));
                return;
            }
            // A different version invalidates the earlier download and install request; the same
            // version keeps both.
            if (_offer?.Version != offer.Version) { _downloaded = false; _installWanted = false; }
            _offer = offer;
            SetRow(new UpdateRow(UpdateRowStage.Available, _current, offer.Version, offer.SizeBytes));
            // Stages not listed, such as Downloading, Downloaded or Applying, are left as they
            // are.
            if (State.Stage is UpdateStage.None or UpdateStage.Available or UpdateStage.Success or UpdateStage.Failed)
                Set(new UpdateState(_downloaded ? UpdateStage.Downloaded : UpdateStage.Available, offer.Version, offer.SizeBytes,
                    Visible: _snoozed != offer.Version));
            _log.Info("update", $"доступна версия {offer.Version}");
        }
        finally { _busy.Release(); }
        // Runs after _busy is released, because ApplyAsync takes the semaphore itself and would
        // otherwise skip.
        if (_downloaded && free && _installWanted) await ApplyAsync().ConfigureAwait(false);
    }

    private async Task<bool> DownloadAsync()
    {
        // Returns false both with no offer and when another step is busy, so InstallAsync stops
        // there.
        if (_offer is not { } offer || !await _busy.WaitAsync(0).ConfigureAwait(false)) return false;
        try
        {
            // Visibility is carried over, so a snoozed version downloads without showing a banner.
            var visible = State.Visible;
            Set(new UpdateState(UpdateStage.Downloading, offer.Version, offer.SizeBytes, Visible: visible));
            var progress = new Progress<double>(p =>
            {
                // A progress report can arrive after the stage has moved on; the stage check keeps
                // it from overwriting that stage. Values are clamped to 0..1.
                if (State.Stage == UpdateStage.Downloading) Set(State with { Progress = Math.Clamp(p, 0, 1) });
            });
            await _channel.DownloadAsync(offer, progress, CancellationToken.None).ConfigureAwait(false);
            _downloaded = true;
            Set(new UpdateState(UpdateStage.Downloaded, offer.Version, offer.SizeBytes, 1, Visible: visible));
            return true;
        }
        catch (Exception e) when (Failure(e) is { } f)
        {
            _log.Warn("update", $"загрузка {offer.Version}", e);
            // This failure is shown even for a snoozed version.
            Set(new UpdateState(UpdateStage.Failed, offer.Version, offer.SizeBytes, Failure: f, Visible: true));
            return false;
        }
        finally { _busy.Release(); }
    }

    private async Task ApplyAsync()
    {
        if (_offer is not { } offer || !await _busy.WaitAsync(0).ConfigureAwait(false)) return;
        try
        {
            Set(new UpdateState(UpdateStage.Applying, offer.Version, offer.SizeBytes, Visible: true));
            // The note is written before the installer starts, so a run that ends during the
            // install is still judged at the next start.
            _note.Save(offer.Version, _clock());
            var applied = await _channel.ApplyAsync(offer, CancellationToken.None).ConfigureAwait(false);
            _installWanted = false;
            // Only a started installer will bring a new version on the next start; the note is kept for it alone.
            if (applied.Stage != UpdateStage.Offer) _note.Clear();
            Set(new UpdateState(applied.Stage, offer.Version, offer.SizeBytes, 1, applied.Command, Visible: true));
            _log.Info("update", $"установка {offer.Version}: {applied.Stage}");
            // Only that stage asks the window to close.
            if (applied.Stage == UpdateStage.Offer) CloseRequested?.Invoke();
        }
        catch (Exception e) when (Failure(e) is { } f)
        {
            // No installer started, so clearing the note keeps the next start from judging an
            // install that never began.
            _note.Clear();
            _log.Error("update", $"установка {offer.Version}", e);
            Set(new UpdateState(UpdateStage.Failed, offer.Version, offer.SizeBytes, Failure: f, Visible: true));
        }
        finally { _busy.Release(); }
    }

    /// <summary>Вид сбоя по исключению канала; null — исключение не от обновления (пробрасывается).</summary>
    internal static UpdateFailure? Failure(Exception e) => e switch
    {
        HttpRequestException or TaskCanceledException => UpdateFailure.Server,
        InvalidDataException => UpdateFailure.Checksum,
        IOException or UnauthorizedAccessException => UpdateFailure.Storage,
        InvalidOperationException or System.ComponentModel.Win32Exception => UpdateFailure.Installer,
        _ => null,
    };

    /// <summary>
    /// Falls back to ordinal comparison when either side does not parse as a version, for example
    /// 1.2-beta.
    /// </summary>
    private static int Compare(string a, string b) =>
        Version.TryParse(a, out var va) && Version.TryParse(b, out var vb) ? va.CompareTo(vb) : string.CompareOrdinal(a, b);

    private void Set(UpdateState s)
    {
        // Setting an equal value raises no Changed event.
        if (s == State) return;
        State = s;
        Changed?.Invoke();
    }

    private void SetRow(UpdateRow r)
    {
        if (r == Row) return;
        Row = r;
        Changed?.Invoke();
    }
}
