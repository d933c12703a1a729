using Garvora.Sync;

namespace DravaTra.App.Session;

/// <summary>
/// Измерение, снятое в OpenAsync, до окна — первое чтение IsAvailable
/// отдаётся готовым (context.md §15.13). Ровно одно чтение: всё, что
/// после, — НЕ замороженный снимок, а обёрнутый сетевой источник, в том
/// числе последующие объекты этого класса (их подписка на событие —
/// короткое замыкание внутри обёртки, не конечная точка цепочки). А потеря
/// сети после открытия окна непременно доходит до IsAvailable и Changed.
/// </summary>
public sealed class PreprobedNetworkSignals(INetworkSignals inner, bool? first)
    : INetworkSignals
{
    /// <summary>
    /// Interlocked.Exchange flips 0 to 1 once, so only the first read on any thread gets the probed
    /// value. When first is null, every read goes to inner.
    /// </summary>
    private int _used;

    public bool IsAvailable =>
        first is { } probed && Interlocked.Exchange(ref _used, 1) == 0
            ? probed
            : inner.IsAvailable;

    /// <summary>
    /// Subscriptions go straight to inner, so no event is raised for the probed value itself.
    /// </summary>
    public event Action? Changed
    {
        add => inner.Changed += value;
        remove => inner.Changed -= value;
    }
}
