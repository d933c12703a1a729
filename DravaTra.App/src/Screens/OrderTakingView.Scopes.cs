/*
 * Nested helper classes that carry state and callbacks between OrderTakingView and its dialogs.
 * GiftReceiptScope prints a gift or exchange receipt. GiftLineScope and GiftKindScope change its
 * picked quantities and its prefs, then call its Refresh. RoomChargeScope, BarPreauthScope and
 * FolioSettleScope pass folio, charge, hold and settle calls to the owner's Hotel and Ctl, and use
 * the owner's Dispatcher to reach the views. LabelPrintScope keeps the label dialog's state and
 * looks up prices, facts and categories for each product.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.UI;
using Garvora.UI.Controls;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.Money;
using DravaTra.Hotel;
using DravaTra.Controller;
using DravaTra.Service.LabelPrint;
using DravaTra.Money.GiftReceipt;
using System.Text.Json.Serialization;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens
{
    public sealed partial class OrderTakingView : UserControl
    {
        private sealed partial class GiftReceiptScope
        {
            /// <summary>
            /// Returns true when the receipt was queued, printed, or written to a temp HTML file
            /// that the browser opened. Returns false when a guard stops it, the fallback cannot be
            /// built or opened, or the file write fails.
            /// </summary>
            internal async Task<bool> PrintAsync()
            {
                Receipt current = receipt;
                // Bails out before any side effect when there is no receipt, the receipt does not
                // qualify, or another print is running, so a double click cannot start two prints.
                if (current == null || !PosGiftReceipt.Allowed(current) || busy)
                    return false;
                IReadOnlyList<GiftReceiptLine> lines = PickedLines();
                if (lines.Count == 0)
                    return false;
                // Saves the parsed exchange days to the location's prefs before printing, so they
                // persist even if printing fails. Only the saved copy gets the days: the prefs
                // field itself is not reassigned here.
                int? exchangeDays = PosGiftReceipt.DaysOf(days.Text);
                view.Session.Prefs.SetGiftReceiptPrefs(location.Id, PosGiftReceipt.PrefsJson(prefs with { ExchangeDays = exchangeDays }));
                // busy is set and the UI refreshed before the first await, which blocks re-entry
                // through the guard above. The finally block clears it on every exit path.
                busy = true;
                Refresh();
                try
                {
                    // Paper texts use the location's primary guest language when there is one, and
                    // the session locale otherwise.
                    PosGiftReceiptTexts texts = PosGiftReceiptTexts.ForLocale(ReceiptLang.GuestPrimary(view.Session.Location(location.Id)) ?? view.Session.Locale);
                    var labels = new GiftReceiptPrintLabels(
                        texts.PaperTitleGift,
                        texts.PaperTitleExchange,
                        texts.PaperReceipt,
                        texts.PaperDate,
                        texts.PaperExchangeUntil,
                        texts.PaperCode,
                        texts.PaperNotice,
                        prefs.Kind == GiftReceiptKind.Exchange ? texts.PaperHintExchange : texts.PaperHintGift);
                    // IssuedAt is parsed with the invariant culture and treated as UTC when it has
                    // no offset. An unparsable value leaves the date null instead of failing the
                    // print.
                    string issued = DateTimeOffset.TryParse(current.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset issuedAt)
                        ? BillTime.Paper(issuedAt, null)
                        : null;
                    var data = new GiftReceiptPrintData(prefs.Kind, location.DisplayName, current, lines, exchangeDays, labels, issued, 42);

                    // PrepareAsync supplies the applied paper settings and the target that the
                    // print call below needs.
                    var (applied, target) = await PosGuestPaper.PrepareAsync(view.Session, "pos.gift-receipt", location.Id, null, false, null, null, view.Session.Life);
                    // Starts as a failure, so a null document falls through to the HTML fallback
                    // just like a failed print.
                    PrecheckOutcome outcome = new PrecheckOutcome.Failed("no-document", true);
                    PrintDocument document = PosGiftReceipt.Document(data, null);
                    if (document != null)
                    {
                        outcome = await PosGuestPaper.PrintAsync(
                            view.Session,
                            applied,
                            location.Id,
                            PrintDocPaper.Decorate(document, applied, false, null),
                            PosGiftReceipt.NewOpId(current.Id, null),
                            view.Session.PrecheckText(),
                            null,
                            target,
                            view.Session.Life);
                    }

                    // A queued job counts as success. Only the flash message differs from a direct
                    // print.
                    if (outcome is PrecheckOutcome.Queued)
                    {
                        view.Session.ShowFlash(t.Queued);
                        return true;
                    }
                    // Any outcome other than Queued or Failed is reported as printed.
                    if (!(outcome is PrecheckOutcome.Failed))
                    {
                        view.Session.ShowFlash(t.Printed);
                        return true;
                    }

                    // Fallback path: renders HTML and adds a barcode only when the receipt has a
                    // code.
                    string code = PosGiftReceipt.Code(current);
                    string html = PosGiftReceipt.Html(data, code != null ? PosGiftReceipt.BarcodeSvg(code) : null, null);
                    if (html == null)
                        return false;
                    // The file name depends only on the receipt number, so printing the same
                    // receipt again overwrites the earlier file.
                    string path = Path.Combine(Path.GetTempPath(), $"garvora-gift-receipt-{current.Number}.html");
                    await File.WriteAllTextAsync(path, html, view.Session.Life);
                    // Turns the temp path into a file URI for the browser.
                    string url = new Uri(path).AbsoluteUri;
                    if (OpenInBrowser(url))
                        return true;
                    // The URL is put in the message so the operator can open the file by hand.
                    view.Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
                    return false;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Only IO and access errors from the file write are caught and logged. Other
                    // exceptions propagate after finally resets busy.
                    view.Session.Log.Warn("gift-receipt", "офисная печать: " + ex.GetType().Name, null);
                    return false;
                }
                finally
                {
                    busy = false;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Binds one receipt line row to the parent scope. scope.qty is keyed by line.Idx, and
        /// current holds the quantity shown when the row was built.
        /// </summary>
        private sealed class GiftLineScope
        {
            public GiftReceiptLine line;
            public double current;
            public TextBox qtyBox;
            public GiftReceiptScope scope;

            internal void Toggle()
            {
                // Flips the row between off and full quantity. For a line of 3, a current of 2
                // becomes 0, and a current of 0 becomes 3.
                scope.qty[line.Idx] = current > 0d ? 0d : line.Qty;
                scope.Refresh();
            }

            internal void OnQtyCommitted(object sender, RoutedEventArgs e)
            {
                // NumberStyles.None rejects signs, spaces and separators, so "-2", " 2" or "2.5"
                // fall back to 1.
                int value = int.TryParse(qtyBox.Text, NumberStyles.None, CultureInfo.InvariantCulture, out int parsed) ? parsed : 1;
                // Clamps to the range 1 to line.Qty. For a line of 3, "7" stores 3 and "0" stores
                // 1.
                scope.qty[line.Idx] = Math.Min(line.Qty, Math.Max(1, value));
                scope.Refresh();
            }
        }

        private sealed class GiftKindScope
        {
            public GiftReceiptKind kind;
            public GiftReceiptScope scope;

            internal void Select()
            {
                // prefs is a record, so the kind is swapped in through a copy. The chosen kind
                // later decides which paper hint is printed.
                scope.prefs = scope.prefs with { Kind = kind };
                scope.Refresh();
            }
        }

        /// <summary>
        /// Callbacks for RoomChargeView. loading and meals are the state the view reads back.
        /// </summary>
        private sealed class RoomChargeScope
        {
            public OrderTakingView owner;
            public RoomChargeView view;
            public bool loading;
            public Action reload;
            public LocationInfo loc;
            public MealPackages meals;
            public IReadOnlyList<TicketLine> ticketLines;
            public string currency;
            public double amount;

            internal void OnHotelChanged()
            {
                // Hotel change events are marshalled onto the UI thread. The null check covers a
                // view that is not assigned yet.
                owner.Dispatcher.BeginInvoke(new Action(() => view?.Reload()));
            }

            internal async Task RefreshAsync()
            {
                // Sets loading and redraws before awaiting folios, so the view can show progress.
                // It redraws again once the load is done.
                loading = true;
                reload();
                await owner.RefreshFoliosAsync(loc);
                loading = false;
                reload();
            }

            internal async Task LoadMealsAsync()
            {
                // Gets the meal price floor before the packages. When there are no packages, no
                // meal lines are pushed to the view.
                Func<TicketLine, bool> floor = await owner.Ctl.MealPriceFloorAsync(loc, owner.Session.Life);
                meals = await owner.Hotel.MealPackagesAsync(loc.Id, owner.Session.Life);
                if (meals == null)
                    return;
                // Builds meal lines from the ticket lines, using the floor predicate.
                IReadOnlyList<MealLine> lines = MealPackage.LinesOf(ticketLines, floor);
                owner.Dispatcher.BeginInvoke(new Action(() => view?.SetMealLines(lines)));
            }

            internal string Price(double value)
            {
                return Ux.Price(value, currency);
            }

            internal IReadOnlyList<PosFolio> Folios()
            {
                return owner.Hotel.FoliosAt(loc.Id);
            }

            internal bool IsLoading()
            {
                return loading;
            }

            internal string FolioError()
            {
                // Returns null while the folio load has not failed, so the view shows no error.
                if (!owner.Hotel.FoliosFailed)
                    return null;
                return RoomChargeTexts.ForLocale(owner.Session.Locale).FolioLoadError;
            }

            internal void Refresh()
            {
                // Fire-and-forget: the caller does not wait for the folio reload.
                _ = RefreshAsync();
            }

            internal Task<bool> ChargeAsync(PosFolio folio)
            {
                // A plain room charge posts the whole amount with no meal. ChargeMealAsync passes
                // the meal and the remaining amount instead.
                return owner.ChargeToRoomAsync(loc, folio, null, amount);
            }

            internal MealPackages Meals()
            {
                return meals;
            }

            internal Task<bool> ChargeMealAsync(PosFolio folio, MealChoice meal, double rest)
            {
                return owner.ChargeToRoomAsync(loc, folio, meal, rest);
            }

            internal (string, bool)? SettleOf(PosFolio folio)
            {
                return owner.FolioSettleOf(loc, folio);
            }

            internal void Settle(PosFolio folio)
            {
                // Closes this dialog first, then starts folio settlement without awaiting it.
                owner._shell.Close(view);
                owner.OpenFolioSettleAsync(loc, folio);
            }

            internal void Close()
            {
                owner._shell.Close(view);
            }
        }

        /// <summary>
        /// Callbacks for BarPreauthView, tied to one folio at one location.
        /// </summary>
        private sealed class BarPreauthScope
        {
            public OrderTakingView owner;
            public BarPreauthView view;
            public LocationInfo loc;
            public PosFolio folio;
            public string currency;
            public Action reload;

            internal void OnHotelChanged()
            {
                owner.Dispatcher.BeginInvoke(new Action(() => view?.Reload()));
            }

            internal PosFolio Folio()
            {
                // Looks up the folio again by id so the view sees current Hotel data. It returns
                // null if the folio is no longer listed.
                return owner.Hotel.FoliosAt(loc.Id).FirstOrDefault(x => x.Id == folio.Id);
            }

            internal string Price(long minor)
            {
                // Treats amounts as minor units divided by 100: 12345 is shown as 123.45 in the
                // scope's currency.
                return Ux.Price(minor / 100d, currency);
            }

            internal void Flash(string msg)
            {
                // Posts the flash through the Dispatcher, so it can be called from non-UI
                // continuations.
                owner.Dispatcher.BeginInvoke(new Action(() => owner.Session.ShowFlash(msg)));
            }

            internal Task<SignalResult> SaveHoldAsync(string id, PosFolioHold hold)
            {
                return owner.Hotel.SaveHoldAsync(loc, id, hold, owner.OperatorSub, owner.Session.Life);
            }

            internal void Settle()
            {
                owner._shell.Close(view);
                owner.OpenFolioSettleAsync(loc, folio);
            }

            internal void Close()
            {
                owner._shell.Close(view);
            }

            internal void Detach()
            {
                // Removes reload from Hotel.Changed so a closed view no longer receives reload
                // calls.
                owner.Hotel.Changed -= reload;
            }
        }

        /// <summary>
        /// Holds the context for settling one folio. receipt keeps the last recording result.
        /// </summary>
        private sealed class FolioSettleScope
        {
            public string folioId;
            public string currency;
            public OrderTakingView owner;
            public LocationInfo loc;
            public CashShiftRecord shift;
            public PosFolio folio;
            public FolioSettleTexts t;
            public PosReceiptResult receipt;

            internal bool IsFolio(PosFolio x)
            {
                return x.Id == folioId;
            }

            internal string Price(long minor)
            {
                return Ux.Price(minor / 100d, currency);
            }

            internal async Task<FolioReceiptOutcome> RecordReceiptAsync(FolioSettlePlan plan, CancellationToken ct)
            {
                // The receipt label falls back to the settle title when the folio has no label.
                // The result is also stored in the receipt field.
                receipt = await owner.Ctl.RecordFolioSettleReceiptAsync(
                    loc.Id,
                    shift.Id,
                    plan,
                    string.IsNullOrEmpty(folio.Label) ? t.FolioSettleTitle : folio.Label,
                    owner._shell.Models.Operator.BuildAudit(null),
                    ct);
                // A refused recording reports failure with no id. Otherwise it reports the receipt
                // id, which can be null, and whether the receipt is still pending.
                return receipt.Refused
                    ? new FolioReceiptOutcome(false, null, false)
                    : new FolioReceiptOutcome(true, receipt.Receipt?.Id, receipt.ReceiptPending);
            }

            internal Task<SignalResult> WriteUpdateAsync(JsonObject signal, CancellationToken ct)
            {
                return owner.Hotel.WriteFolioUpdateAsync(loc, folio.Id, signal, ct);
            }

            internal Task SaveHoldAsync(PosFolioHold hold, CancellationToken ct)
            {
                return owner.Hotel.SaveHoldAsync(loc, folio.Id, hold, owner.OperatorSub, ct);
            }
        }

        private partial class LabelPrintScope
        {
            /// <summary>
            /// State for the label print dialog. The lookups below read categories, shelfPrices and
            /// t from it.
            /// </summary>
            public IReadOnlyList<CdnCategory> categories;
            public Dictionary<string, ShelfPrice> shelfPrices;
            public PosLabelPrintTexts t;
            public string categoryFilter;
            public IReadOnlyList<LabelProduct> products;
            public IReadOnlyDictionary<string, IReadOnlyDictionary<string, double>> printed;
            public string scope;
            public bool onlyChanged;
            public HashSet<string> excluded;
            public Dictionary<string, int> copies;
            public PosLabelSettings settings;
            public PosShelfLifeRules shelf;
            public Dictionary<string, PriceTagCatalogFacts> facts;
            public PosLabelContext ctx;
            public ContentControl host;
            public GarvoraDialog dialog;
            public bool busy;
            public PosPriceTagTexts pt;
            public PosLabelPriceNoteTexts cp;
            public PosLabelShelfLifeTexts sl;
            public string message;
            public bool showSelection;
            public string locale;
            public string symbol;
            public PosLabelStore store;
            public OrderTakingView owner;
            public LocationInfo location;

            internal ShelfPrice ShelfPriceOf(LabelProduct product)
            {
                // LabelMenuEntry returns a pair: Item1 is the menu entry that price and facts come
                // from, and Item2 is its category.
                return PosLabelData.Resolve(product, LabelMenuEntry(categories, product.CatalogItemId).Item1);
            }

            internal PriceTagCatalogFacts FactsOf(LabelProduct product)
            {
                return PosLabelData.FactsOf(product, LabelMenuEntry(categories, product.CatalogItemId).Item1);
            }

            internal string CategoryIdOf(LabelProduct product)
            {
                // Unlike the price and facts lookups, the category lookup falls back to MenuItemId
                // when CatalogItemId is null.
                return LabelMenuEntry(categories, product.CatalogItemId ?? product.MenuItemId).Item2?.Id;
            }

            internal string CategoryName(string id)
            {
                string name = categories.FirstOrDefault(c => c.Id == id)?.Name;
                // Shows the raw id when the category is unknown or has an empty name.
                return string.IsNullOrEmpty(name) ? id : name;
            }

            internal double? TagPriceOf(LabelProduct product)
            {
                // shelfPrices must already hold product.Id. A missing key makes the indexer throw
                // KeyNotFoundException.
                return PosLabelData.TagPrice(product, shelfPrices[product.Id], null);
            }

            internal string UnitLabel(string unit)
            {
                switch (unit)
                {
                    case "g":
                        return t.UnitG;
                    case "kg":
                        return t.UnitKg;
                    case "ml":
                        return t.UnitMl;
                    case "l":
                        return t.UnitL;
                    default:
                        // Any unit other than g, kg, ml or l, including null, is labelled as
                        // pieces.
                        return t.UnitPcs;
                }
            }
        }
    }
}
