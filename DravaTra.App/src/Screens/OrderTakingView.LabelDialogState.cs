/*
 * Builds the label-printing dialog's model: it works out which products are listed and selected,
 * how many copies each gets and whether their unit values changed since the last print, then
 * renders a scaled on-screen preview of one label and count boxes that edit the settings. Settings
 * edits go through Changed, which swaps in the new settings and calls Refresh to redraw the
 * preview and the print button. Several members dereference settings and ctx with a null-forgiving
 * operator, so they are only usable once settings have resolved.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra;
using DravaTra.App.Ui;
using DravaTra.Service.LabelPrint;
using Garvora.RemoteSession;
using Garvora.Scan;
using Garvora.Scan.Wpf;
using Garvora.UI;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// The label-printing dialog's shared model.
    /// </summary>
    private partial class LabelDialogState
    {
        /// <summary>The category label for a product's category key, else null.</summary>
        public string? CategoryName(string? c) => c switch
        {
            "meat" => t.CatMeat, "fish" => t.CatFish, "dairy" => t.CatDairy,
            "vegetables" => t.CatVegetables, "grocery" => t.CatGrocery, "frozen" => t.CatFrozen,
            "bakery" => t.CatBakery, "beverage" => t.CatBeverage, "alcohol" => t.CatAlcohol,
            "spice" => t.CatSpice, "nonfood" => t.CatNonfood, "other" => t.CatOther,
            _ => null,
        };

        /// <summary>The storage label for a product's storage key, else null.</summary>
        public string? StorageName(string? s) => s switch
        {
            "frozen" => t.StorageFrozen, "chilled" => t.StorageChilled,
            "cool" => t.StorageCool, "ambient" => t.StorageAmbient,
            _ => null,
        };

        /// <summary>
        /// An empty category filter matches every product; otherwise Category(p) must equal the
        /// filter exactly.
        /// </summary>
        public bool InCategory(LabelProduct p) => categoryFilter.Length == 0 || Category(p) == categoryFilter;

        /// <summary>Which products' unit values changed since the last print (see
        /// <see cref="PosLabelSettingsRules.ChangedSincePrint"/>).</summary>
        public IReadOnlySet<string> ChangedSetting()
        {
            // When the current scope has no recorded print, the out value is left null and is
            // passed on as such.
            printed.TryGetValue(scope,
                out IReadOnlyDictionary<string, double>? at);
            // Each product is paired by Id with its nullable unit value, to be compared against
            // the values recorded at the last print.
            return PosLabelSettingsRules.ChangedSincePrint(
                products.Select(p => new KeyValuePair<string, double?>(p.Id, Unit(p))), at);
        }

        /// <summary>The dialog's list: products in the category filter.</summary>
        public List<LabelProduct> Shown()
        {
            IReadOnlySet<string> ch = ChangedSetting();
            // Filters by category only; exclusions are applied later in Selected.
            return products.Where(p => InCategory(p)).ToList();
        }

        /// <summary>What prints: shown and not excluded.</summary>
        public List<LabelProduct> Selected() => Shown().Where(p => !excluded.Contains(p.Id)).ToList();

        /// <summary>
        /// A per-product override wins; otherwise the settings' copy count, or 1 when settings are
        /// still null.
        /// </summary>
        public int Copies(string id) => copies.TryGetValue(id, out int c) ? c : settings?.Copies ?? 1;

        /// <summary>
        /// Reads the shelf price and facts by product Id, so both lookups need an entry for every
        /// product passed in.
        /// </summary>
        public PosLabelInput Inp(LabelProduct p) => new(
            p, shelfPrices[p.Id], null,
            shelf.Tracked(p), facts[p.Id], false);

        /// <summary>A product's printed label.</summary>
        public Garvora.Print.Label.LabelData Label(LabelProduct p) =>
            PosLabelData.Build(Inp(p), settings!, ctx!, DateTime.Now);

        /// <summary>The sheets to print: each selected product's label at its own copy count.</summary>
        public IReadOnlyList<Garvora.Print.Label.LabelData> Sheets() =>
            PosLabelSheet.Expand(Selected().Select(p => (Label(p), Copies(p.Id))));

        /// <summary>The number of labels to print, at least one per selected product.</summary>
        public int Total() => Selected().Sum(p => Math.Max(1, Copies(p.Id)));

        /// <summary>Applies a settings edit, then re-renders the preview and the print button.</summary>
        public void Changed(Func<PosLabelSettings, PosLabelSettings> f)
        {
            if (settings is null) return; // still resolving — nothing to edit yet

            settings = f(settings);
            Refresh();
        }

        /// <summary>Re-renders the preview and updates the print button's text and state.</summary>
        public void Refresh()
        {
            host.Content = Preview();
            // While settings are unresolved the button shows 0 rather than a computed total.
            int total = settings is null ? 0 : Total();
            dialog.PrimaryText = $"🖨️ {t.PrintAction} ({total.ToString(CultureInfo.CurrentCulture)})";
            // Printing is enabled only with resolved settings, no print in progress and at least
            // one label to print.
            dialog.IsPrimaryEnabled = settings is not null && !busy && total > 0;
        }

        /// <summary>
        /// One label, drawn at up to 5 px per mm on a white page of the label's size.
        /// </summary>
        public UIElement Face(Garvora.Print.Label.LabelData d, PosLabelSettings s)
        {
            // Pixels per mm: the label width is floored at ArrangeDragSlop, 300 is divided by it,
            // and the result is capped at 5. A 60 mm label gives 5 (300 px wide), while a 100 mm
            // label gives 3 (also 300 px).
            double u = Math.Min(5, 300.0 / Math.Max(s.WidthMm, ArrangeDragSlop));
            StackPanel face = new() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            foreach (LabelBlock b in PosLabelSheet.Blocks(d, s))
            {
                // If the barcode or QR encoder returns null, the when guard fails and the block is
                // drawn as plain text by the default arm. Name text is upper-cased in the current
                // culture, Name, Footer, Date and Code are grey, and Ean is italic.
                UIElement e = b.Kind switch
                {
                    LabelBlockKind.Barcode when Garvora.Print.Render.Barcodes.Linear(b.Text, s.Symbology) is { } code
                        => LinearBarcodeView(code, b.Hri ? b.Text : null, u, b.FontMm),
                    LabelBlockKind.Qr when Garvora.Print.Render.Barcodes.Qr(b.Text) is { } m
                        => QrView(m, b.FontMm * u),
                    LabelBlockKind.Price => Per(b, u),
                    LabelBlockKind.Offer => new Border
                    {
                        Background = new SolidColorBrush(Color.FromRgb(220, 38, 38)),
                        CornerRadius = new CornerRadius(0.8 * u),
                        Padding = new Thickness(1.5 * u, 0.3 * u, 1.5 * u, 0.3 * u),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Child = Text(b.Text, b.FontMm * u, bold: true, brush: Brushes.White),
                    },
                    _ => Text(b.Kind == LabelBlockKind.Name ? b.Text.ToUpper(CultureInfo.CurrentCulture) : b.Text,
                             b.FontMm * u,
                             b.Bold,
                             b.Kind is LabelBlockKind.Name or LabelBlockKind.Footer or LabelBlockKind.Date or LabelBlockKind.Code
                                 ? new SolidColorBrush(Color.FromRgb(68, 68, 68)) : Brushes.Black,
                             italic: b.Kind == LabelBlockKind.Ean),
                };
                // Blocks stack top to bottom in the order PosLabelSheet.Blocks returns them.
                face.Children.Add(e);
            }
            // The page is the label's size in mm times the scale, and it clips content that
            // overflows the label.
            Border page = new()
            {
                Width = s.WidthMm * u,
                Height = s.HeightMm * u,
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(209, 213, 219)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(1.5 * u),
                ClipToBounds = true,
                Child = face,
            };
            // This id lets UI automation find the label page inside the outer frame.
            AutomationProperties.SetAutomationId(page, "label-preview");
            // A grey frame with a minimum height around the page keeps small labels from
            // collapsing the dialog area.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(243, 244, 246)),
                Padding = new Thickness(16),
                Child = page,
                MinHeight = 200,
            };
        }

        /// <summary>The price line: the old price struck through, then the price and the per-unit price.</summary>
        public UIElement Per(LabelBlock b, double k)
        {
            // Here k is the pixels-per-mm scale that Face passes as u.
            WrapPanel p = new() { HorizontalAlignment = HorizontalAlignment.Center };
            if (b.Old is { } old)
            {
                // The struck-through old price is sized from the global font scale rather than the
                // block, with a 6 px floor.
                p.Children.Add(new TextBlock
                {
                    Text = old,
                    FontSize = Math.Max(6, 3.4 * settings!.FontScale * k),
                    Foreground = new SolidColorBrush(Color.FromRgb(85, 85, 85)),
                    TextDecorations = TextDecorations.Strikethrough,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 0, 1.5 * k, 0),
                });
            }
            // Mark appends an asterisk to the current price.
            p.Children.Add(Text(b.Text + (b.Mark ? "*" : ""), b.FontMm * k, bold: true, brush: Brushes.Black));
            if (b.Per is { } per)
            {
                // The per-unit price also uses the global font scale (2.4 mm times FontScale), not
                // the block's own font size.
                p.Children.Add(Text(" " + per, 2.4 * settings!.FontScale * k, bold: true, brush: Brushes.Black));
            }
            return p;
        }

        /// <summary>A labeled count box; leaving it or pressing Enter applies the clamped value.</summary>
        public UIElement CountBox(string label, string testId, double value, int min, int max,
                                 Func<PosLabelSettings, int, PosLabelSettings> apply)
        {
            // The value is shown with up to two decimals in invariant format.
            var box = Ux.Input(Ux.Id(testId), label, value.ToString("0.##", CultureInfo.InvariantCulture),
                true, false, 3, null);
            void Apply()
            {
                // Commas become dots, but the parse accepts integers only, so "2,5" becomes "2.5"
                // and is rejected. Text that does not parse is ignored and stays in the box as
                // typed.
                string raw = box.Text.Trim().Replace(',', '.');
                if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                {
                    // Out-of-range numbers are clamped rather than rejected: with min 1 and max
                    // 10, typing 12 applies 10.
                    Changed(s => apply(s, Math.Clamp(n, min, max)));
                }
            }
            // Both losing focus and pressing Enter run Apply, so a value can be applied on either
            // event.
            box.LostFocus += (_, _) => Apply();
            box.KeyDown += (_, e) => { if (e.Key == Key.Return) Apply(); };
            return Ux.Labeled(label, box);
        }
    }
}
