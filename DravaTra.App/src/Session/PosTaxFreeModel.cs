using System.Linq;
using Garvora.Core.Support;
using Garvora.Device;
using Garvora.Orders.Logic;
using DravaTra.Money.TaxFree;
using static DravaTra.Money.TaxFree.PosTaxFree;
using tfText = DravaTra.Money.TaxFree.PosTaxFreeTexts;

namespace DravaTra.App.Session;

/// <summary>
/// Tax Free in the user surface: loading the settings and the receipts of the
/// point, issue / void / print / settings.
///
/// An issue or a void changes nothing locally. It goes to the cloud, and on a
/// confirmation the client puts the returned mark on the receipt in the receipts
/// list the operator renders from. A failed request leaves the error code in the
/// window state; the operator can try again, and the retry goes out under a fresh
/// operation id.
/// </summary>
public sealed class PosTaxFreeModel
{
    private PosSession _session;
    private Func<string, bool> _openInBrowser;

    // A retry uses a fresh op id: the attempt is the point's own counter per
    // receipt and operation.
    private readonly Dictionary<string, int> _attempts;
    private int _seq;

    public PosTaxFreeModel(PosSession session, Func<string, bool> openInBrowser)
    {
        _session = session;
        _openInBrowser = openInBrowser;
        _attempts = new Dictionary<string, int>(StringComparer.Ordinal);
        State = new StateCell<TaxFreeUi>(null);
    }

    public StateCell<TaxFreeUi> State { get; }

    public tfText T => tfText.ForLocale(_session.Locale);

    private void Set(Func<TaxFreeUi, TaxFreeUi> f)
    {
        var u = State.Value;
        // Does nothing once the window is closed, so late completions after Dismiss change no
        // state. Every change bumps Version by one.
        if (u is not null) State.Value = f(u) with { Version = u.Version + 1 };
    }

    private PosTaxFreeSettingsRepository Repo => new(
        _session.Storage,
        _session.Auth.Sessions,
        null);

    private Garvora.Core.Models.LocationInfo? Location =>
        _session.Controller.Taking.Value.Location ?? _session.CurrentLocation;

    // ------------------------------------------------------------------
    //  Opening
    // ------------------------------------------------------------------

