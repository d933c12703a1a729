using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>
/// Раздел автономии: готовность офлайн-работы станции, регистрация станции, обновление пакета данных,
/// делегированный ключ, выбор данных и блокировка.
/// </summary>
/// <remarks>
/// Шторка живая: изменение состояния модели (готовность пакета и меню, доверие устройства, срок входа)
/// перерисовывает её без закрытия.
/// </remarks>
public sealed class AutonomySetupView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosAutonomy _model;
    private readonly StackPanel _body = new();

    public AutonomySetupView(PosShell shell)
    {
        _shell = shell;
        _model = shell.Session.Autonomy;
        Content = PosSheet.Frame(
            PosAppStrings.AutonomySetupTitle,
            _body,
            () => shell.Close(this),
            "autonomy-setup-sheet");
        // Every subscription here is removed in OnClosed; without that the closed sheet would keep
        // rendering on model events.
        _model.Ui.Changed += OnUi;
        _model.Changed += OnStation;
        // Синхронизация меняет готовность — перерисовка не чаще раза в 2 секунды,
        // чтобы шторка не перерисовывалась на каждый запрос цикла.
        shell.Session.SyncStatus.Changed += OnSync;
        Render();
    }

    private long _syncRenderAtMs;
    private void OnSync(Garvora.Sync.SyncStatus _)
    {
        var now = Environment.TickCount64;
        // Sync events within 2000 ms of the last accepted one are dropped, e.g. events at 0, 1500
        // and 2100 ms render only at 0 and 2100.
        if (now - Interlocked.Read(ref _syncRenderAtMs) < 2000) return;
        // The read and the exchange are separate steps, so two events racing together can both
        // render; that only costs an extra redraw.
        Interlocked.Exchange(ref _syncRenderAtMs, now);
        // Events may arrive off the UI thread, so rendering is posted to the dispatcher.
        Dispatcher.BeginInvoke((Action)Render);
    }

    private void OnUi(PosAutonomyUi _) => Dispatcher.BeginInvoke((Action)Render);
    private void OnStation() => Dispatcher.BeginInvoke((Action)Render);

    public void OnClosed()
    {
        _model.Ui.Changed -= OnUi;
        _model.Changed -= OnStation;
        _shell.Session.SyncStatus.Changed -= OnSync;
    }

    private void Render()
    {
        var session = _shell.Session;
        var ui = _model.Ui.Value;
        var station = _model.Station;
        // Render rebuilds the whole body from current model state each time rather than patching
        // controls.
        _body.Children.Clear();
        _body.Children.Add(Ux.Wide(Ux.Caption(PosAppStrings.AutonomySetupHint)));

        var location = session.CurrentLocation;
        _body.Children.Add(Ux.Wide(Ux.Text(
            location is null ? PosAppStrings.AutonomyNoLocation : PosAppStrings.AutonomyLocation(location.DisplayName),
            "Garvora.Text.Body", bold: true)));

        _body.Children.Add(Ux.Section(PosAppStrings.AutonomyReadinessTitle));
        var rows = new StackPanel();
        foreach (var line in _model.Readiness())
            rows.Children.Add(AutonomyUx.Pad(Ux.Banner(line.Text, line.Tone switch
            {
                DravaTra.Autonomy.AutonomyTone.Success => BannerTone.Success,
                DravaTra.Autonomy.AutonomyTone.Warning => BannerTone.Warning,
                DravaTra.Autonomy.AutonomyTone.Error => BannerTone.Error,
                _ => BannerTone.Info,
            }), 4));
        // Sheet rows need the complete panel width so titles and explanations are not clipped
        // in the modal's constrained grid cell.
        _body.Children.Add(Ux.Wide(Ux.Group("autonomy-readiness", rows, PosAppStrings.AutonomyReadinessTitle)));

        if (ui.Message is { } message)
            _body.Children.Add(AutonomyUx.Pad(Ux.Banner(message, BannerTone.Success, "autonomy-setup-message"), 8));
        if (ui.Error is { } error)
            _body.Children.Add(AutonomyUx.Pad(Ux.Banner(error, BannerTone.Error, "autonomy-setup-error"), 8));

        // A missing station counts as not registered, which disables refresh, delegation and data
        // pick.
        var provisioned = station?.Provisioned ?? false;
        var me = session.Me.Value;
        // Sheet actions live in the full-width sheet body. Unlike page button rows, they must be
        // explicitly widened inside this scrollable modal.
        _body.Children.Add(Ux.Wide(Ux.Button(
            ui.Busy ? "…" : provisioned ? PosAppStrings.AutonomyRegisterAgain : PosAppStrings.AutonomyRegister,
            Ux.Id("autonomy-register"),
            () => _ = _model.RegisterAsync(location?.Id, location?.DisplayName ?? ""),
            provisioned ? ButtonKind.Normal : ButtonKind.Primary,
            enabled: !ui.Busy && station is not null && location is not null)));

        _body.Children.Add(Ux.Wide(Ux.Button(
            PosAppStrings.AutonomyRefreshBundle, Ux.Id("autonomy-refresh-bundle"),
            () => _ = _model.RefreshAsync(),
            enabled: !ui.Busy && provisioned)));

        _body.Children.Add(Ux.Wide(Ux.Button(
            PosAppStrings.AutonomyDelegationKey, Ux.Id("autonomy-delegation"),
            () => _ = _model.DelegationAsync(me?.Sub),
            enabled: !ui.Busy && provisioned && me is not null)));

        _body.Children.Add(Ux.Wide(Ux.Button(
            PosAppStrings.AutonomyPickTitle, Ux.Id("autonomy-open-pick"),
            () => _shell.OpenAutonomyPick(),
            ButtonKind.Primary,
            enabled: provisioned && (station?.Readiness().BundleVersion ?? 0) > 0)));

        // Блокировка доступна, только когда на станции открыт сеанс.
        if (station?.Session is not null)
            _body.Children.Add(Ux.Wide(Ux.Button(
                PosAppStrings.AutonomyLockTill, testId: null, enabled: true, onClick: _model.Lock)));
    }
}
