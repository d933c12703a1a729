/*
 * Runs the label-printing dialog. A session holds the label settings, the excluded product ids,
 * per-product copies and the list filters, and small handler objects tie each chip, toggle or text
 * box to one change in that session. Settings edits go through Update as with-expressions on
 * immutable records, while list filters and selection change session fields directly and then call
 * Refresh. Printing builds the label list and then either writes an HTML sheet to the temp folder
 * and opens it in a browser, or sends each label as its own document to the location's slip
 * printer. A successful print records the products' prices, and other outcomes save only the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using DravaTra.App.Strings;
using DravaTra.Service.LabelPrint;
using Garvora.Print.Label;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private partial class LabelPrintSession
    {
        internal bool IsTracked(LabelProduct p) => shelf.Tracked(p);

        /// <summary>
        /// The task is discarded. PrintOnPrinterAsync reports its own errors through message and
        /// resets busy itself.
        /// </summary>
        internal void PrintOnPrinter() => _ = PrintOnPrinterAsync();

        /// <summary>
        /// Each toggle flips one flag. The nested with copies PriceTag as well, so no other setting
        /// is touched.
        /// </summary>
        internal void ToggleAutoBarcode() => Update(x => x with { AutoInternalBarcode = !x.AutoInternalBarcode });

        internal void ToggleUnitPrice() => Update(x => x with { PriceTag = x.PriceTag with { UnitPrice = !x.PriceTag.UnitPrice } });

        internal void ToggleCutLines() => Update(x => x with { PriceTag = x.PriceTag with { CutLines = !x.PriceTag.CutLines } });

        internal void ClearCategory()
        {
            categoryFilter = "";
            Refresh();
        }

        /// <summary>
        /// Products are included by default. Only ids placed in excluded are left out.
        /// </summary>
        internal bool IsIncluded(LabelProduct p) => !excluded.Contains(p.Id);

        internal void SaveSettings()
        {
            // Settings can be null before they load, and then nothing is saved. The save is not
            // awaited, and it passes no printed-price record.
            if (settings is { } s)
                store.SaveAsync(s, null, CancellationToken.None);
        }

        // Запоминает цены напечатанных ярлыков — по ним потом видно, что изменилось.
        internal void SavePrinted(IEnumerable<LabelProduct> done)
        {
            if (settings is not { } s) return;
            // Ordinal comparison makes product ids match exactly, with no culture or case folding.
            var prices = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (var p in done)
            {
                // Products with no price, or with NaN or infinity, are skipped, so only finite
                // prices reach MarkPrinted.
                if (PriceOf(p) is { } price && double.IsFinite(price))
                    prices[p.Id] = price;
            }
            // The merged record for the current scope replaces printed before it is saved together
            // with the settings.
            printed = PosLabelSettingsRules.MarkPrinted(printed, scope, prices);
            store.SaveAsync(s, printed, CancellationToken.None);
        }

        // Офисная печать: лист ярлыков во временный HTML и открыть в браузере.
        internal async Task<bool> PrintInBrowserAsync()
        {
            // Refuses while settings are unloaded or while a thermal print holds busy, so the two
            // print paths never overlap.
            if (settings is not { } s || busy) return false;
            var labels = BuildLabels();
            if (labels.Count == 0) return false;
            try
            {
                // The name has a timestamp down to the second, so a second print within the same
                // second overwrites the earlier file.
                var path = Path.Combine(Path.GetTempPath(), $"garvora-labels-{DateTime.Now:yyyyMMdd-HHmmss}.html");
                // The session's Life token can cancel the write. A cancellation is not caught by
                // the IO filter below and propagates to the caller.
                await File.WriteAllTextAsync(path, PosLabelSheet.SheetHtml(labels, s, t.PrintLabels), view.Session.Life);
                // AbsoluteUri turns the temp path into a file URL with escaped characters, for
                // example a space becomes %20.
                var url = new Uri(path).AbsoluteUri;
                // If no browser opens, the settings are still saved but nothing is marked printed.
                // The flash shows the URL so the user can open the sheet by hand.
                if (!OpenInBrowser(url))
                {
                    SaveSettings();
                    message = t.PopupBlocked;
                    view.Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
                    Refresh();
                    return false;
                }
                // Prices are recorded once the sheet opens. Whether the browser actually printed
                // it is not known here.
                SavePrinted(Selected());
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Only the exception type name is logged, not its message or the path.
                view.Session.Log.Warn("label-print", "офисная печать: " + ex.GetType().Name, null);
                message = t.PopupBlocked;
                Refresh();
                return false;
            }
        }

        // Термопечать: каждый ярлык — отдельным документом на принтер точки.
        internal async Task PrintOnPrinterAsync()
        {
            // The printer is addressed by the location id, so without a location nothing is sent.
            if (settings is not { } s || busy || location is null) return;
            var labels = BuildLabels();
            if (labels.Count == 0) return;
            // busy is set before the first await, so repeated taps and the browser path are
            // refused while labels are sent. Refresh shows the busy state.
            busy = true;
            message = null;
            Refresh();
            var ok = 0;
            var failed = 0;
            // The first eight hex characters of a new GUID tag this batch. OpId combines the tag
            // with the label index, so each label gets its own operation id.
            var batch = Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                for (var i = 0; i < labels.Count; i++)
                {
                    // Labels are sent one at a time in order. Every outcome other than Failed
                    // counts toward ok.
                    var outcome = await view.Session.SlipPrinter.PrintAsync(location.Id, PosLabelSheet.ThermalDocument(labels[i], s), PosLabelSheet.OpId(batch, i), view.Session.PrecheckText(), view.Session.Life, null, null);
                    if (outcome is PrecheckOutcome.Failed) failed++;
                    else ok++;
                }
                // For example, 5 sent and 2 failed gives "{PrintedLabels}: 5 · {Failed}: 2". With
                // no failures the second part is left out.
                message = $"{t.PrintedLabels}: {ok}{(failed > 0 ? $" · {t.Failed}: {failed}" : "")}";
                // Prices are recorded only when every label succeeded. Any failure keeps the
                // previous printed record and saves settings alone.
                if (ok > 0 && failed == 0) SavePrinted(Selected());
                else SaveSettings();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is not caught and leaves with the task. In every case the finally
                // block clears busy and redraws.
                message = ex.Message;
            }
            finally
            {
                busy = false;
                Refresh();
            }
        }

        internal bool OnBack()
        {
            // Returns false right away. The dialog closes later, from PrintInBrowserAndCloseAsync,
            // and only if the sheet opened.
            PrintInBrowserAndCloseAsync();
            return false;
        }

        internal async Task PrintInBrowserAndCloseAsync()
        {
            if (await PrintInBrowserAsync())
                dialog.RequestClose(true);
        }
    }

    /// <summary>
    /// on holds the field's state when the control was built. Toggle asks apply to write the
    /// opposite value into Fields.
    /// </summary>
    private sealed class LabelFieldToggle
    {
        public Func<LabelFields, bool, LabelFields> apply;
        public bool on;
        public LabelSettingsPanel panel;

        internal void Toggle() => panel.session.Update(x => x with { Fields = apply(x.Fields, !on) });
    }

    private sealed class SymbologyChoice
    {
        public Symbology sym;
        public LabelSettingsPanel panel;

        internal void Choose() => panel.session.Update(x => x with { Symbology = sym });
    }

    private sealed class FontScaleChoice
    {
        public double v;
        public LabelSettingsPanel panel;

        internal void Choose() => panel.session.Update(x => x with { FontScale = v });
    }

    private sealed class StoreNameInput
    {
        public TextBox storeBox;
        public LabelSettingsPanel panel;

        internal void OnStoreNameChanged(object sender, RoutedEventArgs e)
            => panel.session.Update(x => x with { PriceTag = x.PriceTag with { StoreName = storeBox.Text ?? "" } });
    }

    private sealed class PromoTextInput
    {
        public TextBox promoBox;
        public StoreNameInput storeInput;

        internal void OnPromoTextChanged(object sender, RoutedEventArgs e)
            => storeInput.panel.session.Update(x => x with { PriceTag = x.PriceTag with { PromoText = promoBox.Text ?? "" } });
    }

    private sealed class ChangedFilter
    {
        public IReadOnlySet<string> ch;
        public LabelSettingsPanel panel;

        /// <summary>
        /// A product passes only if the session filters match and its id is in the changed set ch.
        /// </summary>
        internal bool IsChangedMatch(LabelProduct p) => panel.session.Matches(p) && ch.Contains(p.Id);
    }

    private sealed class ChangedToggle
    {
        public bool changed;
        public ChangedFilter filter;

        internal void Choose()
        {
            // This is a list filter, set on the session field instead of through Update, followed
            // by a redraw.
            filter.panel.session.onlyChanged = changed;
            filter.panel.session.Refresh();
        }
    }

    private sealed class CategoryChoice
    {
        public string c;
        public ChangedFilter filter;

        internal void Choose()
        {
            filter.panel.session.categoryFilter = c;
            filter.panel.session.Refresh();
        }
    }

    private sealed class SelectAllToggle
    {
        public bool all;
        public LabelSettingsPanel panel;

        internal void Toggle()
        {
            // Only the currently listed products change. When all is true they are excluded,
            // otherwise they are included again, and hidden products keep their state.
            foreach (var product in panel.listed)
            {
                if (all) panel.session.excluded.Add(product.Id);
                else panel.session.excluded.Remove(product.Id);
            }
            panel.session.Refresh();
        }
    }

    private sealed class ProductToggle
    {
        public LabelProduct p;
        public LabelSettingsPanel panel;

        internal void Toggle()
        {
            // Remove returns false when the id was absent, so membership flips without a separate
            // lookup.
            if (!panel.session.excluded.Remove(p.Id))
                panel.session.excluded.Add(p.Id);
            panel.session.Refresh();
        }
    }

    private sealed class ProductFilter
    {
        public IReadOnlySet<string> ch;
        public LabelPrintSession session;

        /// <summary>
        /// With onlyChanged off, the changed set is ignored and only the session filters apply.
        /// </summary>
        internal bool IsListed(LabelProduct p) => session.Matches(p) && (!session.onlyChanged || ch.Contains(p.Id));
    }

    private sealed class ProductCopiesInput
    {
        public TextBox cnt;
        public ProductToggle toggle;

        internal void OnCopiesChanged(object sender, RoutedEventArgs e)
        {
            // The copies count is stored per product id and passed to ClampInt with bounds 1 and
            // 99, the same bounds as the shared Copies box.
            toggle.panel.session.copies[toggle.p.Id] = PosLabelSettingsRules.ClampInt(cnt.Text, 1, 99);
            toggle.panel.session.Refresh();
        }
    }

    private sealed class NumberInput
    {
        public Func<PosLabelSettings, int, PosLabelSettings> apply;
        public TextBox box;
        public int min;
        public int max;
        public LabelPrintSession session;

        internal void OnChanged(object sender, RoutedEventArgs e)
            => session.Update(s => apply(s, PosLabelSettingsRules.ClampInt(box.Text, min, max)));

        internal void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            // Marking Enter as handled stops it from going further. The update then runs the same
            // way as on a text change.
            e.Handled = true;
            session.Update(s => apply(s, PosLabelSettingsRules.ClampInt(box.Text, min, max)));
        }
    }

    private sealed class LabelSettingsPanel
    {
        public TextBox copiesBox;
        public List<LabelProduct> listed;
        public LabelPrintSession session;

        internal void OnCopiesChanged(object sender, RoutedEventArgs e)
            => session.Update(x => x with { Copies = PosLabelSettingsRules.ClampInt(copiesBox.Text, 1, 99) });
    }

    private sealed class KindChoice
    {
        public LabelTemplate tpl;
        public bool isPromo;
        public LabelSettingsPanel panel;

        /// <summary>
        /// ChooseKind receives the promo placeholder text together with the template and promo
        /// flag.
        /// </summary>
        internal void Choose() => panel.session.Update(x => PosLabelSettingsRules.ChooseKind(x, tpl, isPromo, panel.session.pt.PromoTextPlaceholder));
    }

    private sealed class OutputChoice
    {
        public LabelOutput o;
        public LabelSettingsPanel panel;

        internal void Choose() => panel.session.Update(x => x with { Output = o });
    }

    private sealed class SizePresetChoice
    {
        public LabelSizePreset p;
        public LabelSettingsPanel panel;

        /// <summary>
        /// Thermal and sheet presets both go through ChooseSize by preset id.
        /// </summary>
        internal void Choose() => panel.session.Update(x => PosLabelSettingsRules.ChooseSize(x, p.Id));
    }

    private sealed class SheetSizePresetChoice
    {
        public LabelSizePreset p;
        public LabelSettingsPanel panel;

        internal void Choose() => panel.session.Update(x => PosLabelSettingsRules.ChooseSize(x, p.Id));
    }

    private sealed class PageSizeChoice
    {
        public string ps;
        public LabelSettingsPanel panel;

        internal void Choose() => panel.session.Update(x => x with { PageSize = ps });
    }
}