    /// <summary>
    /// Opening the window: the settings and the receipts of the point load
    /// together. A failed receipts load leaves an empty list; failed settings fall
    /// back to the defaults.
    /// </summary>
    public async Task OpenAsync(bool canConfigure)
    {
        // Opening again while the window is open does nothing, so the chosen receipt and any error
        // are kept.
        if (State.Value is not null) return; // the window is already open
        var location = Location;
        if (location is null) return;

        // Each opening takes a new sequence number. Dismiss also bumps it, so a load that finishes
        // after the window was closed, or closed and reopened, is dropped at the check below
        // instead of filling a newer window.
        var seq = ++_seq;
        // Each opening starts every receipt's attempt counters from zero.
        _attempts.Clear();
        State.Value = new TaxFreeUi(
            location.Id, location.Country, location.Currency,
            canConfigure, TaxFreeSettings.Default, "issue", ListLoading: true);

        // The settings load starts before the receipts are awaited, so the two run side by side.
        // It catches everything but cancellation, so awaiting it later can only throw on
        // cancellation.
        var settingsTask = LoadSettingsAsync(location.Id, location.Country);

        IReadOnlyList<TaxFreeReceipt> receipts;
        try { receipts = await _session.Controller.TaxFreeReceiptsAsync(location.Id, _session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("tax-free", "чеки реестра", ex);
            receipts = Array.Empty<TaxFreeReceipt>();
        }

        var settings = await settingsTask;
        // The window was dismissed or reopened while loading, so this result belongs to no current
        // window.
        if (seq != _seq || State.Value is null) return;

        // Unless a receipt is already chosen, the first sale of this point in the
        // list is preselected.
        var last = receipts.FirstOrDefault(
            r => r.Type == "sale" && r.LocationId == location.Id)?.Id;

        Set(u => u with
        {
            Settings = settings,
            ListLoading = false,
            Receipts = receipts,
            ReceiptId = u.ReceiptId ?? last,
        });
    }

    private async Task<TaxFreeSettings> LoadSettingsAsync(string loc, string country)
    {
        try { return await Repo.ReadAsync(loc, country, _session.Life); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("tax-free", "настройка точки", ex);
            return TaxFreeSettings.Default;
        }
    }

    /// <summary>
    /// Closing the window. Not while an operation or a settings save is in flight.
    /// </summary>
    public void Dismiss()
    {
        var u = State.Value;
        // Closing is refused while a request or a settings save is in flight, so its result still
        // has a window to land in.
        if (u is not null && (u.Busy is not null || u.SavingSettings)) return;
        ++_seq;
        State.Value = null;
    }

    /// <summary>
    /// Any tab other than settings, and settings without the right to configure, falls back to
    /// issue.
    /// </summary>
    public void SetTab(string tab) => Set(u => u with
    {
        Tab = tab == "settings" && u.CanConfigure
            ? "settings"
            : "issue",
    });

    /// <summary>
    /// Choosing a receipt of this point by its number.
    /// </summary>
    public bool Pick(string text)
    {
        var ui = State.Value;
        if (ui is null) return false;
        TaxFreeReceipt? found = null;
        // NumberStyles.None admits digits only, after the trim: "  12 " gives 12, while "+12",
        // "1,200" and "0" are rejected. While the list is still loading, Receipts is null and
        // nothing is found.
        if (int.TryParse(text.Trim(), System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var n) && n > 0)
            found = ui.Receipts?.FirstOrDefault(r => r.Number == n && r.LocationId == ui.LocationId);
        if (found is null)
        {
            Set(u => u with { PickError = true });
            return false;
        }
        Set(u => u with { ReceiptId = found.Id, PickError = false, Error = null });
        return true;
    }

    /// <summary>A sum with its currency.</summary>
    public string Money(decimal v, string? currency = null) =>
        OrderDisplay.FormatPrice((double)v, currency ?? State.Value?.Receipt?.Currency
                                              ?? State.Value?.Currency ?? "");

    /// <summary>
    /// "other" with an empty name, and any unknown code, both get the generic other label.
    /// </summary>
    public static string OperatorLabel(tfText t, string op, string? name) => op switch
    {
        "other" when !string.IsNullOrEmpty(name) => name!,
        var o => (o
            switch { "globalBlue" => t.OperatorNamesGlobalBlue,
                     "planet" => t.OperatorNamesPlanet,
                     "self" => t.OperatorNamesSelf, _ => t.OperatorNamesOther }),
    };

    private DocLabels Labels(tfText t) => new(
        t.DocTitleDocument, t.DocTitleOperator, t.DocNumber, t.DocFormNumber, t.DocReceipt,
        t.DocSeller, t.DocSellerTaxId, t.DocSellerAddress, t.DocMerchantId, t.DocOperator,
        t.DocTourist, t.DocPassport, t.DocPassportCountry, t.DocResidenceCountry,
        t.DocColNo, t.DocColName, t.DocColArticle, t.DocColUnit, t.DocColQty, t.DocColVat, t.DocColTotal,
        t.DocUnitPcs, t.DocTotal, t.ApproxNote, t.DocCustomsMark, t.DocSellerSign, t.DocTouristSign);

    /// <summary>
    /// A4 sheet in the browser print dialog. False when the dialog could not open.
    /// </summary>
    public bool Print(
        TaxFreeReceipt r, IReadOnlyList<TaxFreeLine> goods, decimal goodsTotal, decimal vatTotal,
        bool approx, string kind, TaxFreeTourist tourist,
        string? number = null, string? at = null)
    {
        var ui = State.Value;
        if (ui is null) return false;
        var t = T;
        // Without an explicit time, the current UTC time in round-trip ISO format is used.
        var html = BuildDocHtml(new DocInput(
            kind, Labels(t), _session.Locale, number, at ?? DateTimeOffset.UtcNow.ToString("o"),
            r, r.SellerName ?? Location?.DisplayName, r.SellerTaxId, r.SellerAddress,
            OperatorLabel(t, ui.Settings.Operator, ui.Settings.OperatorName),
            ui.Settings.MerchantId, tourist, goods, goodsTotal, vatTotal, approx,
            // The barcode only on the issued document; it encodes the form number.
            kind == "document"
                && number is not null && number.Length > 0
                    ? BarcodeDataUrl("TF" + number, 40) : null,
            v => Money(v, r.Currency)));
        try
        {
            // Purge our own old sheets before adding a new one: a form carries the
            // tourist's passport data, and a file dropped into the temp folder is
            // readable by the whole account for as long as it is left there. A file
            // locked by a running browser is skipped, not retried.
            var dir = Path.Combine(Path.GetTempPath(), "dravatra-tax-free");
            Directory.CreateDirectory(dir);
            foreach (var old in Directory.EnumerateFiles(dir, "*.html"))
            {
                try { File.Delete(old); }
                catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            // An unguessable name.
            var path = Path.Combine(dir, $"tax-free-{r.Number}-{kind}-{Guid.NewGuid():N}.html");
            // UTF-8 without a byte order mark.
            File.WriteAllText(path, html, new System.Text.UTF8Encoding(false));
            if (_openInBrowser(new Uri(path).AbsoluteUri)) return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _session.Log.Warn("tax-free", "лист на печать", ex);
        }
        // Reached both when writing the file fails and when the browser callback refuses to open
        // it.
        _session.ShowFlash(t.PopupBlocked);
        return false;
    }

    public void OpenPortal()
    {
        var url = State.Value?.Settings.PortalUrl;
        // With no portal URL set, nothing opens and no message shows.
        if (url is not null && !_openInBrowser(url)) _session.ShowFlash(T.PopupBlocked);
    }

    // ------------------------------------------------------------------
    //  Issue / void
    // ------------------------------------------------------------------

    /// <summary>
    /// Issues the form for the chosen receipt. A receipt that fails the check, a
    /// tourist that fails validation or a bad operator form number sends nothing.
    /// On a confirmation the mark goes onto the receipt, and an issued document
    /// prints at once.
    /// </summary>
    public async Task IssueAsync(TaxFreeTourist tourist, string formNumber)
    {
        var ui = State.Value;
        // Issue and void share one Busy flag, so only one request per window can run at a time.
        if (ui is null || ui.Busy is not null || ui.Receipt is not { } r
            || ui.Receipts is not { } receipts) return;

        var kind = KindOf(ui.Settings, ui.Country);
        var check = Check(r, receipts, ui.Settings, ui.Country);
        // These checks return without setting an error. The form number is only checked for the
        // operator kind.
        if (!check.Ok || Validate(tourist, kind, ui.Country).Count > 0
            || kind == "operator" && !FormNumberOk(formNumber))
            return;

        // Issue and void keep separate counters for each receipt.
        var key = r.Id + "|issue";
        var attempt = _attempts.GetValueOrDefault(key);
        _attempts[key] = attempt + 1;
        Set(u => u with { Busy = "issue", Error = null });
        try
        {
            var body = IssueBody(ui.LocationId, r.Id, OpId(r.Id, "issue", attempt), kind,
                kind == "document" ? "self" : ui.Settings.Operator,
                formNumber, tourist, check);
            var mark = await _session.Controller.TaxFreeClient.IssueAsync(body, _session.Life);
            // The mark is stored before printing, so a sheet that fails to open still leaves the
            // receipt marked and the success message shown.
            Remember(r.Id, mark);
            if (kind == "document")
                Print(r, check.Goods, check.GoodsTotal, check.VatTotal, check.Approx,
                    "document", tourist, mark.FormNumber, mark.IssuedAt);
            _session.ShowFlash(T.DoneRecorded);
        }
        catch (TaxFreeException ex)
        {
            _session.Log.Warn("tax-free", "оформление: " + ex.Code, ex.InnerException);
            Set(u => u with { Error = ex.Code });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("tax-free", "оформление", ex);
            Set(u => u with { Error = "failed" });
        }
        finally { Set(u => u with { Busy = null }); }
    }

    /// <summary>
    /// Voids the form of the chosen receipt, if one was issued. On a confirmation
    /// the returned mark goes onto the receipt.
    /// </summary>
    public async Task VoidAsync(string? reason)
    {
        var ui = State.Value;
        // Only a receipt whose mark says issued can be voided.
        if (ui is null || ui.Busy is not null || ui.Receipt is not { Mark.Issued: true } r) return;

        var key = r.Id + "|void";
        var attempt = _attempts.GetValueOrDefault(key);
        _attempts[key] = attempt + 1;
        Set(u => u with { Busy = "void", Error = null });
        try
        {
            var mark = await _session.Controller.TaxFreeClient.VoidAsync(
                VoidBody(ui.LocationId, r.Id, OpId(r.Id, "void", attempt), reason), _session.Life);
            Remember(r.Id, mark);
            _session.ShowFlash(T.DoneVoided);
        }
        catch (TaxFreeException ex)
        {
            _session.Log.Warn("tax-free", "аннулирование: " + ex.Code, ex.InnerException);
            Set(u => u with { Error = ex.Code });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _session.Log.Warn("tax-free", "аннулирование", ex);
            Set(u => u with { Error = "failed" });
        }
        finally { Set(u => u with { Busy = null }); }
    }

    /// <summary>
    /// Works on the current list, not the snapshot taken at the start of the request, and swaps in
    /// a new list with the one receipt replaced by Id. A null list stays null.
    /// </summary>
    private void Remember(string receiptId, TaxFreeMark mark) => Set(u => u with
    {
        Receipts = u.Receipts is { } list
            ? list.Select(x => x.Id == receiptId ? x with { Mark = mark } : x).ToList()
            : null,
    });

    public async Task SaveSettingsAsync(TaxFreeSettings draft)
    {
        var ui = State.Value;
        if (ui is null || ui.SavingSettings || !ui.CanConfigure) return;

        Set(u => u with { SavingSettings = true });
        // The outer finally also resets the flag on cancellation, which the inner catch lets
        // through.
        try
        {
            try
            {
                var saved = await Repo.SaveAsync(ui.LocationId, draft, ui.Country, _session.Life);
                // Keeps the settings the repository returned, not the draft.
                Set(u => u with { Settings = saved });
                _session.ShowFlash(T.Saved);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _session.Log.Warn("tax-free", "запись настройки", ex);
                _session.ShowFlash(T.SaveFailed);
            }
        }
        finally { Set(u => u with { SavingSettings = false }); }
    }

    /// <summary>
    /// Unknown codes, "failed" among them, get the generic failure text.
    /// </summary>
    public string ErrorText(string code) => code switch
    {
        "already_issued" => T.ErrorsAlreadyIssued,
        "not_issued" => T.ErrorsNotIssued,
        "not_a_sale" => T.ErrorsNotASale,
        "eaeu_passport" => T.ErrorsEaeuPassport,
        "line_refunded" => T.ErrorsLineRefunded,
        "goods_total_exceeds_receipt" => T.ErrorsGoodsTotalExceedsReceipt,
        "receipt_not_found" => T.ErrorsReceiptNotFound,
        "forbidden" => T.ErrorsForbidden,
        _ => T.ErrorsFailed,
    };
}
