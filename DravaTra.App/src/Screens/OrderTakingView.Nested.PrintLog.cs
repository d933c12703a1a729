using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Service.PrintQueue;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// The log panel's print-queue state and its failed-prints list; <see cref="PrintLogPanel"/>
    /// adds the bridge queue read and the batch retry.
    /// </summary>
    private abstract partial class PrintLogState
    {
        /// <summary>Reloads the bridge print queue section.</summary>
        internal abstract Task ReloadBridgeAsync();

        /// <summary>Retries the failed prints the ids name.</summary>
        internal abstract Task RetryFailedAsync(IReadOnlyList<string> ids);

        private static void ShowNote(ContentControl box, string text, BannerTone tone, string testId) => ShowBanner(box, text, tone, testId);
    }

    private sealed partial class PrintLogPanel : PrintLogState
    {
        internal override Task ReloadBridgeAsync() => RefreshBridgeAsync();

        internal override Task RetryFailedAsync(IReadOnlyList<string> ids) => RetryAsync(ids);

        /// <summary>Redraws the failed-prints list with the current selection.</summary>
        internal void Render() => RenderFailures();

        /// <summary>Not awaited; the queue is reloaded once the bridge answers.</summary>
        internal void CancelJob(string opId) => _ = CancelJobAsync(opId);
    }

    /// <summary>The failed prints one render of the list shows.</summary>
    private sealed class FailedPrints
    {
        public PrintLogState panel = null!;
        public IReadOnlyList<PrintFailure> items = [];

        /// <summary>Whether no listed failure carries the id any more; such ids leave the selection.</summary>
        internal bool IsGone(string id) => items.All(f => f.OpId != id);
    }

    /// <summary>One failed print's row: select, retry and dismiss.</summary>
    private sealed class FailedPrintRow
    {
        public FailedPrints rows = null!;
        public string opId = "";

        internal void Toggle()
        {
            // Remove returns false when the id was absent, so this flips the selection either way.
            if (!rows.panel.selected.Remove(opId)) rows.panel.selected.Add(opId);
            rows.panel.RenderFailures();
        }

        internal void Retry() => _ = rows.panel.RetryFailedAsync([opId]);

        internal void Dismiss()
        {
            rows.panel.log.Dismiss(opId);
            rows.panel.RenderFailures();
        }
    }
}
