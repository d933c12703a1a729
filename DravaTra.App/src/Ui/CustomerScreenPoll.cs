namespace DravaTra.App.Ui;

/// <summary>
/// 客户屏刷新的节流判定。
/// <list type="bullet">
///   <item><description><b>standalone</b>（客户屏与主应用不在同一设备）：按 <see cref="Tick"/> 周期探测；</description></item>
///   <item><description><b>hosted</b>（同一台机）：按 <see cref="Fallback"/> 周期兜底全量刷新。</description></item>
/// </list>
/// </summary>
public sealed class CustomerScreenPoll
{
    /// <summary>standalone 探测周期。</summary>
    public static readonly TimeSpan Tick = TimeSpan.FromSeconds(5);
    /// <summary>兜底全量刷新周期。</summary>
    public static readonly TimeSpan Fallback = TimeSpan.FromSeconds(60);

    public bool? Standalone { get; private set; }     // null = 未探测过
    /// <summary>
    /// MinValue makes the first NeedFull always ask for a full refresh.
    /// </summary>
    private DateTimeOffset _lastFull = DateTimeOffset.MinValue;

    /// <summary>判定本轮是否需全量重绘：standalone 状态改变、首次探到 standalone，
    /// 或距上次全量已达兜底周期。<b>副作用</b>：记下本轮探到的 standalone。</summary>
    public bool NeedFull(bool? standalone, DateTimeOffset now)
    {
        // A change counts only when both old and new values are known; a first result of false
        // does not force a refresh.
        var needFull = (standalone is not null && Standalone is not null && standalone != Standalone)   // 状态改变
            || (standalone is true && Standalone is null)   // 首次探到 standalone → 需一次全量
            || now - _lastFull >= Fallback;                  // 兜底下限到期
        if (standalone is not null) Standalone = standalone;
        return needFull;
    }

    /// <summary>
    /// The caller must report each full refresh; otherwise every call after 60 seconds returns
    /// true.
    /// </summary>
    public void FullDone(DateTimeOffset now) => _lastFull = now;
    // 已有缓存的 standalone 则直接返回；否则调用 probe 并缓存结果。
    public bool StandaloneOr(Func<bool> probe)
        => Standalone ?? (bool)(Standalone = probe());
}
