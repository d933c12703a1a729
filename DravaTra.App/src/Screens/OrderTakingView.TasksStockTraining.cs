/*
 * Builds several order-screen commands and two status widgets: the shift-tasks chip, SKU change,
 * stock reserve, stock tools, tax-free, training mode, visit booking and waitlist. Each command is
 * a PosCommandHandler made from delegates that add context facts, give a label for an id, run an
 * id (false when the id is not this handler's), and optionally give a hint text. The shift-tasks
 * flow and the tax-free model are created on first use and cached in fields. Change events from
 * shift tasks, training and the waitlist are posted to the Dispatcher and end in QueueRender. The
 * last shown counts are kept so unchanged counts skip the redraw. Training on/off is serialized by
 * _trainingBusy and always runs confirm, then approval, then the recorded state change.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.DaySummary;
using DravaTra.Hall.Waitlist;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.TaxFree;
using DravaTra.Service.Parcels;
using DravaTra.Service.StockReserve;
using DravaTra.Service.StockTools;
using DravaTra.Service.Training;
using DravaTra.ShiftTasks;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    PosShiftTasksFlow ShiftTasksFlow
    {
        get
        {
            if (_shiftTasks is not null)
            {
                return _shiftTasks;
            }
            _shiftTasks = new PosShiftTasksFlow(
                new PosShiftTasksClient(MoneyApi.Of(Session.StaffApi)),
                Session.CloudReachable);
            // Changed is hooked only here, when the flow is first created, so there is one
            // subscription for the view's life. The handler is posted to the Dispatcher so the
            // count check and render run on the UI thread.
            _shiftTasks.Changed += () => Dispatcher.BeginInvoke(OnShiftTasksChanged);
            return _shiftTasks;
        }
    }

    /// <summary>할 일을 불러왔을 때 — 번호가 달라질 때만 새로 그린다.</summary>
    void OnShiftTasksChanged()
    {
        // A redraw is skipped only when the chip already shows the current count. For example, the
        // chip drew 3 and a load still yields 3, so nothing is rendered. A null _shiftTasksShown
        // (chip hidden or not yet drawn) always renders.
        if (_shiftTasks is { } flow && _shiftTasksShown is { } shown && ShiftTasksOpenCount(flow) == shown)
        {
            return;
        }
        QueueRender();
    }

    /// <summary>이 포인트에 아직 확인되지 않은 일.</summary>
    int ShiftTasksOpenCount(PosShiftTasksFlow flow)
    {
        var zone = PointZone;
        // Today is taken in the point's time zone, not the machine's. For example, 23:30 UTC in a
        // +09:00 zone counts as 08:30 on the next calendar day.
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, zone).DateTime);
        return DravaTra.ShiftTasks.PosShiftTasks.OpenCount(flow.Ui.Board, today, zone);
    }

    /// <summary>할 일 칩 — 칩을 보이는 화면이고 지점이 있을 때만.</summary>
    UIElement? ShiftTasksChip()
    {
        // Cleared first so that when the chip is not drawn, OnShiftTasksChanged does not compare
        // against a stale count and suppress renders.
        _shiftTasksShown = null;
        // The location comes from the view state and falls back to the session's current location.
        // With neither, there is no chip.
        if (!DravaTra.ShiftTasks.PosShiftTasks.ChipShown(_ui.View)
            || (_ui.Location?.Id ?? Session.CurrentLocation?.Id) is not { } locationId)
        {
            return null;
        }
        var flow = ShiftTasksFlow;
        if (flow.Due(locationId))
        {
            // Not awaited. The chip is drawn from the board as it is now, and later Changed events
            // redraw it if the count moves.
            flow.LoadAsync(locationId);
        }
        var zone = PointZone;
        var open = ShiftTasksOpenCount(flow);
        // Remembers the count the chip is about to show; OnShiftTasksChanged compares against this
        // value.
        _shiftTasksShown = open;
        // The count suffix is added only when positive and is formatted in the current culture.
        // The second argument is true exactly when open tasks exist.
        return Ux.Chip("📋 " + TasksTexts.Chip + (open > 0 ? " · " + open.ToString(System.Globalization.CultureInfo.CurrentCulture) : ""),
            open > 0, Ux.Id("pos-chip-shift-tasks"),
            () => ShiftTasksView.Open(_shell, flow, TasksTexts, locationId, zone, OpenTasksOnSite));
    }

    /// <summary>
    /// 웹 할 일 화면을 브라우저로 연다.
    /// </summary>
    void OpenTasksOnSite()
    {
        // Trailing slashes on the admin base are trimmed so the joined path never has "//". For
        // example, a base ending in "/" with locale "ko" yields base + "/ko/tasks/".
        var url = Session.Auth.Sessions.Brand.AdminWebBase.TrimEnd('/') + "/" + Session.Locale + "/tasks/";
        try
        {
            // UseShellExecute hands the URL to the system's default handler. The returned Process
            // is disposed at once because only the launch matters. Only the three listed exception
            // types become a flash message showing the URL; others propagate.
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception
                                          or InvalidOperationException
                                          or PlatformNotSupportedException)
        {
            Session.ShowFlash(PosShiftTasksTexts.Fill(TasksTexts.OpenSiteFailed, "url", url));
        }
    }

    /// <summary>SKU 고르기 글.</summary>
    PosSkuPickTexts SkuTexts => PosSkuPickTexts.ForLocale(Session.Locale);

    /// <summary>
    /// 선택 줄 SKU 명령.
    /// </summary>
    PosCommandHandler SkuCommands() => new(
        context => context
            .With("sku.screen", true)
            .With("sku.target", SelectedLine() is not null)
            .With("sku.matrix", SelectedLine() is { } skuLine && Ctl.HasSkuMatrix(skuLine.ItemId))
            .With("sku.editable", SelectedLine() is { } skuEditLine && Ctl.SkuLineEditable(skuEditLine)),
        id => id == "skuPick" ? "🎨 " + SkuTexts.Command : null,
        id =>
        {
            // False tells the caller this handler does not own the id.
            if (id != "skuPick")
            {
                return false;
            }
            CloseTicketSheet();
            // Fire-and-forget after closing the ticket sheet. SkuPickAsync reports its own
            // failures through flash messages.
            _ = SkuPickAsync();
            return true;
        },
        id => id == "skuPick"
            ? PosSkuPickCommands.WhyOff(CommandContext()) switch
            {
                PosSkuPickCommands.Why.ItemGone => SkuTexts.CommandNoMatrix,
                PosSkuPickCommands.Why.LineLocked => SkuTexts.CommandLocked,
                _ => null
            }
            : null);

    /// <summary>
    /// 줄 SKU 바꾸기.
    /// </summary>
    async Task SkuPickAsync()
    {
        var t = SkuTexts;
        // Editability is checked again at run time, since the selection can change after the
        // command context was built.
        if (SelectedLine() is not { } line || !Ctl.SkuLineEditable(line))
        {
            Session.ShowFlash(t.LineNotEditable);
            return;
        }
        // A null result is treated as a failed load and ends with a flash.
        var data = await Ctl.SkuPickDataAsync(line.ItemId, Session.Life);
        if (data is null)
        {
            Session.ShowFlash(t.LoadFailed);
            return;
        }
        // The picker gets a callback that applies a chosen SKU to the line. It returns null on
        // success or a localized failure text from SerialCaptureView. A null choice means no
        // change is reported.
        var choice = await SkuPickView.ShowAsync(this, data, line.VariantId, _ui.Currency, t, Ctl,
            async c =>
            {
                var result = await Ctl.ChangeLineSkuAsync(line.LineId, c, Session.Life);
                return result.Ok ? null : SerialCaptureView.FailText(result, Session.Locale);
            });
        if (choice is not null)
        {
            // The flash names the item, adding the SKU label when it is non-empty, e.g. "Shirt"
            // plus label "Blue" gives "Shirt · Blue".
            Session.ShowFlash(PosSkuPickTexts.Fill(t.Changed, "name",
                string.IsNullOrEmpty(choice.Label) ? data.Name : data.Name + " · " + choice.Label));
        }
    }

    /// <summary>망재고·재고 예약 글.</summary>
    PosStockReserveTexts ReserveT => PosStockReserveTexts.ForLocale(Session.Locale);

    /// <summary>
    /// 재고를 볼 줄 — 수량이 0보다 큰 선택 줄.
    /// </summary>
    TicketLine? ReserveLine() => SelectedLine() is { Quantity: > 0 } line ? line : null;

    /// <summary>
    /// 망재고·재고 예약 명령 — 선택 줄이 있으면 그 줄로 재고 창을 연다. 망재고는 선택 줄이 있어야 한다.
    /// </summary>
    PosCommandHandler StockReserveCommands() => new(
        context => context
            .With("stockReserve.on", true)
            .With("stockReserve.selectedLine", ReserveLine() is not null),
        id => id switch
        {
            "networkStock" => "📍 " + ReserveT.CmdNetwork,
            "stockReserve" => "🔖 " + ReserveT.CmdReserve,
            _ => null
        },
        id =>
        {
            if (id is not ("networkStock" or "stockReserve"))
            {
                return false;
            }
            var line = ReserveLine();
            // Network stock without a usable line is claimed as handled but opens nothing. The
            // hint delegate below shows HintNoLine for this case.
            if (id == "networkStock" && line is null)
            {
                return true;
            }
            CloseTicketSheet();
            // With no line the window opens on the list tab; with a line it opens on the stock tab
            // for that line.
            StockReserveView.Open(_shell, line,
                line is null ? StockReserveView.Tab.List : StockReserveView.Tab.Stock);
            return true;
        },
        id => id == "networkStock" && ReserveLine() is null ? ReserveT.HintNoLine : null);

    /// <summary>재고 도구 글.</summary>
    PosStockToolsTexts StockTexts => PosStockToolsTexts.ForLocale(Session.Locale);

    /// <summary>
    /// 재고 도구 — 관리 웹의 재고 화면을 브라우저로 연다.
    /// </summary>
    PosCommandHandler StockToolsCommands() => new(
        context => context.With("stockTools.on", true),
        id => id == "stockTools" ? "🏬 " + StockTexts.Stock : null,
        id =>
        {
            if (id != "stockTools")
            {
                return false;
            }
            CloseTicketSheet();
            // 브라우저를 열지 못하면 실패를 알린다.
            if (!OpenInBrowser(PosStockTools.Url(Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale)))
            {
                Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(
                    PosStockTools.Url(Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale)));
            }
            return true;
        },
        id => id == "stockTools" ? StockTexts.NewTab : null);

    /// <summary>면세 전표 모델 — 처음 쓸 때 만들고 셸에 붙인다.</summary>
    PosTaxFreeModel TaxFree
    {
        get
        {
            // The model is created and attached to the shell once; later reads return the cached
            // instance. OpenInBrowser is the model's way to open pages.
            if (_taxFree is not null)
            {
                return _taxFree;
            }
            _taxFree = new PosTaxFreeModel(Session, OpenInBrowser);
            TaxFreeView.Attach(_shell, _taxFree);
            return _taxFree;
        }
    }

    /// <summary>
    /// 면세 전표 명령 — 지점이 있을 때만 쓸 수 있다.
    /// </summary>
    PosCommandHandler TaxFreeCommands() => new(
        context => context.With("taxFree.available", (_ui.Location ?? Session.CurrentLocation) is not null),
        id => id == "taxFree" ? "🧾 " + PosTaxFreeTexts.ForLocale(Session.Locale).Command : null,
        id =>
        {
            if (id != "taxFree")
            {
                return false;
            }
            CloseTicketSheet();
            // Not awaited. Hall-admin capability is passed in at the time of the command.
            _ = TaxFree.OpenAsync(Session.CanHallAdmin);
            return true;
        },
        id => id == "taxFree" ? PosTaxFreeTexts.ForLocale(Session.Locale).CommandHint : null);

    /// <summary>
    /// 연습모드 글.
    /// </summary>
    PosTrainingTexts TrainingTexts => PosTrainingTexts.ForLocale(Session.Locale);

    /// <summary>
    /// One static training instance is shared by every view, which is why each use rebinds it to
    /// the current account and point.
    /// </summary>
    static PosTrainingMode Training => PosTrainingMode.Current;

    PosCommandHandler TrainingCommands() => new(
        context =>
        {
            // Binding runs whenever the context is built, so the labels and hint below read
            // training state for the current account and point.
            BindTraining();
            return context.With("training.on", true);
        },
        id => id == "trainingToggle" ? "🎓 " + (Training.Active ? TrainingTexts.CommandOn : TrainingTexts.Command) : null,
        id =>
        {
            if (id != "trainingToggle")
            {
                return false;
            }
            CloseTicketSheet();
            _ = ToggleTrainingAsync();
            return true;
        },
        id => id == "trainingToggle"
            ? (Training.Active ? null : TrainingTexts.CommandHint) : null);

    /// <summary>
    /// 연습모드를 이 계정·지점에 붙이고, 상태가 바뀌면 다시 그린다.
    /// </summary>
    void BindTraining()
    {
        void Repaint() => Dispatcher.BeginInvoke(() => QueueRender());
        // Subscribes once per view. The same delegate instance is stored in _trainingChanged and
        // subscribed, so the Unloaded handler removes exactly that one.
        if (_trainingChanged is null)
        {
            // 정적 상태가 닫힌 화면을 붙잡지 않도록 내릴 때 구독을 푼다.
            Training.Changed += _trainingChanged = Repaint;
            Unloaded += (_, _) => Training.Changed -= _trainingChanged;
        }
        // Rebinding happens on every call, and the location id may be null when no location is
        // known.
        Training.Bind(Session.AccountDataDir(), (_ui.Location ?? Session.CurrentLocation)?.Id);
    }

    /// <summary>
    /// 연습모드 켜기·끄기 승인 — 관리자 역할이거나 승인 권한이 있으면 지금 로그인이 승인자이고,
    /// 아니면 승인을 요청한다.
    /// </summary>
    async Task<(bool ok, PosTrainingBy? by, DravaTra.Money.ReceiptApproval? approval)> TrainingApproveAsync(string detail)
    {
        var o = Session.Operator.Value;
        var me = Session.Me.Value;
        // Operator fields win when non-empty; otherwise the logged-in user's role, sub and name
        // are used.
        var role = o.Operator?.Role is { Length: > 0 } operatorRole ? operatorRole : me?.Role;
        // A manager role or CanApprove makes the current login the approver with no prompt. The
        // approver is null when both sub and name are empty, and no approval record is returned.
        if (DaySummaryCalc.IsManagerRole(role) || o.Permissions?.CanApprove == true)
        {
            var sub = o.Operator?.Sub is { Length: > 0 } operatorSub ? operatorSub : me?.Sub;
            var name = o.Operator?.Name is { Length: > 0 } operatorName ? operatorName : me?.Name;
            return (true, string.IsNullOrEmpty(sub) && string.IsNullOrEmpty(name)
                ? null
                : new PosTrainingBy(sub, string.IsNullOrEmpty(name) ? null : name), null);
        }
        // Otherwise an admin approval is requested with the detail text. A null result means
        // refused, giving (false, null, null). Otherwise the approver comes from the approval,
        // which is also returned for recording.
        var approval = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Admin, detail);
        return approval is null
            ? (false, null, null)
            : (true, new PosTrainingBy(approval.BySub, approval.ByName), approval);
    }

    /// <summary>연습모드 켜기/끄기 확인 창.</summary>
    async Task<bool> TrainingConfirmAsync(string title, string body, string ok,
        string testId, string okId, string cancelId) =>
        await GarvoraDialogs.ShowAsync(this,
            new GarvoraDialog
            {
                Title = title,
                Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
                PrimaryText = ok,
                SecondaryText = PosAppStrings.PosCancel,
                PrimaryTestId = Ux.Id(okId),
                SecondaryTestId = Ux.Id(cancelId),
            }.TestId(testId));

    /// <summary>
    /// 연습모드를 켜거나 끈다 — 확인과 승인을 받고 기록을 남기며, 끌 때는 연습 요약을 보여 준다.
    /// </summary>
    async Task ToggleTrainingAsync()
    {
        // Exits silently with no location or while a toggle runs. _trainingBusy is set before the
        // first await and cleared in finally, so repeat taps during dialogs are ignored.
        if ((_ui.Location ?? Session.CurrentLocation) is not { } location || _trainingBusy)
        {
            return;
        }
        BindTraining();
        var t = TrainingTexts;
        _trainingBusy = true;
        // Payment state is read once, before any dialog, and used for both the enable blocker and
        // the disable guard.
        var paying = _shell.Checkout?.IsPaying == true;
        try
        {
            // No state means training is off, so this branch enables it.
            if (Training.State is not { } state)
            {
                // The blocker looks at payment in progress, a target order and existing ticket
                // lines. Any result other than OK shows its reason and stops.
                var block = PosTrainingRules.Blocker(paying, _ui.TargetOrder is not null, _ui.Lines.Count > 0);
                if (block != PosTrainingBlocker.OK)
                {
                    Session.ShowFlash(PosTrainingRules.BlockerText(t, block));
                    return;
                }
                if (!await TrainingConfirmAsync(t.EnableTitle, t.EnableBody, t.EnableOk,
                        "pos-training-enable", "pos-training-enable-ok", "pos-training-enable-cancel"))
                {
                    return;
                }
                var enableApproval = await TrainingApproveAsync("training:on");
                if (!enableApproval.ok)
                {
                    return;
                }
                // Enable receives the approver and a callback that records a "training_mode" risk
                // entry with detail "on". The approval is converted with ToTaking, or built from
                // the approver when that gives null. The flash shows only when Enable returns
                // true.
                if (Training.Enable(enableApproval.by, () => Ctl.RecordRisk(
                        "training_mode", location.Id, 0, "on", null, null, null,
                        TakingApprovals.ToTaking(enableApproval.approval) ?? TrainingApprovalOf(enableApproval.by))))
                {
                    Session.ShowFlash(t.Enabled);
                }
            }
            else
            {
                // 결제 중에는 끄지 않는다.
                if (paying)
                {
                    Session.ShowFlash(t.BusyPayment);
                    return;
                }
                // The confirm text shows training sales from the current state, formatted in the
                // ticket's currency.
                var summary = PosTrainingRules.Summary(state);
                var body = PosTrainingRules.FillSales(t.DisableBody, summary, v => Ux.Price(v, _ui.Currency));
                if (!await TrainingConfirmAsync(t.DisableTitle, body, t.DisableOk,
                        "pos-training-disable", "pos-training-disable-ok", "pos-training-disable-cancel"))
                {
                    return;
                }
                var offApproval = await TrainingApproveAsync("training:off");
                if (!offApproval.ok)
                {
                    return;
                }
                // The disable callback gets the state back so the risk entry's detail comes from
                // OffDetail.
                Training.Disable(s => Ctl.RecordRisk(
                    "training_mode", location.Id, 0, PosTrainingRules.OffDetail(s), null, null, null,
                    TakingApprovals.ToTaking(offApproval.approval) ?? TrainingApprovalOf(offApproval.by)));
                // 연습 중 주문을 남기지 않고 새 주문으로 시작한다.
                Ctl.StartNewOrder(location: location.Id);
                Session.ShowFlash(t.Disabled);
            }
        }
        finally
        {
            // Runs on every exit, including early returns and exceptions, so the busy flag never
            // sticks and the banner and labels redraw.
            _trainingBusy = false;
            QueueRender();
        }
    }

    /// <summary>승인자를 기록에 남기는 승인 — 승인자 식별이 없으면 만들지 않는다.</summary>
    static DravaTra.Money.ReceiptApproval? TrainingApprovalOf(PosTrainingBy? by) =>
        !string.IsNullOrEmpty(by?.Sub)
            ? new DravaTra.Money.ReceiptApproval { BySub = by.Sub, ByName = by.Name, Kind = "restriction", Detail = "training" }
            : null;

    /// <summary>
    /// 연습모드 배너 — 연습 매출과 켠 사람, 끄기 단추를 보인다.
    /// </summary>
    UIElement? TrainingBanner()
    {
        // Binds before reading the state so the banner reflects the current account and point.
        BindTraining();
        if (Training.State is not { } state)
        {
            return null;
        }
        var t = TrainingTexts;
        var summary = PosTrainingRules.Summary(state);
        var panel = new StackPanel();
        panel.Children.Add(Toned(Ux.Text("🎓 " + t.Banner, "Garvora.Text.Body", null, true, true),
            "Pos.WarningText"));
        panel.Children.Add(Ux.Caption(t.BannerHint));
        // The approver part is added only when a name exists; "{who}" is replaced ordinally in
        // BannerBy.
        var salesLine = PosTrainingRules.FillSales(t.BannerSales, summary, v => Ux.Price(v, _ui.Currency)) +
                        (state.By?.Name is { Length: > 0 } byName
                            ? " · " + t.BannerBy.Replace("{who}", byName, StringComparison.Ordinal) : "");
        panel.Children.Add(Ux.Group(Ux.Id("pos-training-banner-sales"), Ux.Caption(salesLine), salesLine));
        // The exit button reruns the toggle, which takes the disable path while training is on. It
        // is disabled while a toggle is in progress.
        var exit = Ux.Button(t.Exit, Ux.Id("pos-training-exit"),
            () => _ = ToggleTrainingAsync(), enabled: !_trainingBusy);
        exit.Margin = new Thickness(0, 6, 0, 0);
        exit.HorizontalAlignment = HorizontalAlignment.Left;
        panel.Children.Add(exit);
        var borderFill = new Border { Child = panel, Margin = new Thickness(4, 4, 4, 2) };
        // A resource reference lets the warning style follow later resource changes.
        borderFill.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Warning");
        return Ux.Group("pos-training-banner", borderFill, t.Banner);
    }

    /// <summary>방문 예약 명령 — 예약 방문 결제와 방문 예약 열기.</summary>
    PosCommandHandler VisitCommands() => new(
        WithAppointmentFacts,
        id => id switch
        {
            "appointmentCheckout" => "🕑 " + PosPaymentCommandsTexts.ForLocale(Session.Locale).AppointmentCheckout,
            "bookVisit" => "🗓️ " + ApptTexts.BookVisit,
            _ => null
        },
        id =>
        {
            switch (id)
            {
                case "appointmentCheckout":
                    CloseTicketSheet();
                    _ = AppointmentPickAsync();
                    return true;
                case "bookVisit":
                    CloseTicketSheet();
                    _ = OpenBookVisitAsync();
                    return true;
                default:
                    return false;
            }
        },
        id => id == "bookVisit" && Ctl.AppointmentVisit is null ? ApptTexts.BookVisitNone : null);

    /// <summary>
    /// 방문 예약 페이지 주소를 받아 브라우저로 연다.
    /// </summary>
    async Task OpenBookVisitAsync()
    {
        // A null URL ends silently with nothing opened.
        var url = await Ctl.BookVisitUrlAsync(Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale, Session.Life);
        if (url is null)
        {
            return;
        }
        OpenVisitPage(url);
    }

    /// <summary>예약 페이지를 브라우저로 연다 — 열지 못하면 실패를 알린다.</summary>
    void OpenVisitPage(string url)
    {
        if (!OpenInBrowser(url))
        {
            Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
        }
    }

    /// <summary>
    /// Built with no hint delegate; the label is computed on every read.
    /// </summary>
    PosCommandHandler WaitlistHandler() => new(
        c => c.With("waitlist.window", true),
        id => id == "waitlistOpen" ? WaitlistLabel() : null,
        id =>
        {
            if (id != "waitlistOpen")
            {
                return false;
            }
            CloseTicketSheet();
            WaitlistView.Open(_shell);
            return true;
        });

    /// <summary>
    /// 웨이팅 명령의 이름 — 대기가 있으면 수를 붙인다. 대기 상태가 바뀌어 수가 달라지면 다시 그린다.
    /// </summary>
    string WaitlistLabel()
    {
        var w = WaitlistView.ControllerFor(Session);
        // The flag makes the subscription happen once per view.
        if (!_waitlistSubscribed)
        {
            _waitlistSubscribed = true;
            w.State.Changed += _ =>
            {
                var now = w.Summary();
                // Redraws only when the summary changed and at least one side has people waiting.
                // For example, null to a zero-count summary is skipped, while 2 to 3 redraws.
                if (now == _waitlistShown || (now?.Count ?? 0) <= 0 && (_waitlistShown?.Count ?? 0) <= 0)
                {
                    return;
                }
                // Stored before posting, so repeated events with the same summary are skipped.
                _waitlistShown = now;
                Dispatcher.BeginInvoke(QueueRender);
            };
        }
        // 지점의 대기 목록을 필요할 때 다시 읽는다.
        if (Session.CurrentLocation?.Id is { } locationId && w.Online && w.NeedsRefresh(locationId))
        {
            w.OpenAsync(locationId, Session.Life);
        }
        var t = WaitlistTexts.ForLocale(Session.Locale);
        // Updates the remembered summary each time the label is built, so the change filter
        // compares against what the label shows.
        var summary = _waitlistShown = w.Summary();
        return "📋 " + t.Command + (summary is { Count: > 0 } ? $" · {summary.Count}" : "");
    }
}
