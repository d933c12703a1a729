using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Ui;
using DravaTra.Service.LabelPrint;
using Garvora.Print.Label;
using Garvora.Print.Render;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// The label dialog's model over the shared label state: categories, selection, copies, the
    /// labels to print and the preview face. The screen that shows it draws <see cref="Preview"/>.
    /// </summary>
    private abstract partial class LabelDialogState : LabelPrintScope
    {
        /// <summary>The dialog's body as it stands.</summary>
        protected abstract UIElement Preview();

        /// <summary>A product's category key ("meat", "dairy", …), or null when it has none.</summary>
        public string? Category(LabelProduct p) => p.Category;

        /// <summary>The price the product's tag prints; a print records it, so a later change shows.</summary>
        public double? Unit(LabelProduct p) => TagPriceOf(p);

        /// <summary>Bars at 0.33 mm a module and 8 mm high, the readable text under them when given.</summary>
        private static UIElement LinearBarcodeView(LinearCode code, string? hri, double u, double fontMm)
        {
            var geo = new GeometryGroup();
            for (var i = 0; i < code.Width; i++)
                if (code.Modules[i]) geo.Children.Add(new RectangleGeometry(new Rect(i, 0, 1, 1)));
            var col = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            col.Children.Add(new Viewbox
            {
                Width = code.Width * 0.33 * u,
                Height = 8 * u,
                Stretch = Stretch.Fill,
                Child = new Canvas { Width = code.Width, Height = 1, Children = { new System.Windows.Shapes.Path { Data = geo, Fill = Brushes.Black } } },
            });
            if (hri != null) col.Children.Add(Text(hri, fontMm * u));
            return col;
        }

        /// <summary>A QR symbol as a square of the given side.</summary>
        private static UIElement QrView(QrMatrix m, double size)
        {
            var geo = new GeometryGroup();
            for (var y = 0; y < m.Size; y++)
                for (var x = 0; x < m.Size; x++)
                    if (m[x, y]) geo.Children.Add(new RectangleGeometry(new Rect(x, y, 1, 1)));
            var canvas = new Canvas { Width = m.Size, Height = m.Size, Children = { new System.Windows.Shapes.Path { Data = geo, Fill = Brushes.Black } } };
            // Aliased edges keep the modules sharp when the box scales them.
            RenderOptions.SetEdgeMode(canvas, EdgeMode.Aliased);
            return new Viewbox { Width = size, Height = size, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center, Child = canvas };
        }

        /// <summary>One centred line of label text at the given size in pixels.</summary>
        private static TextBlock Text(string text, double size, bool bold = false, Brush? brush = null, bool italic = false) => new()
        {
            Text = text,
            FontSize = Math.Max(1, size),
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            FontStyle = italic ? FontStyles.Italic : FontStyles.Normal,
            Foreground = brush ?? Brushes.Black,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
    }

    /// <summary>The label dialog's printing and settings edits, under the names its controls call.</summary>
    private abstract partial class LabelPrintSession : LabelDialogState
    {
        private OrderTakingView view => owner;

        /// <summary>Applies a settings edit, then redraws.</summary>
        internal void Update(Func<PosLabelSettings, PosLabelSettings> edit) => Changed(edit);

        /// <summary>Whether the product passes the category filter.</summary>
        internal bool Matches(LabelProduct p) => InCategory(p);

        private double? PriceOf(LabelProduct p) => Unit(p);

        private IReadOnlyList<LabelData> BuildLabels() => Sheets();
    }

    /// <summary>The label dialog as drawn: preview and notes on the left, options and products on the right.</summary>
    private sealed partial class LabelPrintPanel : LabelPrintSession
    {
        protected override UIElement Preview() => Render();

        /// <summary>Products in the category filter, and with "changed" on only those whose price changed since the last print.</summary>
        private List<LabelProduct> ListedProducts() => products.Where(new ProductFilter { ch = ChangedProductIds(), session = this }.IsListed).ToList();

        private List<LabelProduct> SelectedProducts() => Selected();
        private int TotalLabelCount() => Total();
        private LabelData ToPreviewItem(LabelProduct p) => Label(p);
        private UIElement BuildPreview(LabelData d, PosLabelSettings s) => Face(d, s);
        private bool IsShelfLifeTracked(LabelProduct p) => IsTracked(p);
        private bool IsListable(LabelProduct p) => Matches(p);
        private bool IsSelected(LabelProduct p) => IsIncluded(p);
        private IReadOnlySet<string> ChangedProductIds() => ChangedSetting();
        private string? CategoryOf(LabelProduct p) => Category(p);
        private string CategoryLabel(string c) => CategoryName(c) ?? c;
        private int CopiesFor(string id) => Copies(id);

        private UIElement NumberField(string label, string testId, double value, int min, int max, Func<PosLabelSettings, int, PosLabelSettings> apply) =>
            CountBox(label, testId, value, min, max, apply);

        /// <summary>The price a product's row shows: the one its tag prints.</summary>
        private new double? ShelfPriceOf(LabelProduct p) => TagPriceOf(p);

        private void PrintLabels() => PrintOnPrinter();
        private void ToggleAutoInternalBarcode() => ToggleAutoBarcode();
        private void ClearCategoryFilter() => ClearCategory();

        private void SelectTemplate(LabelTemplate tpl, bool promo) => Update(x => PosLabelSettingsRules.ChooseKind(x, tpl, promo, pt.PromoTextPlaceholder));
        private void SelectOutput(LabelOutput o) => Update(x => x with { Output = o });
        private void SelectSizePreset(LabelSizePreset p) => Update(x => PosLabelSettingsRules.ChooseSize(x, p.Id));
        private void SelectPageSize(string ps) => Update(x => x with { PageSize = ps });
        private void SelectSymbology(Symbology sym) => Update(x => x with { Symbology = sym });
        private void SelectFontScale(double v) => Update(x => x with { FontScale = v });
        // on is the state the chip was drawn with, so a tap applies its opposite.
        private void ToggleField(Func<LabelFields, bool, LabelFields> apply, bool on) => Update(x => x with { Fields = apply(x.Fields, !on) });
        private void CommitPromoText(TextBox box) => Update(x => x with { PriceTag = x.PriceTag with { PromoText = box.Text ?? "" } });
        private void CommitStoreName(TextBox box) => Update(x => x with { PriceTag = x.PriceTag with { StoreName = box.Text ?? "" } });
        private void CommitDefaultCopies(TextBox box) => Update(x => x with { Copies = PosLabelSettingsRules.ClampInt(box.Text, 1, 99) });

        /// <summary>A product's own copy count, kept by id and clamped to 1–99.</summary>
        private void CommitCopies(string id, TextBox box)
        {
            copies[id] = PosLabelSettingsRules.ClampInt(box.Text, 1, 99);
            Refresh();
        }

        private void SetOnlyChanged(bool on)
        {
            onlyChanged = on;
            Refresh();
        }

        private void SetCategoryFilter(string c)
        {
            categoryFilter = c;
            Refresh();
        }

        /// <summary>Remove finds nothing for an included product, which is then excluded.</summary>
        private void ToggleExcluded(string id)
        {
            if (!excluded.Remove(id)) excluded.Add(id);
            Refresh();
        }

        /// <summary>Excludes every listed product when all are picked, else picks them all; hidden ones keep their state.</summary>
        private void SelectAll(IEnumerable<LabelProduct> listed, bool allSelected)
        {
            foreach (var p in listed)
            {
                if (allSelected) excluded.Add(p.Id);
                else excluded.Remove(p.Id);
            }
            Refresh();
        }

        private static UIElement ToggleRow(string label, bool on, string? testId, Action toggle) =>
            Ux.Chip((on ? "☑ " : "☐ ") + label, on, testId, toggle);
    }
}
