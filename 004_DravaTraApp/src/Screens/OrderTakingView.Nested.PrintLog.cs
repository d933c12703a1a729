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
    private abstract partial class alm
    {
        /// <summary>Reloads the bridge print queue section.</summary>
        internal abstract Task lzh();

        /// <summary>Retries the failed prints the ids name.</summary>
        internal abstract Task lzk(IReadOnlyList<string> ids);

        private static void dxp(ContentControl box, string text, BannerTone tone, string testId) => ShowBanner(box, text, tone, testId);
    }

    private sealed partial class PrintLogPanel : alm
    {
        internal override Task lzh() => RefreshBridgeAsync();

        internal override Task lzk(IReadOnlyList<string> ids) => RetryAsync(ids);

        /// <summary>Redraws the failed-prints list with the current selection.</summary>
        internal void Render() => RenderFailures();

        /// <summary>Not awaited; the queue is reloaded once the bridge answers.</summary>
        internal void CancelJob(string opId) => _ = CancelJobAsync(opId);
    }

    /// <summary>The failed prints one render of the list shows.</summary>
    private sealed class alo
    {
        public alm lzp = null!;
        public IReadOnlyList<PrintFailure> items = [];

        /// <summary>Whether no listed failure carries the id any more; such ids leave the selection.</summary>
        internal bool lzq(string id) => items.All(f => f.OpId != id);
    }

    /// <summary>One failed print's row: select, retry and dismiss.</summary>
    private sealed class alq
    {
        public alo lzs = null!;
        public string opId = "";

        internal void lzt()
        {
            // Remove returns false when the id was absent, so this flips the selection either way.
            if (!lzs.lzp.selected.Remove(opId)) lzs.lzp.selected.Add(opId);
            lzs.lzp.RenderFailures();
        }

        internal void lzu() => _ = lzs.lzp.lzk([opId]);

        internal void lzv()
        {
            lzs.lzp.log.Dismiss(opId);
            lzs.lzp.RenderFailures();
        }
    }
}
