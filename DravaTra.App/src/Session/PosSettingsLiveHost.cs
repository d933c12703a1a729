using DravaTra.App.Screens;
using DravaTra.Host;
using DravaTra.SettingsSync;

namespace DravaTra.App.Session;

/// <summary>
/// Подписка экрана настроек на живой слой (context.md §13.14.5, 13.12.5.2):
/// жизненный цикл с тем же снятием, что у экрана отчётов. В окне пишут оба
/// параметра — триггеры дедуплицируются один раз в файле класса. Живость —
/// от сути: суффиксы группы, второй окно настроек той же группы и такая же
/// синхронизация (www/AppEvents/SettingsMessages.ts:136-275, 207-214,
/// App.vue:594-602, 1065-1080).
/// </summary>
internal static class PosSettingsLiveHost
{
    public static void Attach(PosShell shell, PosSession session, CheckoutHost checkout)
    {
        var live = session.SettingsLive;

        // Живое = окно действительно есть: на экран настроек нельзя нажать,
        // пока идёт платёж (pos_settings_prohibited_during_payment), но
        // момент на границе — точка касания с оплатой.
        session.SettingsPaymentOpen = () => checkout.IsPaying;

        // Paying is captured before subscribing. PaymentClosed then fires only on a true-to-false
        // transition, not on every state change. For example, true then false fires it once, and
        // false then false does not.
        var paying = checkout.IsPaying;
        checkout.State.Changed += state =>
        {
            bool now = checkout.IsPaying;
            bool closed = paying && !now;

            paying = now;

            if (closed)
                live.PaymentClosed();
        };

        // Конфигурация сменилась (synchronized-sync-v2 дорожка конфигурации)
        // — по сигналу журнала (синхронный проход смещает годность заводов,
        // §13.19.2) и по апрувнутому сигналу отправки (§20.4). Настройки
        // только читают конфигурацию, живут локальным мастером и в обоих
        // спампленных трактах §20.3.2 сигнала не несли: отмена не ставит
        // журнал, валидный отказ сервера откатывает кэш (RevertUnconfirmed).
        session.SettingsRenderPass = () => RenderPassAsync(shell);

        // Set only by StateChanged. SettingsActive is false only while the window is minimized.
        bool minimized = false;
        session.SettingsActive = () => !minimized;

        EventHandler onActivated = (_, _) => live.OnTrigger(FallbackTrigger.WindowActivated);
        EventHandler onStateChanged = (sender, _) =>
        {
            // Активация свёрнутого окна не зовущая событие
            // (SettingsMessages.ts:275) — платформенный сигнал
            // окна-сцены; та же заметка для Development —
            // ClientApp.Pos/Views/ReportsDetailsSection.xaml.cs.
            if (sender is System.Windows.Window w)
                minimized = w.WindowState == System.Windows.WindowState.Minimized;
        };

        // WPF can raise Loaded more than once. Hooked stops handlers from being added twice, and
        // Unloaded clears it so the next Loaded hooks again.
        System.Windows.Window? hooked = null;
        shell.Loaded += (_, _) =>
        {
            if (hooked is not null)
                return;

            System.Windows.Window? window = System.Windows.Window.GetWindow(shell);
            // With no window yet, nothing is hooked. The next Loaded tries again.
            if (window is null)
                return;

            hooked = window;
            window.Activated += onActivated;
            window.StateChanged += onStateChanged;
        };

        shell.Unloaded += (_, _) =>
        {
            if (hooked is not { } window)
                return;

            hooked = null;
            window.Activated -= onActivated;
            window.StateChanged -= onStateChanged;
        };
    }

    // BeginInvoke, не Invoke: отправка живого триггера допустима из любого
    // потока (§20.2.2), её проход при закрытом экране уходит в экранный
    // реестр — из потока сети такие обращения к UI запрещены для виджетов.
    internal static Task RenderPassAsync(PosShell shell)
    {
        // Continuations run asynchronously, so an awaiter never runs inline on the dispatcher
        // inside TrySetResult.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        // At ContextIdle, higher-priority dispatcher work, including layout and render, runs
        // first. The task therefore completes after a pass has been processed.
        shell.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
            new Action(() => done.TrySetResult()));

        return done.Task;
    }
}
