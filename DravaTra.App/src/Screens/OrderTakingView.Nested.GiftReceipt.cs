using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private sealed partial class GiftReceiptDrawer
    {
        /// <summary>Prints the picked lines as a gift receipt; true once it printed, queued or opened in the browser.</summary>
        private Task<bool> PrintPickedAsync() => new GiftReceiptScope { drawer = this }.PrintAsync();
    }

    /// <summary>One line row of the gift receipt drawer: its toggle and its quantity box.</summary>
    private sealed class GiftLineRow
    {
        public GiftReceiptDrawer drawer = null!;
        public GiftReceiptLine l = null!;
        public double cur;
        public TextBox field = null!;

        private GiftLineScope Line => new() { line = l, current = cur, qtyBox = this.field, scope = new GiftReceiptScope { drawer = drawer } };

        internal void Toggle() => Line.Toggle();

        internal void OnQtyLostFocus(object sender, RoutedEventArgs e) => Line.OnQtyCommitted(sender, e);
    }

    /// <summary>One kind chip (gift or exchange) of the gift receipt drawer.</summary>
    private sealed class GiftKindChip
    {
        public GiftReceiptDrawer drawer = null!;
        public GiftReceiptKind k;

        internal void Select() => new GiftKindScope { kind = k, scope = new GiftReceiptScope { drawer = drawer } }.Select();
    }

    /// <summary>The gift receipt drawer's state as the print, line and kind steps read it.</summary>
    private sealed partial class GiftReceiptScope
    {
        public GiftReceiptDrawer drawer = null!;

        private Receipt? receipt => drawer.receipt;
        private bool busy { get => drawer.busy; set => drawer.busy = value; }
        private TextBox days => drawer.days;
        private OrderTakingView view => drawer.view;
        private LocationInfo location => drawer.location;
        internal GiftReceiptPrefs prefs { get => drawer.prefs; set => drawer.prefs = value; }
        private PosGiftReceiptTexts t => drawer.t;
        internal Dictionary<int, double> qty => drawer.qty;

        private IReadOnlyList<GiftReceiptLine> PickedLines() => drawer.PickedLines();

        internal void Refresh() => drawer.Refresh();
    }
}
