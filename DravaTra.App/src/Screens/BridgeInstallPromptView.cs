/*
 * Shows the bridge install prompt and keeps it in step with a BridgeInstallModel. Attach creates
 * one model per shell and subscribes to its Offer and State changes. Each change is queued to the
 * shell dispatcher, where Sync opens a single view, refreshes it, or closes it when the offer
 * reason returns to None. Refresh rebuilds the body and footer from the current install step each
 * time. Shell Loaded/Unloaded resume and suspend the model and manage the location-change
 * subscription, and the first evaluation runs once, after a delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Bridge;

namespace DravaTra.App.Screens
{
    /// <summary>POS Köprüsü kurulum paneli — kodla kurulan gövde: teklif, indirme/kurulum ilerlemesi, eşleşme bekleme,
    /// bitiş, yetki gereksinimi ve hata adımlarını modelin durumundan gösterir.</summary>
    public sealed class BridgeInstallPromptView : UserControl, IPosSheet
    {
        readonly BridgeInstallModel _model;
        readonly StackPanel _body;
        readonly ContentControl _footer;

        /// <summary>
        /// Private: views are created only by Attach, and they share that call's model.
        /// </summary>
        BridgeInstallPromptView(BridgeInstallModel model) : base()
        {
            _body = new StackPanel();
            _footer = new ContentControl {IsTabStop = false, Focusable = false};
            this._model = model;
            // Closing the frame goes straight to the model.
            Content = PosSheet.Frame(PosAppStrings.WinBridgeOfferTitle, _body, model.Close,
                "pos-bridge-install-sheet", _footer, "pos-bridge-install-close");
            // First render. Later updates arrive through Sync calling Refresh.
            Refresh();
        }

        /// <summary>Modeli kabuğa bağlar: teklif nedeni oluşunca panel açılır, her teklif/durum değişiminde tazelenir,
        /// neden kalkınca kapanır. Kabuk yüklenince ilk değerlendirme 4 sn sonra yapılır; konum değişince yeniden
        /// değerlendirilir.</summary>
        public static void Attach(PosShell shell)
        {
            var model = new BridgeInstallModel(shell.Session);
            // Holds the currently shown view, or null. It is read and written only inside the
            // dispatcher callback.
            BridgeInstallPromptView open = null;

            // BeginInvoke queues the work onto the shell dispatcher, so opening, closing and
            // refreshing run on the UI thread whichever thread raised the change.
            void Sync() => shell.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (model.Offer.Value == BridgeOfferReason.None)
                {
                    if (open != null)
                    {
                        // Clears open before closing, so any Sync that runs while the sheet closes
                        // sees no open view.
                        var p = open;
                        open = null;
                        shell.Close(p);
                    }
                    return;
                }
                if (open == null)
                {
                    open = new BridgeInstallPromptView(model);
                    shell.Open(open, "bridge-install", SheetPlacement.Center, 520);
                }
                // A view that is already open is rebuilt on every Offer or State change while a
                // reason stands.
                open.Refresh();
            }));

            model.Offer.Changed += _ => Sync();
            // Hata/ilerleme panelde de görünür olsun.
            model.State.Changed += _ => Sync();

            // Makes the delayed startup evaluation run only once per Attach, even if Loaded fires
            // again.
            var started = false;
            Action onLocations = () =>
            {
                // Location changes before the first evaluation are ignored; the delayed startup
                // evaluation covers them.
                if (started)
                    _ = model.EvaluateAsync(BridgeNeedTrigger.Startup);
            };
            shell.Loaded += async (_, _) =>
            {
                model.Resume();
                // Removes the handler before adding it, so repeated Loaded events leave exactly
                // one subscription.
                shell.Session.LocationsChanged -= onLocations;
                shell.Session.LocationsChanged += onLocations;
                if (started) return;
                started = true;
                // The first evaluation waits 4 seconds after the first load.
                await Task.Delay(TimeSpan.FromSeconds(4));
                await model.EvaluateAsync(BridgeNeedTrigger.Startup);
            };
            shell.Unloaded += (_, _) =>
            {
                // Suspends the model and drops the location handler; the next Loaded resumes and
                // re-adds both.
                model.Suspend();
                shell.Session.LocationsChanged -= onLocations;
            };
        }

        /// <summary>Enter: iş sürerken yutulur; bitiş ve yetki adımında paneli kapatır, diğer adımlarda kurulumu başlatır.</summary>
        public bool OnEnter()
        {
            var st = _model.State.Value;
            // Swallowed while busy, so Enter cannot start or close anything during work.
            if (st.Busy) return true;
            switch (st.Step)
            {
                case BridgeInstallStep.Done:
                case BridgeInstallStep.NeedOwner:
                    _model.Close();
                    break;
                default:
                    // Not awaited: progress and failure come back as State changes, which
                    // re-render through Sync.
                    _model.InstallAsync();
                    break;
            }
            return true;
        }

        /// <summary>Panel kapanınca model de kapatılır.</summary>
        public void OnClosed() => _model.Close();

        /// <summary>Gövde ve düğmeler her seferinde durumdan yeniden kurulur.</summary>
        void Refresh()
        {
            _body.Children.Clear();
            var st = _model.State.Value;
            // The store channel changes the primary button text and adds the store wait caption
            // and button.
            var store = _model.Channel == BridgeInstallChannel.WindowsStore;
            Button primary = null;
            var actions = new List<UIElement>();
            switch (st.Step)
            {
                case BridgeInstallStep.Offer:
                    // A null reason text leaves only the generic offer body.
                    var why = BridgeInstallPromptView.ReasonText(_model.Offer.Value);
                    if (why != null)
                        _body.Children.Add(Gap(Ux.Text(why, "Garvora.Text.Body", null, true, true)));
                    _body.Children.Add(Gap(Ux.Text(PosAppStrings.WinBridgeOfferBody, "Garvora.Text.Body", null, false, true)));
                    if (store)
                        _body.Children.Add(Gap(Ux.Caption(PosAppStrings.WinBridgeStoreWait)));
                    actions.Add(Ux.Button(PosAppStrings.WinCustomerScreenNotNow, "pos-bridge-install-later", _model.Snooze));
                    primary = Ux.Button(store ? PosAppStrings.WinBridgeInstall : PosAppStrings.WinBridgeInstallAction,
                        "pos-bridge-install-action", () => _model.InstallAsync(), ButtonKind.Primary, true);
                    break;
                case BridgeInstallStep.Install:
                case BridgeInstallStep.Download:
                case BridgeInstallStep.CheckPublisher:
                case BridgeInstallStep.Start:
                    _body.Children.Add(Status(BridgeInstallPromptView.StepText(st)));
                    // Indeterminate when the percent is unknown. A percent of 40, for example,
                    // gives a determinate bar at 40 of 100.
                    var bar = new ProgressBar {IsIndeterminate = st.Percent == null, Height = 6,
                        Margin = new Thickness(0, 8, 0, 8)};
                    bar.Value = st.Percent ?? 0;
                    bar.Maximum = 100;
                    _body.Children.Add(bar);
                    // During progress, only a close button is offered.
                    actions.Add(Ux.Button(PosAppStrings.PosPayClose, null, _model.Close));
                    break;
                case BridgeInstallStep.WaitPairing:
                    _body.Children.Add(Status(PosAppStrings.WinBridgeWaiting));
                    _body.Children.Add(new ProgressBar {IsIndeterminate = true, Height = 6,
                        Margin = new Thickness(0, 8, 0, 8)});
                    _body.Children.Add(Gap(Ux.Caption(PosAppStrings.WinBridgeStoreWait)));
                    if (store)
                        actions.Add(Ux.Button(PosAppStrings.WinBridgeInstall, "pos-bridge-install-action", StoreBridgeInstaller.OpenStore));
                    actions.Add(Ux.Button(PosAppStrings.PosPayClose, null, _model.Close));
                    break;
                case BridgeInstallStep.Done:
                    var location = st.LocationName;
                    _body.Children.Add(Ux.Banner(
                        location is {Length: > 0} ? PosAppStrings.WinBridgeDone(location) : PosAppStrings.WinBridgeStepStart.TrimEnd('…'),
                        BannerTone.Success, "pos-bridge-install-status"));
                    primary = Ux.Button(PosAppStrings.PosPayClose, null, _model.Close, ButtonKind.Primary, true);
                    break;
                case BridgeInstallStep.NeedOwner:
                    _body.Children.Add(Ux.Banner(PosAppStrings.WinBridgeNeedOwner, BannerTone.Warning, "pos-bridge-install-status"));
                    primary = Ux.Button(PosAppStrings.PosPayClose, null, _model.Close, ButtonKind.Primary, true);
                    break;
                case BridgeInstallStep.Failed:
                    _body.Children.Add(Ux.Banner(FailText(st.Failure), BannerTone.Error, "pos-bridge-install-status"));
                    actions.Add(Ux.Button(PosAppStrings.WinBridgeOpenSite, "pos-bridge-install-site", () => OpenUrl(_model.DownloadPage)));
                    primary = Ux.Button(PosAppStrings.PosPayRetry, "pos-bridge-install-retry", () => _model.InstallAsync(), ButtonKind.Primary, true);
                    break;
            }
            // The primary button is added last, after any secondary actions.
            if (primary != null) actions.Add(primary);
            _footer.Content = PosSheet.Actions(actions.ToArray());
        }

        static UIElement Status(string text) =>
            Ux.Group("pos-bridge-install-status", Ux.Text(text, "Garvora.Text.Body", null, false, true), text);

        /// <summary>Öğenin altına ortak aralığı bırakır.</summary>
        static UIElement Gap(FrameworkElement e)
        {
            e.Margin = new Thickness(0, 0, 0, 8);
            return e;
        }

        /// <summary>Teklifin nedenini anlatan cümle; bu panelde anlatılmayan nedenler için null.</summary>
        internal static string ReasonText(BridgeOfferReason r) => r switch
        {
            BridgeOfferReason.Print => PosAppStrings.WinBridgeOfferPrint,
            BridgeOfferReason.FiscalSerial or BridgeOfferReason.FiscalNetwork => PosAppStrings.WinBridgeOfferFiscal,
            BridgeOfferReason.BridgeOnUi => PosAppStrings.WinBridgeOfferThisPc,
            _ => null,
        };

        /// <summary>İlerleme adımının metni; indirmede yüzde biliniyorsa metne eklenir.</summary>
        internal static string StepText(BridgeInstallState st) => st.Step switch
        {
            BridgeInstallStep.Download => PosAppStrings.WinBridgeStepDownload +
                (st.Percent is { } p ? " " + p + " %" : ""),
            BridgeInstallStep.Install => PosAppStrings.WinBridgeStepInstall,
            BridgeInstallStep.Start => PosAppStrings.WinBridgeStepStart,
            BridgeInstallStep.CheckPublisher => PosAppStrings.WinBridgeStepPair,
            _ => PosAppStrings.WinBridgeWaiting,
        };

        /// <summary>
        /// Any failure value not listed here falls back to the generic install failure text.
        /// </summary>
        internal static string FailText(BridgeInstallFailure f) => f switch
        {
            BridgeInstallFailure.Network => PosAppStrings.WinBridgeFailNetwork,
            BridgeInstallFailure.Verify => PosAppStrings.WinBridgeFailVerify,
            BridgeInstallFailure.NoStart => PosAppStrings.WinBridgeFailNoStart,
            BridgeInstallFailure.Pairing => PosAppStrings.WinBridgeFailPair,
            _ => PosAppStrings.WinBridgeFailInstall,
        };

        /// <summary>Tarayıcı açılamazsa hata yutulur; panel açık kalır.</summary>
        static void OpenUrl(string url)
        {
            // UseShellExecute lets the URL open in its default handler. The returned Process may
            // be null, hence the null-conditional Dispose.
            try { Process.Start(new ProcessStartInfo(url) {UseShellExecute = true})?.Dispose(); }
            catch (Exception e) when (e is Win32Exception or InvalidOperationException) { }
        }
    }
}
