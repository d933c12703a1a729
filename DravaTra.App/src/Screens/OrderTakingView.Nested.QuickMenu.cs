namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The quick-menu editor's state and its delayed tab save; <see cref="QuickMenuWriter"/> draws it.</summary>
    private abstract partial class QuickMenuEditor
    {
        /// <summary>Repaints the tab chips, the pinned tiles and the item list.</summary>
        internal abstract void RenderTabs();
    }

    private sealed partial class QuickMenuWriter : QuickMenuEditor
    {
        internal override void RenderTabs() => Draw();

        private OrderTakingView owner => view;

        private void ApplyTabs(IReadOnlyList<IReadOnlyList<string>> next) => SetTabs(next);
    }
}
