/*
 * Builds the label-printing panel from the current settings as one two-column grid. The left
 * column holds a preview of one sample product, a size and count summary, warnings and the print
 * button. The right column holds template, output, size, layout, field, barcode, font and
 * price-style choices, followed by the product list with per-product copies. Render only reads
 * panel state such as settings, products, shelfPrices, excluded, onlyChanged, categoryFilter, busy
 * and message. Changes go through the handlers it wires to each control, such as SelectTemplate,
 * NumberField setters, ToggleField and the Commit methods. While settings is null it returns only
 * a loading text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using Garvora.Auth;
using Garvora.Device;
using DravaTra.Service.LabelPrint;
using Garvora.Print.Label;
using Garvora.UI.Input;

using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>Panel in tem: xem trước bên trái, tuỳ chọn mẫu/khổ/trường và danh sách sản phẩm bên phải.</summary>
    private sealed partial class LabelPrintPanel
    {
        internal UIElement Render()
        {
            // The property pattern binds a non-null local cfg, so every later read in this method
            // uses that one settings value.
            if (settings is not { } cfg)
                return Ux.Muted(t.Loading);

            var fields = cfg.Fields;
            var isSheet = cfg.Output == LabelOutput.Sheet;
            var listed = ListedProducts();
            var selected = SelectedProducts();
            var labelCount = TotalLabelCount();
            var capacity = PosLabelSettingsRules.SheetCapacity(cfg);
            // The Warehouse template carries no price, so the price-style group and the
            // which-price note below depend on this flag.
            var hasPrice = cfg.Template != LabelTemplate.Warehouse;
            // Promo is not a template of its own: it is the Price template with PriceTag.Promo
            // set, and only that pair counts as promo here.
            var isPromo = cfg.Template == LabelTemplate.Price && cfg.PriceTag.Promo;
            var mm = t.Mm;

            // Cột trái: xem trước và các ghi chú.
            var preview = Ux.Column(6);
            preview.Children.Add(Ux.Section(t.Preview));
            // The preview sample falls back in order: the first selected product, then the first
            // listed one, then the first product overall.
            var sample = selected.FirstOrDefault() ?? listed.FirstOrDefault() ?? products[0];
            preview.Children.Add(BuildPreview(ToPreviewItem(sample), cfg));

            // The format "0.##" drops trailing zeros, so a width of 62.50 and a height of 29 read
            // "62.5×29" before the unit text and the label count.
            var summary = $"{cfg.WidthMm.ToString("0.##", CultureInfo.CurrentCulture)}×{cfg.HeightMm.ToString("0.##", CultureInfo.CurrentCulture)} {mm} · {labelCount} {t.LabelsCount}";
            // The per-sheet count is added only for sheet output and only when the third capacity
            // item is positive.
            if (isSheet && capacity.Item3 > 0)
                summary = summary + " · " + PosPriceTagTexts.Fill(pt.PerSheet, "n", capacity.Item3.ToString(CultureInfo.CurrentCulture));
            preview.Children.Add(Ux.Muted(summary));

            // The warning appears when the third capacity item is below the configured grid. For
            // example, 3 columns × 8 rows = 24 with a capacity of 21 fills "fit" with 21 first,
            // then fills "n" in that result with 24.
            if (isSheet && capacity.Item3 < cfg.Cols * cfg.Rows)
            {
                var overflow = PosPriceTagTexts.Fill(pt.SheetOverflow, "fit", capacity.Item3.ToString(CultureInfo.CurrentCulture));
                preview.Children.Add(Ux.Banner(PosPriceTagTexts.Fill(overflow, "n", (cfg.Cols * cfg.Rows).ToString(CultureInfo.CurrentCulture)), BannerTone.Warning, Ux.Id("label-sheet-overflow")));
            }
            if (isSheet)
                preview.Children.Add(Ux.Group(Ux.Id("label-pdf-hint"), Ux.Caption(pt.PdfHint), pt.PdfHint));
            if (fields.Price && hasPrice)
                preview.Children.Add(Ux.Group(Ux.Id("label-which-price"), Ux.Caption(pt.WhichPrice), pt.WhichPrice));
            if (cfg.Output == LabelOutput.Thermal)
                preview.Children.Add(Ux.Banner(t.ThermalAsciiNote, BannerTone.Warning, null));

            // Both counts cover every shelfPrices entry, not just the products listed or selected
            // below.
            var overrideCount = shelfPrices.Values.Count(sp => sp.IsOverride);
            var staleCount = shelfPrices.Values.Count(sp => sp.IsStale);
            // The override and stale notes matter only when prices are printed, so both also
            // require the Price field.
            if (fields.Price && overrideCount > 0)
                preview.Children.Add(Ux.Group(Ux.Id("label-override-note"), Ux.Caption(PosLabelPriceNoteTexts.Fill(cp.LabelsOverrideNote, "n", overrideCount.ToString(CultureInfo.CurrentCulture))), cp.LabelsOverrideNote));
            if (fields.Price && staleCount > 0)
                preview.Children.Add(Ux.Banner(PosLabelPriceNoteTexts.Fill(cp.LabelsStaleNote, "n", staleCount.ToString(CultureInfo.CurrentCulture)), BannerTone.Warning, Ux.Id("label-stale-note")));

            // Shelf-life tracked products are counted across all products, and the note shows only
            // while the Expiry field is on.
            var trackedCount = products.Count(IsShelfLifeTracked);
            if (trackedCount > 0 && fields.Expiry)
                preview.Children.Add(Ux.Group(Ux.Id("sl-label-tracked-note"), Ux.Caption(PosLabelShelfLifeTexts.Fill(sl.BulkTrackedSkipped, "n", trackedCount.ToString(CultureInfo.CurrentCulture))), sl.BulkTrackedSkipped));

            // The print button is enabled only when no print is running and at least one label
            // would be produced. U+FE0F asks for the emoji form of the printer glyph.
            var printButton = Ux.Button("🖨\uFE0F " + t.OutputThermal, Ux.Id("label-print-thermal"), PrintLabels, ButtonKind.Normal, !busy && labelCount > 0);
            printButton.HorizontalAlignment = HorizontalAlignment.Left;
            preview.Children.Add(printButton);

            if (message != null)
                preview.Children.Add(Ux.Group(Ux.Id("label-message"), Ux.Muted(message), message));

            // Cột phải: tuỳ chọn.
            var form = Ux.Column(ArrangeDragSlop);

            var templateChips = new List<UIElement>();
            // Price appears twice in this table, told apart by the Promo flag. Each id becomes the
            // suffix of the element id.
            var templates = new (LabelTemplate Tpl, bool Promo, string Id, string Label)[]
            {
                (LabelTemplate.Warehouse, false, "warehouse", t.TplWarehouse),
                (LabelTemplate.Price, false, "price", t.TplPrice),
                (LabelTemplate.Price, true, "promo", pt.TplPromo),
                (LabelTemplate.Shelf, false, "shelf", t.TplShelf),
            };
            foreach (var (tpl, promo, id, label) in templates)
            {
                // A chip is active only when both the template and the promo flag match. With
                // Price and Promo on, only "promo" is lit, not "price". isPromo is false for every
                // other template, so those templates match their promo=false rows.
                var active = cfg.Template == tpl && isPromo == promo;
                templateChips.Add(Ux.Chip(label, active, Ux.Id("inv-labels-template-" + id), () => SelectTemplate(tpl, promo)));
            }
            form.Children.Add(Ux.Labeled(t.LabelTemplate, Ux.Wrap(templateChips.ToArray())));

            var outputChips = new List<UIElement>();
            var outputs = new (LabelOutput Output, string Id, string Label)[]
            {
                (LabelOutput.Sheet, "sheet", t.OutputSheet),
                (LabelOutput.Thermal, "thermal", t.OutputThermal),
            };
            foreach (var (output, id, label) in outputs)
                outputChips.Add(Ux.Chip(label, cfg.Output == output, Ux.Id("inv-labels-output-" + id), () => SelectOutput(output)));
            form.Children.Add(Ux.Labeled(t.LabelOutput, Ux.Wrap(outputChips.ToArray())));
            form.Children.Add(Ux.Caption(t.LabelOutputHint));

            var sizes = Ux.Column(4);
            sizes.Children.Add(Ux.Caption(pt.SizeSheet));
            var sheetSizeChips = new List<UIElement>();
            // Sheet presets show how many labels fit per sheet, computed as Cols × Rows. For
            // example, 3 × 8 shows 24.
            foreach (var preset in PosLabelPresets.PriceTag)
            {
                var perSheet = PosPriceTagTexts.Fill(pt.PerSheet, "n", (preset.Cols * preset.Rows).ToString(CultureInfo.CurrentCulture));
                sheetSizeChips.Add(Ux.Chip($"{preset.Label} {mm} · {perSheet}", cfg.SizePreset == preset.Id, Ux.Id("inv-labels-size-" + preset.Id), () => SelectSizePreset(preset)));
            }
            sizes.Children.Add(Ux.Wrap(sheetSizeChips.ToArray()));
            sizes.Children.Add(Ux.Caption(pt.SizeRoll));
            var rollSizeChips = new List<UIElement>();
            // Roll presets show only their label, since a roll has no per-sheet count.
            foreach (var preset in PosLabelPresets.Roll)
                rollSizeChips.Add(Ux.Chip(preset.Label, cfg.SizePreset == preset.Id, Ux.Id("inv-labels-size-" + preset.Id), () => SelectSizePreset(preset)));
            sizes.Children.Add(Ux.Wrap(rollSizeChips.ToArray()));
            form.Children.Add(Ux.Labeled(t.LabelSize, Ux.Group(Ux.Id("inv-labels-size"), sizes, t.LabelSize)));

            // Width and height inputs appear only for the "custom" preset. Each setter returns a
            // copy of the settings via a record with-expression, with bounds of 10–210 mm and
            // 10–297 mm.
            if (cfg.SizePreset == "custom")
            {
                form.Children.Add(Ux.Wrap(
                    NumberField(t.Width + " (" + mm + ")", "inv-labels-width", cfg.WidthMm, 10, 210, (s, v) => s with { WidthMm = v }),
                    NumberField(t.Height + " (" + mm + ")", "inv-labels-height", cfg.HeightMm, 10, 297, (s, v) => s with { HeightMm = v })));
            }

            // Page size, grid and spacing apply only to sheet output. Bounds are columns 1–12,
            // rows 1–20, margin 0–30 mm and gutter 0–20 mm.
            if (isSheet)
            {
                form.Children.Add(Ux.Section(t.SheetLayout));
                var pageChips = new List<UIElement>();
                // Page sizes are fixed strings compared to cfg.PageSize with ordinal string
                // equality.
                foreach (var ps in new[] { "A4", "Letter" })
                    pageChips.Add(Ux.Chip(ps, cfg.PageSize == ps, Ux.Id("inv-labels-page-size-" + ps), () => SelectPageSize(ps)));
                form.Children.Add(Ux.Labeled(t.PageSize, Ux.Wrap(pageChips.ToArray())));
                form.Children.Add(Ux.Wrap(
                    NumberField(t.Columns, "inv-labels-cols", cfg.Cols, 1, 12, (s, v) => s with { Cols = v }),
                    NumberField(t.Rows, "inv-labels-rows", cfg.Rows, 1, 20, (s, v) => s with { Rows = v }),
                    NumberField(t.Margins + " (" + mm + ")", "inv-labels-margin", cfg.MarginMm, 0, 30, (s, v) => s with { MarginMm = v }),
                    NumberField(t.Gutter + " (" + mm + ")", "inv-labels-gutter", cfg.GutterMm, 0, 20, (s, v) => s with { GutterMm = v })));
            }

            form.Children.Add(Ux.Section(t.FieldsSection));
            var fieldChips = new List<UIElement>();
            // Each row pairs a field's current flag with a function that returns a copy of
            // LabelFields with only that flag changed.
            var fieldRows = new (string Id, string Label, bool On, Func<LabelFields, bool, LabelFields> Apply)[]
            {
                ("name", t.FieldName, fields.Name, (f, v) => f with { Name = v }),
                ("price", t.FieldPrice, fields.Price, (f, v) => f with { Price = v }),
                ("barcode", t.FieldBarcode, fields.Barcode, (f, v) => f with { Barcode = v }),
                ("barcodeText", t.FieldBarcodeText, fields.BarcodeText, (f, v) => f with { BarcodeText = v }),
                ("qr", t.FieldQr, fields.Qr, (f, v) => f with { Qr = v }),
                ("unit", t.FieldUnit, fields.Unit, (f, v) => f with { Unit = v }),
                ("category", t.FieldCategory, fields.Category, (f, v) => f with { Category = v }),
                ("storage", t.FieldStorage, fields.Storage, (f, v) => f with { Storage = v }),
                ("expiry", t.FieldExpiry, fields.Expiry, (f, v) => f with { Expiry = v }),
                ("packedDate", t.FieldPacked, fields.PackedDate, (f, v) => f with { PackedDate = v }),
                ("supplier", t.FieldSupplier, fields.Supplier, (f, v) => f with { Supplier = v }),
            };
            // The lambda captures this iteration's apply and on, so ToggleField gets the flag
            // value as it was at render time.
            foreach (var (id, label, on, apply) in fieldRows)
                fieldChips.Add(ToggleRow(label, on, Ux.Id("inv-labels-field-" + id), () => ToggleField(apply, on)));
            form.Children.Add(Ux.Wrap(fieldChips.ToArray()));

            var symbologyChips = new List<UIElement>();
            var symbologies = new (Symbology Sym, string Label)[]
            {
                (Symbology.Auto, t.Auto),
                (Symbology.Code128, "CODE128"),
                (Symbology.Ean13, "EAN-13"),
                (Symbology.Ean8, "EAN-8"),
                (Symbology.UpcA, "UPC-A"),
            };
            foreach (var (sym, label) in symbologies)
                symbologyChips.Add(Ux.Chip(label, cfg.Symbology == sym, Ux.Id("inv-labels-symbology-" + LabelWire.Wire(sym)), () => SelectSymbology(sym)));
            form.Children.Add(Ux.Labeled(t.Symbology, Ux.Wrap(symbologyChips.ToArray())));
            form.Children.Add(ToggleRow(t.AutoInternalBarcode, cfg.AutoInternalBarcode, Ux.Id("inv-labels-auto-internal"), ToggleAutoInternalBarcode));

            var fontChips = new List<UIElement>();
            var fontScales = new (double Scale, string Label)[] { (0.8, "S"), (1.0, "M"), (1.2, "L"), (1.4, "XL") };
            // Font scales are doubles, so the active chip is found with a 0.001 tolerance instead
            // of ==. The id uses invariant culture so 1.2 stays "1.2" under cultures that use a
            // decimal comma.
            foreach (var (scale, label) in fontScales)
                fontChips.Add(Ux.Chip(label, Math.Abs(cfg.FontScale - scale) < 0.001, Ux.Id("inv-labels-font-scale-" + scale.ToString(CultureInfo.InvariantCulture)), () => SelectFontScale(scale)));
            form.Children.Add(Ux.Labeled(t.FontScale, Ux.Wrap(fontChips.ToArray())));

            // The price-style group is built only for priced templates. The promo text shows only
            // in promo mode, and the cut-lines toggle only for sheet output.
            if (hasPrice)
            {
                var style = Ux.Column(6);
                style.Children.Add(Ux.Section(pt.StyleSection));
                if (isPromo)
                {
                    var promoBox = Ux.Input(Ux.Id("price-tag-promo-text"), pt.PromoText, cfg.PriceTag.PromoText, false, false, 40);
                    // Promo text is committed when the box loses focus, not on each keystroke.
                    promoBox.LostFocus += (_, _) => CommitPromoText(promoBox);
                    style.Children.Add(Ux.Labeled(pt.PromoText, promoBox));
                    style.Children.Add(Ux.Caption(pt.PromoHint));
                }
                style.Children.Add(ToggleRow(pt.UnitPrice, cfg.PriceTag.UnitPrice, Ux.Id("inv-labels-unit-price"), ToggleUnitPrice));
                style.Children.Add(Ux.Caption(pt.UnitPriceHint));
                var storeBox = Ux.Input(Ux.Id("price-tag-store-name"), pt.StoreName, cfg.PriceTag.StoreName, false, false, 60);
                // The store name is also committed on lost focus, through its own handler.
                storeBox.LostFocus += (_, _) => CommitStoreName(storeBox);
                style.Children.Add(Ux.Labeled(pt.StoreName, storeBox));
                if (isSheet)
                    style.Children.Add(ToggleRow(pt.CutLines, cfg.PriceTag.CutLines, Ux.Id("inv-labels-cut-lines"), ToggleCutLines));
                form.Children.Add(Ux.Group(Ux.Id("price-tag-style"), style, pt.StyleSection));
            }

            var productSection = Ux.Column(6);
            // Filter and category controls appear only when selection mode is on.
            if (showSelection)
            {
                var changedIds = ChangedProductIds();
                var selection = Ux.Column(4);
                var filterChips = new List<UIElement>();
                // "all" counts listable products, and "changed" counts listable products whose id
                // is in the changed-id set.
                var filters = new (bool Changed, string Id, int Count)[]
                {
                    (false, "all", products.Count(IsListable)),
                    (true, "changed", products.Count(p => IsListable(p) && changedIds.Contains(p.Id))),
                };
                // The chip whose flag equals onlyChanged is active, so exactly one of the two
                // chips is lit.
                foreach (var (changed, id, count) in filters)
                    filterChips.Add(Ux.Chip(PosPriceTagTexts.Fill(changed ? pt.FilterChanged : pt.FilterAll, "n", count.ToString(CultureInfo.CurrentCulture)), onlyChanged == changed, Ux.Id("inv-labels-filter-changed-" + id), () => SetOnlyChanged(changed)));
                selection.Children.Add(Ux.Wrap(filterChips.ToArray()));
                if (onlyChanged)
                    selection.Children.Add(Ux.Caption(pt.FilterChangedHint));

                // Null categories are dropped by OfType<string> and duplicates are removed with
                // ordinal comparison. The filter row appears only when at least two categories
                // remain.
                var categories = products.Select(CategoryOf).OfType<string>().Distinct(StringComparer.Ordinal).ToList();
                if (categories.Count > 1)
                {
                    var categoryChips = new List<UIElement>
                    {
                        Ux.Chip(pt.AllCategories, categoryFilter.Length == 0, Ux.Id("label-category-all"), ClearCategoryFilter),
                    };
                    foreach (var category in categories)
                        categoryChips.Add(Ux.Chip(CategoryLabel(category), categoryFilter == category, Ux.Id("label-category-" + category), () => SetCategoryFilter(category)));
                    selection.Children.Add(Ux.Labeled(pt.Category, Ux.Group(Ux.Id("label-category-filter"), Ux.Wrap(categoryChips.ToArray()), pt.Category)));
                }
                productSection.Children.Add(Ux.Group(Ux.Id("label-selection"), selection, null));
            }

            // The title counts selected products in selection mode and all products otherwise.
            var countText = showSelection
                ? PosPriceTagTexts.Fill(pt.SelectedCount, "n", selected.Count.ToString(CultureInfo.CurrentCulture))
                : products.Count.ToString(CultureInfo.CurrentCulture);
            var title = t.Products + " (" + countText + ")";

            // The default copies value is written with invariant culture and committed on lost
            // focus, like the per-product boxes.
            var copiesBox = Ux.Input(Ux.Id("inv-labels-copies-default"), t.Copies, cfg.Copies.ToString(CultureInfo.InvariantCulture), true, false, 2);
            copiesBox.Width = 56;
            copiesBox.LostFocus += (_, _) => CommitDefaultCopies(copiesBox);

            var header = Ux.Row(Ux.Section(title));
            if (showSelection && listed.Count > 0)
            {
                // When every listed product is selected, the button offers to select none and
                // passes true. Otherwise it offers to select all.
                var allSelected = listed.All(IsSelected);
                header.Children.Add(Ux.Button(allSelected ? pt.SelectNone : pt.SelectAll, Ux.Id("label-select-all"), () => SelectAll(listed, allSelected), ButtonKind.Quiet, true));
            }
            productSection.Children.Add(Ux.Split(header, Ux.Row(Ux.Muted(t.Copies + " "), copiesBox)));

            // This empty message shows only when the changed-only filter leaves nothing to list.
            if (listed.Count == 0 && onlyChanged)
                productSection.Children.Add(Ux.Group(Ux.Id("price-tags-none-changed"), Ux.Muted(pt.EmptyChanged), pt.EmptyChanged));
            // The warning covers a non-empty list in which every product has been deselected.
            if (showSelection && listed.Count > 0 && selected.Count == 0)
                productSection.Children.Add(Ux.Banner(pt.NothingSelected, BannerTone.Warning, Ux.Id("price-tags-nothing-selected")));

            var productList = Ux.Column(4);
            foreach (var p in listed)
            {
                var name = p.DisplayName(locale);
                // Selection is kept as an exclusion set: excluded ids show ☐ and an inactive chip,
                // and all others show ☑. Without selection mode the name is plain text.
                UIElement pick = showSelection
                    ? Ux.Chip((excluded.Contains(p.Id) ? "☐ " : "☑ ") + name, !excluded.Contains(p.Id), Ux.Id("label-pick-" + p.Id), () => ToggleExcluded(p.Id))
                    : Ux.Text(name, "Garvora.Text.Body", null, false, true);

                // Each product's copies box starts from CopiesFor and commits under that product's
                // id.
                var copies = Ux.Input(Ux.Id("inv-labels-copies-" + p.Id), name, CopiesFor(p.Id).ToString(CultureInfo.InvariantCulture), true, false, 2);
                copies.Width = 56;
                copies.LostFocus += (_, _) => CommitCopies(p.Id, copies);

                var right = Ux.Row();
                if (fields.Price)
                {
                    var price = ShelfPriceOf(p);
                    // Prices use two fixed decimals in invariant culture, so 12.5 becomes "12.50",
                    // followed by the symbol when one is set. A null price shows the no-price
                    // text.
                    var priceText = price is double value
                        ? value.ToString("F2", CultureInfo.InvariantCulture) + (symbol == null ? "" : " " + symbol)
                        : pt.NoPrice;
                    right.Children.Add(Ux.Group(Ux.Id("label-price-" + p.Id), Ux.Muted(priceText + "  "), priceText));
                }
                right.Children.Add(copies);
                right.VerticalAlignment = VerticalAlignment.Center;
                productList.Children.Add(Ux.Split(pick, right));
            }
            productSection.Children.Add(productList);
            form.Children.Add(productSection);

            // The two equal star columns share the width, and the 16-pixel middle column stays
            // empty as a gap between preview and form.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(preview, 0);
            Grid.SetColumn(form, 2);
            grid.Children.Add(preview);
            grid.Children.Add(form);
            return grid;
        }
    }
}
