/*
 * Runs the staff-meal flow of the order-taking screen and holds small drawing, text and
 * command-context helpers. StaffMealAsync gathers the subtotal, the norm policy, the point's staff
 * and today's meals, and builds a StaffMealForm that re-renders its content hosts in place. It
 * then shows a dialog that the form validates, asks for manager approval when needed, closes the
 * order through the controller, and starts a new ticket on success. NormEditor and TodayBlock
 * build sections inside that dialog, and NormEditor passes a saved norm back to the form through a
 * callback. The remaining members draw QR and linear barcodes as vector geometry, add location
 * facts to command contexts, look up custom buttons and handle timer and text events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Core.Json;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money.Comp;
using DravaTra.OrderLifecycle;
using DravaTra.Service.Appointments;
using DravaTra.Taking.LineStaff;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Draws the code as one frozen vector path on a white canvas that has a two-module margin on
    /// every side, and a Viewbox scales it uniformly to size. If Qr returns null, an empty Border
    /// of the same size is returned so the layout keeps its space.
    /// </summary>
    private static System.Windows.FrameworkElement QrCode(string text, double size, string testId = "pos-qr-pay-img")
    {
        var q = Garvora.Print.Render.Barcodes.Qr(text);
        if (q is null) return new System.Windows.Controls.Border { Width = size, Height = size };
        // Canvas side in modules is the matrix plus two on each side: a 25-module matrix gives a
        // 29×29 canvas with dark cells placed at offsets 2 through 26.
        var module = q.Size + 4;
        var geo = new System.Windows.Media.GeometryGroup { FillRule = System.Windows.Media.FillRule.Nonzero };
        for (var y = 0; y < q.Size; y++)
        {
            for (var x = 0; x < q.Size; x++)
            {
                if (!q[x, y]) continue;
                geo.Children.Add(new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(x + 2, y + 2, 1, 1)));
            }
        }
        geo.Freeze();
        var canvas = new System.Windows.Controls.Canvas
        {
            Width = module,
            Height = module,
            Background = System.Windows.Media.Brushes.White,
        };
        canvas.Children.Add(new System.Windows.Shapes.Path { Data = geo, Fill = System.Windows.Media.Brushes.Black });
        // Aliased edges keep the unit squares crisp after scaling, so neighbouring modules show no
        // blurred seams.
        System.Windows.Media.RenderOptions.SetEdgeMode(canvas, System.Windows.Media.EdgeMode.Aliased);
        var border = new System.Windows.Controls.Border
        {
            Background = System.Windows.Media.Brushes.White,
            Padding = new System.Windows.Thickness(8),
            CornerRadius = new System.Windows.CornerRadius(8),
            Child = new System.Windows.Controls.Viewbox { Width = size, Height = size, Child = canvas, Stretch = System.Windows.Media.Stretch.Uniform },
        };
        return Ux.Group(testId, border, "QR");
    }

    /// <summary>Питание персонала: выбор сотрудника (или гостя) и примечание; при необходимости — подтверждение менеджера, затем закрытие заказа без оплаты.</summary>
    private async Task StaffMealAsync()
    {
        var t = CompTexts;
        // With no location on screen the flow stops without a message. Offline, it shows a flash
        // and stops before any request is made.
        if (_ui.Location is not { } loc) return;
        if (!Session.Network.IsOnline()) { Session.ShowFlash(t.NeedsNetwork); return; }
        // Takes the draft lines when no order is targeted, otherwise the saved lines of that
        // order. A subtotal of zero or less ends the flow silently.
        var subtotal = DravaTra.Money.Comp.PosStaffMeal.Subtotal(_ui.TargetOrder is null ? _ui.Lines : _ui.SavedLines);
        if (subtotal <= 0) return;
        var cur = _ui.Currency;

        // The policy request starts here and is awaited only after the staff list arrives, so the
        // two calls run at the same time.
        var policyTask = Ctl.StaffMealPolicyAsync(loc.Id);
        IReadOnlyList<Garvora.Core.Models.EmployeeEntry> staff;
        // Any staff-loading failure other than cancellation is logged and treated as an empty
        // list, so the dialog still opens. Cancellation propagates.
        try { staff = DravaTra.Money.Comp.PosStaffMeal.Staff(await Session.Staff.EmployeesAsync(Session.Life), loc.Id); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("staff-meal", $"сотрудники точки", ex); staff = System.Array.Empty<Garvora.Core.Models.EmployeeEntry>();
        }
        var policy = await policyTask;
        var day = Ctl.StaffMealsToday();
        var manager = LifecycleManager;
        var perm = Session.Operator.Value.Permissions;

        // The operator's sub is preferred over the signed-in user's. The staff match trims only
        // the employee side before comparing.
        var meSub = Session.Operator.Value.Operator?.Sub ?? Session.Me.Value?.Sub;
        var meName = DravaTra.Money.Comp.PosStaffMeal.MeName(
            Session.Operator.Value.Operator?.Name,
            staff.FirstOrDefault(e => e.Employee.Trim() == meSub)?.Name ?? Session.Me.Value?.Name);

        // Состояние диалога (подписи перестраиваются на месте).
        ContentControl Host() => new() { IsTabStop = false, Focusable = false };
        // Every host is an empty slot that the form fills again on each Render. The kind starts as
        // "staff".
        var f = new StaffMealForm
        {
            view = this, t = t, staff = staff, day = day, policy = policy, subtotal = subtotal, cur = cur, manager = manager,
            meSub = meSub, meName = meName, kind = "staff", kindHost = Host(), staffHost = Host(), usageHost = Host(),
            errorHost = Host(), meHost = Host(), staffListHost = Host(),
            search = Ux.Input(Ux.Id("pos-staff-meal-search"), t.StaffSearch, "", maxLength: 60),
            note = Ux.Input(Ux.Id("pos-staff-meal-note"), t.NoteLabel, "", maxLength: 200),
        };
        f.search.TextChanged += f.OnSearchChanged;
        f.note.TextChanged += f.OnNoteChanged;

        var intro = Ux.Caption(t.Intro);
        intro.TextWrapping = System.Windows.TextWrapping.Wrap;
        var menuValue = Ux.Text(DravaTra.Money.Comp.PosCompTexts.Fill(t.MenuValue, "sum", Ux.Price(subtotal, cur)), "Garvora.Text.Body", null, true, true);
        var noteOnSite = Ux.Caption(t.NormOnSite);
        noteOnSite.TextWrapping = System.Windows.TextWrapping.Wrap;

        var body = Ux.Column(8, intro, f.kindHost, f.staffHost,
            Ux.Labeled(t.NoteLabel, f.note), Ux.Group("pos-staff-meal-menu-value", menuValue), f.usageHost, f.errorHost,
            TodayBlock(t, day, cur, id => ResolveStaffName(staff, id)));
        // Норму правит только менеджер, и только если контроллер может её сохранить.
        if (manager && Ctl.CanSaveStaffMealPolicy) body.Children.Add(NormEditor(t, loc.Id, f.Policy, f.SetPolicy));
        body.Children.Add(noteOnSite);
        // Rendered once before the dialog is built, so the hosts have content when it first shows.
        f.Render();
        var dlg = f.dlg = new GarvoraDialog
        {
            Title = $"🍱 {t.Title}",
            Content = new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 640 },
            PrimaryText = t.Confirm, SecondaryText = t.Cancel,
            PrimaryTestId = Ux.Id("pos-staff-meal-confirm"), SecondaryTestId = Ux.Id("pos-staff-meal-cancel"),
        };
        // Returning false keeps the dialog open and shows the errors.
        dlg.BeforePrimary = f.Validate;
        // Cancelling the dialog returns here and leaves the order untouched.
        if (!await GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-staff-meal-modal"))) return;

        var draft = f.Draft();
        var kind = f.kind;
        // Any kind other than "guest" uses the staff reason label.
        var reasonLabel = kind == "guest" ? t.ReasonGuest : t.ReasonStaff;
        DravaTra.Money.ReceiptApproval? by = null;
        // Approval is requested only when the draft, the manager flag and the permissions call for
        // it. A null approval stops the flow before the order is closed.
        if (DravaTra.Money.Comp.PosStaffMeal.NeedsApproval(draft, manager, perm))
        {
            by = DravaTra.Host.TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(
                DravaTra.Money.ApprovalKind.OtherMeal, DravaTra.Money.Comp.PosStaffMeal.Detail(draft, reasonLabel)));
            if (by is null) return;   // подтверждение не получено
        }

        // The approval is null when none was needed.
        var r = await Ctl.CloseAsStaffMealAsync(draft, reasonLabel, by);
        CompFlash(r, t.Done);
        // A new ticket starts only after a successful close. On failure the current order stays
        // open.
        if (r.Ok) _taking.NewTicket();
    }

    /// <summary>Редактор суточной нормы питания персонала точки: число раз и сумма в день, сохраняются на сервере.</summary>
    private System.Windows.UIElement NormEditor(DravaTra.Money.Comp.PosCompTexts t, string locationId,
        Func<StaffMealPolicy> current, Action<StaffMealPolicy> applied)
    {
        // The policy is read once when the editor is built. A zero count or amount shows as an
        // empty field.
        var seed = current();
        var count = Ux.Input(Ux.Id("pos-staff-meal-norm-count"), t.NormCountLabel,
            seed.PerDayCount > 0 ? $"{seed.PerDayCount}" : "", true, false, 2);
        var amount = Ux.Input(Ux.Id("pos-staff-meal-norm-amount"), t.NormAmountLabel,
            seed.PerDayAmount > 0 ? seed.PerDayAmount.ToString(CultureInfo.InvariantCulture) : "", false, true, 10);
        var status = new ContentControl { IsTabStop = false, Focusable = false };
        // Declared before assignment so the click handler can refer to its own button.
        Button? save = null;
        save = Ux.Button(t.NormSave, Ux.Id("pos-staff-meal-norm-save"), async () =>
        {
            // The button stays disabled while the save is awaited, which blocks repeated clicks,
            // and it is re-enabled once the call returns.
            save!.IsEnabled = false;
            status.Content = null;
            var next = DravaTra.Money.Comp.PosStaffMeal.ParseNorm(count.Text, amount.Text);
            var r = await Ctl.SaveStaffMealPolicyAsync(locationId, next);
            save.IsEnabled = true;
            if (r.Ok)
            {
                // The fields are rewritten from the parsed norm so they show what was saved.
                // applied then hands the same norm to the form, so later validation uses it.
                count.Text = next.PerDayCount > 0 ? $"{next.PerDayCount}" : "";
                amount.Text = next.PerDayAmount > 0 ? next.PerDayAmount.ToString(CultureInfo.InvariantCulture) : "";
                status.Content = Ux.Caption(t.NormSaved);
                applied(next);
            }
            else
            {
                // Shows the network message for NeedsNetwork. Otherwise it shows the generic
                // error, with the detail in parentheses when one is present.
                status.Content = Toned(Ux.Caption(r.Outcome == CompOutcome.NeedsNetwork ? t.NeedsNetwork
                    : string.IsNullOrEmpty(r.Detail) ? t.NormSaveError : $"{t.NormSaveError} ({r.Detail})"), "Pos.DangerText");
            }
        });
        var row = new WrapPanel();
        // Both inputs get the same minimum width and trailing margin so they wrap evenly in the
        // panel.
        foreach (var (label, entry) in new[] { (t.NormCountLabel, count), (t.NormAmountLabel, amount) })
        {
            entry.MinWidth = 110;
            var labeled = Ux.Labeled(label, entry);
            labeled.Margin = new System.Windows.Thickness(0, 0, 12, 4);
            row.Children.Add(labeled);
        }
        // Bottom alignment lines the button up with the input boxes rather than with their labels.
        save.VerticalAlignment = VerticalAlignment.Bottom;
        save.Margin = new System.Windows.Thickness(0, 0, 0, 6);
        row.Children.Add(save);
        return Ux.Group("pos-staff-meal-norm",
            Ux.Column(4, Ux.Text(t.NormTitle, "Garvora.Text.Body", null, true, true), row, status));
    }

    /// <summary>Питание персонала за сегодня: итог и разбивка по сотрудникам (не более 12 строк).</summary>
    private static System.Windows.UIElement TodayBlock(DravaTra.Money.Comp.PosCompTexts t, IReadOnlyList<DravaTra.Money.Comp.StaffMealEntry> day, string cur, Func<string, string> nameOf)
    {
        // The guest row label and the name resolver are passed in so guest meals and staff meals
        // are named in the summary.
        var summary = DravaTra.Money.Comp.PosStaffMeal.DaySummary(day, t.GuestRow, nameOf);
        var col = Ux.Column(4, Ux.Section(t.TodayTitle));
        if (summary.Count == 0) col.Children.Add(Ux.Caption(t.TodayEmpty));
        else
        {
            // Fills "n" first, then "sum". For example, three meals with an amount of 450 become
            // the total line with the count and the formatted price.
            col.Children.Add(Ux.Text(DravaTra.Money.Comp.PosCompTexts.Fill(DravaTra.Money.Comp.PosCompTexts.Fill(t.TodayTotal, "n", summary.Count.ToString(CultureInfo.CurrentCulture)), "sum", Ux.Price(summary.Amount, cur)), "Garvora.Text.Body", null, false, true));
            // Only the first 12 staff rows are shown, and the rest are left out.
            foreach (var row in summary.ByStaff.Take(12)) col.Children.Add(Ux.Caption($"{row.Name} · {row.Count.ToString(CultureInfo.CurrentCulture)} · {Ux.Price(row.Amount, cur)}"));
        }
        return Ux.Group("pos-staff-meal-today", col);
    }

    private static readonly TimeSpan FoliosTtl = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan KitchenTtl = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Keyed weakly by session, so an entry does not keep its session alive.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<PosSession, DravaTra.ManagerAssist.ManagerAssistClient> AssistClients = new();
    private static readonly TimeSpan CreditTtl = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan PrintQueuePoll = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Maps a design list key to the view names allowed for it, compared ordinally.
    /// </summary>
    internal static readonly System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyCollection<string>> DesignListViews =
        new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IReadOnlyCollection<string>>(System.StringComparer.Ordinal)
        {
            ["ticketLines"] = ["list"],
        };
    private static readonly TimeSpan KitchenPausePoll = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan LastCallerPoll = TimeSpan.FromSeconds(15);
    private static readonly IReadOnlySet<string> FitKeep = new HashSet<string>(StringComparer.Ordinal) { "fastCheckout" };

    /// <summary>
    /// WPF uses the first family in the list that is installed.
    /// </summary>
    private static readonly FontFamily GlyphFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");

    /// <summary>
    /// One shared client with an eight-second timeout for each request.
    /// </summary>
    private static readonly HttpClient GeoHttp = new() { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Shared empty dictionaries used as ready-made empty values.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NoVariants = new Dictionary<string, string>();
    private static readonly IReadOnlyDictionary<string, double> EmptySeen = new Dictionary<string, double>();
    private static readonly TimeSpan QrProvidersTtl = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Font size is floored at 6. Mono text uses Consolas, and everything else uses Arial, centred
    /// and wrapped.
    /// </summary>
    internal static TextBlock PaperText(string text, double size, bool bold, Brush color, bool mono = false)
        => new TextBlock
        {
            Text = text,
            FontSize = Math.Max(6, size),
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            Foreground = color,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Center,
            FontFamily = mono ? new FontFamily("Consolas") : new FontFamily("Arial"),
        };

    /// <summary>
    /// Each dark module is a 1×40 bar, and Fill stretches the drawing to 9·k high and
    /// bc.Width·0.33·k wide, capped at 300. For example, width 95 with k 4 gives about 125 px by 36
    /// px. The text line is added below only when hri is not null.
    /// </summary>
    internal static UIElement LinearBarcode(Garvora.Print.Render.LinearCode bc, string? hri, double k, double hriMm)
    {
        var geo = new GeometryGroup();
        for (var i = 0; i < bc.Modules.Length; i++)
        {
            if (bc.Modules[i]) geo.Children.Add(new RectangleGeometry(new Rect(i, 0, 1, 40)));
        }
        var image = new Image
        {
            Source = new DrawingImage(new GeometryDrawing(Brushes.Black, null, geo)),
            Stretch = Stretch.Fill,
            Height = 9 * k,
            MaxWidth = 300,
            Width = Math.Min(300, bc.Width * 0.33 * k),
            Margin = new Thickness(0, 0.4 * k, 0, 0),
        };
        var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        panel.Children.Add(image);
        if (hri != null) panel.Children.Add(PaperText(hri, hriMm * k, false, Brushes.Black, true));
        return panel;
    }

    /// <summary>
    /// No margin is added here, unlike QrCode, so the drawing covers only the dark cells and is
    /// stretched to a sizePx square.
    /// </summary>
    internal static UIElement QrImage(Garvora.Print.Render.QrMatrix q, double sizePx)
    {
        var geo = new GeometryGroup();
        for (var y = 0; y < q.Size; y++)
        {
            for (var x = 0; x < q.Size; x++)
            {
                if (q[x, y]) geo.Children.Add(new RectangleGeometry(new Rect(x, y, 1, 1)));
            }
        }
        return new Image
        {
            Source = new DrawingImage(new GeometryDrawing(Brushes.Black, null, geo)),
            Width = sizePx,
            Height = sizePx,
            Stretch = Stretch.Fill,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0),
        };
    }

    /// <summary>
    /// The label is prefixed with a checked or unchecked box to match the state.
    /// </summary>
    internal static UIElement CheckChip(string label, bool on, string automationId, Action flip)
        => Ux.Chip((on ? "☑ " : "☐ ") + label, on, automationId, flip);

    /// <summary>
    /// Substitutes the a placeholder first, then the b placeholder in that result.
    /// </summary>
    internal static string FillTwo(string s, string a, string av, string b, string bv)
        => PosLineStaffTexts.Fill(PosLineStaffTexts.Fill(s, a, av), b, bv);

    internal static string CountText(int n) => n.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Uses the screen's location, falling back to the session's. With neither, a null business
    /// type is passed on.
    /// </summary>
    private DravaTra.Catalog.PosCommandContext WithPickupPointFact(DravaTra.Catalog.PosCommandContext c)
        => c.With("parcel.pickupPoint", DravaTra.Service.Parcels.PosParcelHandover.IsPickupPoint((_ui.Location ?? Session.CurrentLocation)?.BusinessType));

    /// <summary>
    /// Only children whose margin is all zero get an 8-unit bottom margin, so explicit margins are
    /// kept.
    /// </summary>
    internal static void SpaceChildren(Panel p)
    {
        foreach (var child in p.Children)
        {
            if (child is FrameworkElement fe && fe.Margin == default(Thickness))
                fe.Margin = new Thickness(0, 0, 0, 8);
        }
    }

    internal static void ShowBanner(ContentControl box, string text, BannerTone tone, string testId)
        => box.Content = Ux.Banner(text, tone, testId);

    /// <summary>
    /// Uses the same location fallback as the pickup-point fact.
    /// </summary>
    private PosCommandContext WithSchoolFact(PosCommandContext c)
        => c.With("school.education", DravaTra.Service.School.PosSchoolPay.IsSchool((_ui.Location ?? Session.CurrentLocation)?.BusinessType));

    private TimeZoneInfo CurrentPointZone() => PointZone;

    private bool NeedsClockPin() => ClockPinRequired;

    /// <summary>
    /// Deferring through the dispatcher runs the render after the current UI work has finished.
    /// </summary>
    private void QueueRenderLater()
        => Dispatcher.BeginInvoke(new Action(() => QueueRender()));

    /// <summary>
    /// Adds both the vertical fact and whether an appointment visit is attached.
    /// </summary>
    private PosCommandContext WithAppointmentFacts(PosCommandContext c)
        => c.With("appt.vertical", PosAppointmentCheckout.IsAppointmentVertical((_ui.Location ?? Session.CurrentLocation)?.BusinessType))
            .With("appt.visit", Ctl.AppointmentVisit is not null);

    /// <summary>
    /// Returns null when the id is not a custom button id, when no design is loaded or when the
    /// design has no action for it.
    /// </summary>
    private string? CustomButtonLabel(string id)
    {
        if (!DravaTra.Design.Model.PosCustomButtons.IsId(id)) return null;
        var design = DesignNow;
        if (design == null) return null;
        return design.Actions.GetValueOrDefault(id)?.Label;
    }

    /// <summary>
    /// Only an existing, disabled action yields the unavailable text. A missing action yields null.
    /// </summary>
    private string? CustomButtonUnavailable(string id)
    {
        if (DravaTra.Design.Model.PosCustomButtons.IsId(id))
        {
            var action = DesignNow?.Actions.GetValueOrDefault(id);
            if (action is not null && !action.Enabled) return Tpl.Unavailable;
        }
        return null;
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e) => OnSearchInput();

    /// <summary>
    /// The price date is refreshed on every tick, but the screen re-renders only when the menu has
    /// schedules.
    /// </summary>
    private void OnPriceDateTick(object? sender, EventArgs e)
    {
        Ctl.RefreshPriceDate();
        if (DravaTra.Host.TakingScreen.HasMenuSchedules(_ui)) QueueRender();
    }

    /// <summary>
    /// One-shot debounce: the timer is stopped, then the latest search text is applied.
    /// </summary>
    private void OnSearchTimerTick(object? sender, EventArgs e)
    {
        _searchTimer.Stop();
        ApplyQuery(_search.Text);
    }

    private void OnOrderNotesChanged(object sender, TextChangedEventArgs e)
    {
        // Skipped while the code itself is syncing the notes box, so its own changes are not sent
        // back. Empty text is stored as null.
        if (_syncingNotes) return;
        Ctl.SetOrderNotes(_orderNotes.Text.Length > 0 ? _orderNotes.Text : null);
    }

    /// <summary>
    /// When the undo window expires, the pending undo is dropped and the ticket is redrawn without
    /// it.
    /// </summary>
    private void OnUndoTimerTick(object? sender, EventArgs e)
    {
        _undoTimer.Stop();
        _undo = null;
        RenderTicket();
    }
}
