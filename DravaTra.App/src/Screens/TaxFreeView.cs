/*
 * A right-hand sheet for the point of sale that shows the tax-free check for one receipt, collects
 * the tourist's details, and issues, reprints or voids the tax-free form; a second tab edits the
 * tax-free settings. Attach listens to the model's state and opens, renders or closes one view per
 * shell. Each Render stores the latest TaxFreeUi and rebuilds the body through Rerender. The input
 * widgets are created once and moved into each new layout, so typed text survives a rebuild. The
 * _touched flag holds back field errors until the user tries to print, record, issue or reprint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Money.TaxFree;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>TaxFreeView — the tax-free sheet. Shows the receipt's tax-free
/// check, collects the tourist's details, issues, reprints or voids the form,
/// and edits the tax-free settings.</summary>
internal sealed class TaxFreeView : UserControl, IPosSheet
{
    /// <summary>
    /// The view variable is captured by the handler, so each Attach call manages at most one open
    /// sheet. Every state change is marshalled onto the shell's dispatcher before any UI is
    /// touched.
    /// </summary>
    public static void Attach(PosShell shell, PosTaxFreeModel model)
    {
        TaxFreeView? view = null;
        // A null state closes the sheet. The variable is cleared before Close, so a second null
        // arriving later finds nothing to close. The first non-null state creates and opens the
        // view, and every non-null state is rendered into it.
        model.State.Changed += ui => shell.Dispatcher.BeginInvoke(() =>
        {
            if (ui is null) { if (view is not null) { TaxFreeView v = view; view = null; shell.Close(v); } return; }
            if (view is null) { view = new TaxFreeView(model); shell.Open(view, "tax-free", SheetPlacement.Right, 640); }
            view.Render(ui);
        });
    }

    private readonly PosTaxFreeModel _model;
    /// <summary>
    /// These inputs are built once and reused by every rebuild. Their text and selection outlive
    /// Rerender; only the panels around them are discarded.
    /// </summary>
    private readonly TextBox _pick, _name, _passport, _form;
    private readonly TextBox _opName, _merchant, _portal, _min;
    private readonly ComboBox _passportCountry, _residence;
    private readonly ComboBox _operator;
    private readonly CheckBox _enabled, _minVat;
    /// <summary>
    /// The body is cleared and refilled on each Rerender. The footer holds only the Close action
    /// and takes no focus itself.
    /// </summary>
    private readonly StackPanel _body = new();
    private readonly ContentControl _footer
        = new() { IsTabStop = false, Focusable = false };
    /// <summary>
    /// The last state handed to Render. It stays null until the first Render, and Rerender does
    /// nothing while it is null.
    /// </summary>
    private TaxFreeUi? _ui;
    /// <summary>
    /// Tracks which receipt is on screen, so a switch of receipt can be detected and the form
    /// number reset.
    /// </summary>
    private string? _receiptId;
    /// <summary>
    /// Set by any print, record, issue or reprint attempt. Until then no validation errors are
    /// shown, and field edits cause no rebuild.
    /// </summary>
    private bool _touched;
    // Settings last loaded into the fields; reloaded only when the model
    // hands over a different settings object.
    private TaxFreeSettings? _draftBase;

    /// <summary>
    /// Builds all reusable widgets and wires their events. The sheet frame's Close and X both call
    /// the model's Dismiss.
    /// </summary>
    private TaxFreeView(PosTaxFreeModel model)
    {
        _model = model; PosTaxFreeTexts t = model.T;
        // The country list is built once from the current UI culture and shared by both country
        // pickers.
        var countries = Countries(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
        _pick = Ux.Input(Ux.Id("pos-tax-free-pick"), t.PickOther, "", true, maxLength: 9);
        // Enter submits the receipt pick directly. Marking the key as handled stops it from
        // reaching other handlers.
        _pick.KeyDown += (_, e) => { if (e.Key is System.Windows.Input.Key.Enter) { e.Handled = true; ChoosePick(); } };
        // Any change to the pick text rebuilds the sheet, because the arrow button's enabled state
        // depends on the text length.
        _pick.TextChanged += (_, _) =>
        {
            // The rebuild moves the box to a new layout, so focus and caret are put back afterwards.
            bool hadFocus = _pick.IsKeyboardFocusWithin; int caret = _pick.CaretIndex;
            Rerender();
            // Focus and caret are restored at Input priority, after the rebuild has placed the box
            // in its new parent.
            if (hadFocus) Dispatcher.InvokeAsync(() => { _pick.Focus(); _pick.CaretIndex = caret; },
                System.Windows.Threading.DispatcherPriority.Input);
        };
        _name = Ux.Input(Ux.Id("pos-tax-free-name"), t.TouristName, maxLength: 80);
        _passport = Ux.Input(Ux.Id("pos-tax-free-passport"), t.TouristPassport, maxLength: 30);
        _form = Ux.Input(Ux.Id("pos-tax-free-form-number"), t.FormNumber, maxLength: 40);
        _passportCountry = CountryBox("pos-tax-free-passport-country", t.PassportCountry, t, countries);
        _residence = CountryBox("pos-tax-free-residence", t.ResidenceCountry, t, countries);
        _opName = Ux.Input(Ux.Id("pos-tax-free-set-operator-name"), t.SetOperatorName, maxLength: 60);
        _merchant = Ux.Input(Ux.Id("pos-tax-free-set-merchant"), t.SetMerchantId, maxLength: 60);
        _portal = Ux.Input(Ux.Id("pos-tax-free-set-portal"), t.SetPortalUrl, maxLength: 300);
        _min = Ux.Input(Ux.Id("pos-tax-free-set-min"), t.SetMinTotal, decimalInput: true, maxLength: 12);
        _operator = new ComboBox { MinHeight = 48, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(_operator, Ux.Id("pos-tax-free-set-operator"));
        AutomationProperties.SetName(_operator, t.SetOperator);
        // A change of operator rebuilds the sheet, because the settings tab shows different fields
        // for "self", "other" and other operators.
        _operator.SelectionChanged += (_, _) => Rerender();
        _enabled = new CheckBox { Content = t.SetEnabled };
        AutomationProperties.SetAutomationId(_enabled, Ux.Id("pos-tax-free-set-enabled"));
        _minVat = new CheckBox { Content = t.SetMinIncludesVat };
        AutomationProperties.SetAutomationId(_minVat, Ux.Id("pos-tax-free-set-min-vat"));
        // Once something has been tried, edits re-render so the field errors stay current.
        foreach (var text in new[] { _name, _passport, _form })
            text.TextChanged += (_, _) => { if (_touched) Rerender(); };
        foreach (var box in new[] { _passportCountry, _residence })
            box.SelectionChanged += (_, _) => { if (_touched) Rerender(); };

        Content = PosSheet.Frame(t.Title, Ux.Group("pos-tax-free-modal", _body), model.Dismiss,
            "pos-tax-free-sheet", _footer, "pos-tax-free-x", null, true, true);
    }

    /// <summary>
    /// The sheet may be dismissed before any state arrives, or when no action is busy and no
    /// settings save is running.
    /// </summary>
    public bool CanDismiss => _ui is null or { Busy: null, SavingSettings: false };
    public void OnClosed() => _model.Dismiss();

    private void Render(TaxFreeUi ui)
    {
        _ui = ui;
        // When another receipt is shown, the old form number is cleared and _touched is reset.
        // Errors from the previous attempt then don't carry over.
        if (ui.ReceiptId != _receiptId)
        {
            _receiptId = ui.ReceiptId;
            _form.Text = ""; _touched = false;
        }
        // The settings fields are reloaded only for a new settings object, compared by reference.
        // Unsaved edits survive renders caused by other state changes.
        if (_draftBase is null || !ReferenceEquals(_draftBase, ui.Settings)) { _draftBase = ui.Settings; LoadDraft(ui); }
        Rerender();
    }

    private void LoadDraft(TaxFreeUi ui)
    {
        PosTaxFreeTexts t = _model.T; TaxFreeSettings s = ui.Settings;
        _enabled.IsChecked = s.Enabled;
        _operator.Items.Clear();
        // The operator list depends on the country. Each item's Tag holds the operator id that
        // Picked later reads back.
        foreach (string id in PosTaxFree.OperatorsFor(ui.Country))
            _operator.Items.Add(new ComboBoxItem { Content = PosTaxFreeModel.OperatorLabel(t, id, null), Tag = id });
        // If the saved operator is not in the country's list, IndexOf returns -1 and Math.Max
        // makes it 0. The first operator is then preselected.
        _operator.SelectedIndex = Math.Max(0, PosTaxFree.OperatorsFor(ui.Country).ToList().IndexOf(s.Operator));
        _opName.Text = s.OperatorName ?? "";
        _merchant.Text = s.MerchantId ?? "";
        _portal.Text = s.PortalUrl ?? "";
        // The minimum total is formatted invariantly with up to two decimals: 150.50 shows as
        // "150.5" and 100 as "100". A null minimum leaves the field empty.
        _min.Text = s.MinTotal?.ToString("0.##", CultureInfo.InvariantCulture) ?? "";
        _minVat.IsChecked = s.MinIncludesVat;
    }

    /// <summary>A country picker: a placeholder item with an empty tag, then
    /// one item per ISO alpha-2 code.</summary>
    private static ComboBox CountryBox(string testId, string label, PosTaxFreeTexts t,
        IReadOnlyList<(string Code, string Name)> countries)
    {
        var box = new ComboBox { MinHeight = 48, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(box, Ux.Id(testId));
        AutomationProperties.SetName(box, label);
        box.Items.Add(new ComboBoxItem { Content = t.CountryPlaceholder, Tag = "" });
        foreach (var (code, name) in countries) box.Items.Add(new ComboBoxItem { Content = name, Tag = code });
        box.SelectedIndex = 0;
        return box;
    }

    /// <summary>Two-letter region codes with their display names, sorted by
    /// name in the given locale, ignoring case.</summary>
    internal static IReadOnlyList<(string Code, string Name)> Countries(string locale)
    {
        // Many cultures share one region, such as several languages for one country. TryAdd keeps
        // the first display name found per code.
        var names = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
        {
            RegionInfo region;
            // Cultures whose names RegionInfo rejects are skipped rather than failing the whole
            // list.
            try { region = new RegionInfo(culture.Name); }
            catch (ArgumentException) { continue; }
            string code = region.TwoLetterISORegionName;
            // Only codes of two letters are kept, so numeric region codes are dropped.
            if (code.Length == 2 && char.IsLetter(code[0]) && char.IsLetter(code[1]))
                names.TryAdd(code, region.DisplayName);
        }
        CultureInfo cmp;
        // An unknown locale falls back to invariant, case-insensitive ordering by name.
        try { cmp = CultureInfo.GetCultureInfo(locale); } catch (CultureNotFoundException) { cmp = CultureInfo.InvariantCulture; }
        return names.Select(kv => (kv.Key, kv.Value))
            .OrderBy(x => x.Value, StringComparer.Create(cmp, ignoreCase: true)).ToList();
    }

    /// <summary>
    /// Returns "" for the placeholder item, for no selection, or for a Tag that is not a string.
    /// </summary>
    private static string Picked(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Tag as string ?? "";

    private void ChoosePick()
    {
        // The pick text is cleared only when the model accepts it, so a rejected entry stays
        // available for correction.
        if (_model.Pick(_pick.Text)) _pick.Text = "";
    }

    /// <summary>
    /// Country codes come from the pickers, so an unpicked country is passed as "".
    /// </summary>
    private TaxFreeTourist Tourist() => new(_name.Text, _passport.Text, Picked(_passportCountry), Picked(_residence));

    // ── Render ───────────────────────────────────────────────────────────

    /// <summary>Child elements can't move between panels; pull an existing one
    /// (in draft fields that keep their typing) before a rebuild re-adds it.</summary>
    private static void Detach(FrameworkElement el)
    {
        // Each container type releases its child differently. An element with no parent, or with
        // another kind of parent, is left as it is.
        switch (el.Parent)
        {
            case Panel panel: panel.Children.Remove(el); break;
            case Decorator decorator: decorator.Child = null; break;
            case ContentControl content: content.Content = null; break;
        }
    }

    private static UIElement Spaced(UIElement el, double top = 8)
    {
        // Replaces the whole margin with a top gap only, and only for FrameworkElements.
        if (el is FrameworkElement fe) fe.Margin = new Thickness(0, top, 0, 0);
        return el;
    }

    private string Date(string iso)
    {
        // Strings without an offset are read as UTC and then shown as local short date and time.
        // Text that does not parse is shown unchanged.
        if (!DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var at)) return iso;
        return at.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
    }

    private void Rerender()
    {
        if (_ui is not { } ui) return;
        PosTaxFreeTexts t = _model.T;
        // Reusing widgets between renders: reparent them out first.
        foreach (FrameworkElement el in new FrameworkElement[] { _pick, _name, _passport, _form,
            _passportCountry, _residence, _opName, _merchant, _portal, _min, _operator, _enabled, _minVat })
            Detach(el);
        _body.Children.Clear();
        // Close is disabled while any action is busy, in line with CanDismiss.
        _footer.Content = PosSheet.Actions(Ux.Button(t.Close, Ux.Id("pos-tax-free-close"),
            _model.Dismiss, ButtonKind.Quiet, enabled: ui.Busy is null));
        // The tab switch appears only for users who may configure. Any tab value other than
        // "settings" shows the issue tab.
        if (ui.CanConfigure)
            _body.Children.Add(Ux.Segmented(Ux.Id("pos-tax-free-tabs"), t.Title,
                (t.TabIssue, ui.Tab == "issue", () => _model.SetTab("issue")),
                (t.TabSettings, ui.Tab == "settings", () => _model.SetTab("settings"))));
        if (ui.Tab == "settings") RenderSettings(ui, t);
        else RenderIssue(ui, t);
    }

    private void RenderIssue(TaxFreeUi ui, PosTaxFreeTexts t)
    {
        // With tax-free switched off, only a notice is shown. Users with rights also get a button
        // that jumps to settings.
        if (!ui.Settings.Enabled)
        {
            var off = Ux.Column(8, Ux.Caption(ui.CanConfigure ? t.Disabled : t.DisabledNoRights));
            if (ui.CanConfigure) off.Children.Add(Ux.Button(t.OpenSettings,
                Ux.Id("pos-tax-free-open-settings"), () => _model.SetTab("settings")));
            _body.Children.Add(Spaced(Ux.Group("pos-tax-free-disabled", off)));
            return;
        }
        TaxFreeReceipt? r = ui.Receipt;
        // A receipt number of 0 or below is shown as a dash.
        if (r is not null)
            _body.Children.Add(Spaced(Ux.Group("pos-tax-free-receipt",
                Ux.Text($"{PosTaxFreeTexts.Fill(t.ReceiptLine, "number", r.Number > 0 ? r.Number.ToString(CultureInfo.InvariantCulture) : "—")} · {_model.Money(r.Total)} · {Date(r.IssuedAt)}",
                    "Garvora.Text.Body", wrap: true))));
        else _body.Children.Add(Spaced(Ux.Caption(ui.ListLoading ? t.Loading : t.NoReceipt)));

        // The arrow button is enabled only when the pick text is not empty and the receipt list is
        // not loading.
        var pickGo = Ux.Button("→", Ux.Id("pos-tax-free-pick-go"), ChoosePick,
            ButtonKind.Quiet, enabled: _pick.Text.Length > 0 && !ui.ListLoading);
        _body.Children.Add(Spaced(Ux.Labeled(t.PickOther, Ux.Split(_pick, pickGo))));
        _pick.ToolTip = t.PickPlaceholder;

        if (ui.PickError) _body.Children.Add(Danger(Ux.Caption(t.PickNotFound)));
        // Without a receipt or the receipt list, no check can run, so only a possible error banner
        // follows.
        if (r is null || ui.Receipts is null) { RenderError(ui); return; } // no receipt → no invoice
        var check = PosTaxFree.Check(r, ui.Receipts, ui.Settings, ui.Country);
        string kind = PosTaxFree.KindOf(ui.Settings, ui.Country);
        // issued is the mark only while it is issued. A voided mark leaves issued null, but the
        // mark is still shown below.
        var issued = r.Mark is { Issued: true } m ? m : null;

        if (r.Mark is { } mark)
        {
            // Document-kind marks show the document title. Other marks show the operator's label
            // together with the saved operator name.
            string who = mark.Kind == "document" ? t.DocTitleDocument
                : PosTaxFreeModel.OperatorLabel(t, mark.Operator, ui.Settings.OperatorName);
            var markBox = Ux.Column(2,
                Ux.Text(issued is not null ? t.IssuedTitle : t.HistoryVoidedTag, "Garvora.Text.Body", bold: true, wrap: true),
                Ux.Text(PosTaxFreeTexts.Fill(PosTaxFreeTexts.Fill(PosTaxFreeTexts.Fill(t.IssuedLine,
                    "name", who), "number", mark.FormNumber), "date", Date(mark.IssuedAt)), "Garvora.Text.Body", wrap: true),
                Ux.Caption($"{_model.Money(mark.GoodsTotal)} · {t.VatTotal} {_model.Money(mark.VatTotal)} · {mark.PassportCountry}{(mark.PassportLast4 is { } l4 ? " ···" + l4 : "")}"));
            // The void date, plus any reason, is added only to a mark that is not issued and has a
            // void time.
            if (issued is null && mark.VoidedAt is { } voided)
                markBox.Children.Add(Ux.Caption(PosTaxFreeTexts.Fill(t.VoidedLine, "date", Date(voided)) + (mark.VoidReason is { } reason ? " · " + reason : "")));
            // An issued mark gets a success banner, and a voided one an info banner.
            _body.Children.Add(Spaced(
                Ux.Group("pos-tax-free-mark", InBanner(issued is not null ? BannerTone.Success : BannerTone.Info, markBox)), 12));
        }

        // Lines, with the reason any line is excluded.
        var lines = Ux.Column(4, Ux.Split(Ux.Caption(t.ColItem),
            Ux.Caption($"{t.ColQty} · {t.ColVat} · {t.ColTotal}")));
        foreach (TaxFreeLine l in check.Lines)
        {
            // Unknown exclusion codes show no reason, but the line is still dimmed and its VAT
            // cell shows a dash.
            string? why = l.Excluded switch
            {
                "service" => t.ExclService, "excise" => t.ExclExcise,
                "refunded" => t.ExclRefunded, "noVat" => t.ExclNoVat, _ => null };
            var name = Ux.Text(l.Name + (why is null ? "" : " (" + why + ")"), "Garvora.Text.Body", wrap: true);
            // Included lines show their VAT amount, followed by " · 20%" when a rate of 20 is
            // present.
            string vatCell = l.Excluded is null
                ? _model.Money(l.Vat) + (l.VatRatePct is { } pct ? $" · {pct}%" : "")
                : "—";
            var figs = Ux.Text($"{l.Qty.ToString(CultureInfo.InvariantCulture)} · {vatCell} · {_model.Money(l.Total)}", "Garvora.Text.Body");
            var row = Ux.Split(name, figs);
            if (l.Excluded is not null) row.Opacity = 0.55;    // both the name and the figures
            lines.Children.Add(Spaced(row, 4));
        }
        // VAT total and goods total sit in separate groups, so each has its own automation id.
        lines.Children.Add(Spaced(Ux.Split(
            Ux.Text(t.GoodsTotal, "Garvora.Text.Body", bold: true, wrap: true),
            Ux.Row(Ux.Group("pos-tax-free-vat", Ux.Text(_model.Money(check.VatTotal), "Garvora.Text.Body", bold: true)),
                   Ux.Text(" · ", "Garvora.Text.Body"),
                   Ux.Group("pos-tax-free-goods", Ux.Text(_model.Money(check.GoodsTotal), "Garvora.Text.Body", bold: true)))), 6));
        _body.Children.Add(Spaced(Ux.Group("pos-tax-free-lines", lines), 12));

        // The threshold pair holds the amount (Item1) and whether it includes VAT (Item2), which
        // picks the wording. No threshold shows a "none" caption.
        if (check.Threshold is { } thr)
            _body.Children.Add(Spaced(Ux.Group("pos-tax-free-threshold",
                Ux.Caption(PosTaxFreeTexts.Fill(thr.Item2 ? t.ThresholdWithVat : t.ThresholdNoVat, "amount", _model.Money(thr.Item1)))), 4));
        else _body.Children.Add(Spaced(Ux.Group("pos-tax-free-threshold", Ux.Caption(t.ThresholdNone)), 4));
        if (check.Approx) _body.Children.Add(Ux.Banner(t.ApproxNote, BannerTone.Warning));

        // Why the invoice can't be issued, if it can't.
        string? message = check.Block switch
        {
            "not_sale" => t.BlockNotSale,
            "pending" => t.BlockPending,
            "no_lines" => t.BlockNoLines,
            "below_min" => t.BlockBelowMin,
            _ => null,
        };
        // Only the four known block codes produce a warning. Any other value shows no block
        // banner.
        if (message is not null)
            _body.Children.Add(Spaced(Ux.Banner(message, BannerTone.Warning, testId: Ux.Id("pos-tax-free-block")), 8));
        // Per-field problems shown once something's been tried (_touched).
        TaxFreeTourist tourist = Tourist();
        // Validation runs on every render. Err returns text only after _touched is set, and any
        // unrecognised error code maps to the country message.
        var errs = PosTaxFree.Validate(tourist, kind, ui.Country);
        string? Err(string k) => _touched && errs.TryGetValue(k, out var e)
            ? e switch { "name" => t.ErrName, "nameLatin" => t.ErrNameLatin,
                "passport" => t.ErrPassport, "eaeu" => t.ErrEaeu, _ => t.ErrCountry }
            : null;
        // Some countries want the name in Latin letters, as in the passport.
        bool latinName = PosTaxFree.RuleOf(ui.Country)?.LatinName == true;

        // The tourist fields appear when the check passes, and also for an already issued form,
        // since a reprint needs them too.
        if (check.Ok || issued is not null)
        {
            var section = Ux.Column(4, Ux.Text(t.TouristTitle, "Garvora.Text.Body", bold: true, wrap: true),
                Ux.Labeled(t.TouristName, _name));
            if (latinName) section.Children.Add(Ux.Caption(t.TouristNameHintLatin));
            if (Err("name") is { } errName) section.Children.Add(Danger(Ux.Caption(errName)));
            section.Children.Add(Ux.Labeled(t.TouristPassport, _passport));
            if (Err("passport") is { } errPassport) section.Children.Add(Danger(Ux.Caption(errPassport)));
            section.Children.Add(Ux.Labeled(t.PassportCountry, _passportCountry));
            if (Err("passportCountry") is { } errPassportCountry) section.Children.Add(Danger(Ux.Caption(errPassportCountry)));
            section.Children.Add(Ux.Labeled(t.ResidenceCountry, _residence));
            section.Children.Add(Ux.Caption(t.PrivacyNote));
            _body.Children.Add(Spaced(Ux.Group("pos-tax-free-tourist", section), 12));
        }

        // An issued form offers reprint and void instead of the issue actions. Void is disabled
        // while any action is busy, and shows "…" while voiding.
        if (issued is not null)
        {
            _body.Children.Add(Spaced(Ux.Caption(t.ReprintHint), 8));
            _body.Children.Add(Spaced(Ux.Wrap(
                Ux.Button("🖨️ " + t.Reprint, Ux.Id("pos-tax-free-reprint"), () =>
                {
                    _touched = true;
                    // Reprint validates against the kind it was issued with. On errors it only
                    // rebuilds to show them.
                    if (PosTaxFree.Validate(Tourist(), issued.Kind, ui.Country).Count > 0)
                    { Rerender(); return; }
                    // Reprint the ISSUED snapshot — the invoice the tourist really has.
                    var printed = new List<TaxFreeLine>(check.Lines.Where(l => issued.Lines.Contains(l.Idx)));
                    // The reprint uses the issued lines, picked by index from the current check,
                    // together with the totals, kind, form number and date stored at issue time.
                    // It does not use the current figures.
                    _model.Print(r, printed, issued.GoodsTotal, issued.VatTotal, check.Approx,
                        issued.Kind, Tourist(), issued.FormNumber, issued.IssuedAt);
                }),
                Ux.Button(ui.Busy == "void" ? "…" : t.VoidButton,
                    Ux.Id("pos-tax-free-void"), () => VoidAsync(issued), ButtonKind.Danger, enabled: ui.Busy is null)), 4));
        }
        else if (check.Ok && kind == "document")
        {
            // Document kind: issuing directly from the receipt, with no form number field.
            _body.Children.Add(Spaced(Ux.Text(t.DocumentFlow, "Garvora.Text.Body", wrap: true), 8));
            _body.Children.Add(Ux.Caption(t.DocumentLegal));
            _body.Children.Add(Spaced(Ux.Button(ui.Busy == "issue" ? "…" : "🧾 " + t.IssueDocument,
                Ux.Id("pos-tax-free-issue"), Issue, ButtonKind.Primary, enabled: ui.Busy is null), 8));
        }
        else if (check.Ok)
        {
            // Operator flow: print the operator sheet, fill in the operator's form, then record
            // its number here.
            _body.Children.Add(Spaced(Ux.Text(t.OperatorFlow, "Garvora.Text.Body", wrap: true), 8));
            var sheet = Ux.Wrap(Ux.Button($"🖨️ {t.PrintSheet}", Ux.Id("pos-tax-free-print-sheet"), () =>
            {
                _touched = true;
                // Printing requires valid tourist details for the operator kind. It prints the
                // current goods and totals, with no number or date.
                if (PosTaxFree.Validate(Tourist(), "operator", ui.Country).Count > 0)
                { Rerender(); return; }
                _model.Print(r, check.Goods, check.GoodsTotal, check.VatTotal, check.Approx,
                    "operator", Tourist(), number: null, at: null);
            }));
            // The portal button appears only when a portal URL is saved.
            if (ui.Settings.PortalUrl is not null)
                sheet.Children.Add(Ux.Button("↗ " + t.OpenPortal, Ux.Id("pos-tax-free-portal"),
                    _model.OpenPortal, ButtonKind.Quiet));
            _body.Children.Add(Spaced(sheet, 4));
            _body.Children.Add(Spaced(Ux.Labeled(t.FormNumber, _form), 8));
            // The form number hint turns red only after an attempt, and only while FormNumberOk
            // rejects the text.
            _body.Children.Add(_touched && !PosTaxFree.FormNumberOk(_form.Text)
                ? Danger(Ux.Caption(t.FormNumberHint)) : Ux.Caption(t.FormNumberHint));
            _body.Children.Add(Spaced(Ux.Button(ui.Busy == "issue" ? "…" : t.RecordForm,
                Ux.Id("pos-tax-free-record"), Issue, ButtonKind.Primary, enabled: ui.Busy is null), 8));
        }
        RenderError(ui);
    }

    /// <summary>
    /// Appended last, so a model error always appears below the rest of the issue tab.
    /// </summary>
    private void RenderError(TaxFreeUi ui)
    {
        if (ui.Error is { } err) _body.Children.Add(Spaced(Ux.Banner(_model.ErrorText(err),
            BannerTone.Error, testId: Ux.Id("pos-tax-free-error")), 8));
    }

    /// <summary>
    /// Sets _touched and rebuilds first, so field errors show at once. It then passes the tourist
    /// and the raw form number to the model.
    /// </summary>
    private void Issue()
    {
        _touched = true;
        Rerender();
        _model.IssueAsync(Tourist(), _form.Text);
    }

    private async Task VoidAsync(TaxFreeMark issued)
    {
        PosTaxFreeTexts t = _model.T;
        // Voiding takes two steps: a confirmation that names the form number, then a dialog asking
        // for the reason. Cancelling either stops the void.
        bool ok = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = t.Title, PrimaryText = t.VoidButton, SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-tax-free-void-confirm"), SecondaryTestId = Ux.Id("pos-tax-free-void-cancel"),
            Content = Ux.Caption(PosTaxFreeTexts.Fill(t.VoidConfirm, "number", issued.FormNumber)),
        }.TestId("pos-tax-free-void-dialog"));
        if (!ok) return;
        var reason = Ux.Input(Ux.Id("pos-tax-free-void-reason"), t.VoidReason, maxLength: 200);
        bool confirmed = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = t.VoidReason, Content = reason, PrimaryText = t.VoidButton, SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-tax-free-void-reason-ok"), SecondaryTestId = Ux.Id("pos-tax-free-void-reason-cancel"),
        }.TestId("pos-tax-free-void-reason-dialog"));
        if (!confirmed) return;
        // The reason text is passed as typed and may be empty.
        await _model.VoidAsync(reason.Text);
    }

    private void RenderSettings(TaxFreeUi ui, PosTaxFreeTexts t)
    {
        TaxFreeCountryRule? rule = PosTaxFree.RuleOf(ui.Country);
        string? pickedOp = Picked(_operator);
        // The operator comes from the picker. With no picked id, it falls back to the saved
        // operator.
        string op = pickedOp is { Length: > 0 } o ? o : ui.Settings.Operator;
        var settings = Ux.Column(6, _enabled, Ux.Caption(t.SetEnabledHint),
            Ux.Labeled(t.SetOperator, _operator));
        if (op == "self") settings.Children.Add(Ux.Caption(t.SetSelfHint));
        if (op == "other") settings.Children.Add(Ux.Labeled(t.SetOperatorName, _opName));
        // Only a concrete operator needs contract details.
        if (op != "self")
        {
            settings.Children.Add(Ux.Labeled(t.SetMerchantId, _merchant));
            settings.Children.Add(Ux.Labeled(t.SetPortalUrl, _portal));
            settings.Children.Add(Ux.Caption(t.SetPortalUrlHint));
        }
        settings.Children.Add(Ux.Labeled(t.SetMinTotal, _min));
        settings.Children.Add(Ux.Caption(t.SetMinTotalHint));
        settings.Children.Add(_minVat);
        // A verified rule with a minimum shows the country's amount in the receipt currency.
        // Otherwise only the rule's source is named as unverified.
        if (rule is not null)
            settings.Children.Add(Ux.Group("pos-tax-free-country-rule", Ux.Caption(rule is { Verified: true, MinTotal: { } min }
                ? PosTaxFreeTexts.Fill(PosTaxFreeTexts.Fill(t.SetCountryRule, "amount", _model.Money(min, ui.Currency)), "name", rule.Source)
                : PosTaxFreeTexts.Fill(t.SetCountryRuleUnverified, "name", rule.Source))));
        settings.Children.Add(Ux.Caption(t.SetNoApi));
        settings.Children.Add(Ux.Button(ui.SavingSettings ? "…" : t.Save,
            Ux.Id("pos-tax-free-set-save"), () =>
            {
                // A comma is read as a decimal point, so "12,5" saves as 12.5. An empty or
                // unparsable field, such as "1,000.5", saves as no minimum.
                decimal? min = decimal.TryParse(_min.Text.Trim().Replace(',', '.'),
                    System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var m) ? m : null;
                // The with-copy keeps every setting not listed. Empty text fields are saved as
                // empty strings, not null.
                _model.SaveSettingsAsync(ui.Settings with
                {
                    Enabled = _enabled.IsChecked == true, Operator = op,
                    OperatorName = _opName.Text, MerchantId = _merchant.Text,
                    PortalUrl = _portal.Text, MinTotal = min, MinIncludesVat = _minVat.IsChecked == true,
                });
            }, ButtonKind.Primary, enabled: !ui.SavingSettings));
        _body.Children.Add(Spaced(Ux.Group("pos-tax-free-settings", settings), 8));
    }

    private static TextBlock Danger(TextBlock t)
    {
        // A resource reference is used, so the red follows the current theme.
        t.SetResourceReference(TextBlock.ForegroundProperty, "Pos.DangerText");
        return t;
    }

    private static UIElement InBanner(BannerTone tone, UIElement content)
    {
        // Borrows the banner's Border frame, made with placeholder text, and swaps in the given
        // content. If the banner is not a Border, the content is returned without a frame.
        if (Ux.Banner(" ", tone) is not Border frame) return content;
        frame.Child = content; return frame;
    }
}
