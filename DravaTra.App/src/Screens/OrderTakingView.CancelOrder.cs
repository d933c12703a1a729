/*
 * Builds the cancel-reason chips from the lifecycle texts and places them in the chips host as one
 * segmented control, with the reason label as its caption.
 */
using System.Linq;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.OrderLifecycle;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // Причины отмены заказа — чипами.
    private partial class CancelReasonPicker
    {
        public ContentControl chips;
        public PosLifecycleTexts t;
        public string picked;
        public TextBox reason;
        public TextBlock error;

        internal void RenderChips()
        {
            // Setting Content replaces any earlier chip row, so calling this again redraws the
            // chips instead of adding a second row.
            chips.Content = Ux.Segmented(Ux.Id("pos-cancel-order-reasons"), t.ReasonLabel,
                [.. PosOrderLifecycle.CancelReasonChips(t).Select(ToChip)]);
        }
    }
}
