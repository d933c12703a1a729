using System.Threading.Tasks;
using System.Windows.Threading;
using DravaTra.Service.QuickMenu;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>One delayed save of the quick-menu editor's tabs: when its delay ends it writes the tabs of its version,
    /// unless a later change took a newer version (that change's own save writes then) or the version is already saved.</summary>
    private sealed class PendingTabsSave
    {
        public QuickMenuEditor editor = null!;
        public int v;

        internal DispatcherOperation Flush(Task delay) => editor.view.Dispatcher.InvokeAsync(async () =>
        {
            if (v != editor.version || v == editor.saved) return;
            // Marked before the write, so a second flush of the same version does not write again.
            editor.saved = v;
            var snapshot = editor.tabs;
            var result = await editor.view.WriteQuickMenuAsync((_, _) => new QuickMenuEdit(snapshot, null, null, null));
            if (result.Kind != QuickMenuSaveKind.Saved) editor.view.Session.ShowFlash(editor.t.TileOrderSaveError);
        });
    }
}
