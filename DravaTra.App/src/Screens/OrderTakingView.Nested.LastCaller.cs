using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Taking;
using DravaTra.Service.LastCaller;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The recent-calls dialog: its call list, the caller names looked up so far, and ticket starts.</summary>
    private sealed class RecentCallsDialog
    {
        public OrderTakingView view = null!;
        // The account the caller directory is keyed by; the name lookups pass it.
        public string loc = "";
        public IReadOnlyList<CallerCall> calls = [];
        public string state = "loading"; // loading | ready | none | error
        public Dictionary<string, CallerIdentity?> identities = new(StringComparer.Ordinal);
        public HashSet<string> asked = new(StringComparer.Ordinal);
        public IReadOnlyList<CallerTicketMode> modes = [];
        public bool pending;
        public bool alive = true;
        public ContentControl host = null!;
        public GarvoraDialog? dialog;

        /// <summary>Starts a ticket for the caller; the dialog closes only once the ticket started.</summary>
        internal async Task StartTicketAsync(CallerCandidate c, CallerTicketMode mode, string? name)
        {
            if (pending) return;
            pending = true;
            host.Content = BuildList();
            try { if (await view.StartCallerTicketAsync(c, mode, name)) dialog?.RequestClose(true); }
            finally { pending = false; if (alive) host.Content = BuildList(); }
        }

        /// <summary>The list as it stands: loading, error or no journal, else a row per recent caller
        /// with its name, facts and one start button per ticket mode.</summary>
        internal UIElement BuildList()
        {
            var t = view.LcTexts;
            var now = DateTimeOffset.UtcNow;
            var intro = Ux.Caption(modes.Contains(CallerTicketMode.Delivery) ? t.Intro : t.PcIntro);
            intro.TextWrapping = TextWrapping.Wrap;
            var body = Ux.Column(8, intro);
            if (state != "ready")
            {
                body.Children.Add(state == "error" ? Ux.Banner(t.LoadFailed, BannerTone.Error, Ux.Id("pos-caller-error"))
                    : state == "none" ? Ux.Banner(t.NoJournal, BannerTone.Warning, Ux.Id("pos-caller-no-journal"))
                    : Ux.Group("pos-caller-loading", Ux.Muted(t.Loading), t.Loading));
                return body;
            }
            var rows = PosCaller.Candidates(calls, now, 6, null);
            if (rows.Count == 0)
            {
                body.Children.Add(Ux.Group("pos-caller-empty", Ux.Muted(t.Empty), t.Empty));
                return body;
            }
            var list = Ux.Column(6);
            foreach (var c in rows)
            {
                // Each phone is looked up once; the answer redraws the list.
                if (asked.Add(c.Phone)) _ = new CallerLookup { owner = this, phone = c.Phone }.LookupAsync();
                identities.TryGetValue(c.Phone, out var ident);
                var name = string.IsNullOrWhiteSpace(ident?.Name) ? null : ident!.Name;
                var meta = new List<string>();
                var min = PosCaller.MinutesAgo(c.StartedAt, now);
                if (!c.Active) meta.Add(min < 1 ? t.JustNow : LastCallerTexts.Fill(t.MinutesAgo, "n", min.ToString(CultureInfo.CurrentCulture)));
                if (c.Line != null) meta.Add(LastCallerTexts.Fill(t.Line, "line", c.Line));
                // An answered lookup with no guest means a first call; a pending one shows nothing.
                if (ident != null && ident.TotalOrders > 0) meta.Add(LastCallerTexts.Fill(t.OrdersCount, "n", ident.TotalOrders.ToString(CultureInfo.CurrentCulture)));
                else if (identities.ContainsKey(c.Phone) && ident == null) meta.Add(t.FirstCall);
                if (c.ClaimedByName != null) meta.Add(LastCallerTexts.Fill(t.TakenBy, "name", c.ClaimedByName));
                var col = Ux.Column(4, Ux.Text(name ?? PosCustomer.Mask(c.Phone), "Garvora.Text.Body", null, true, true));
                if (meta.Count > 0) col.Children.Add(Ux.Caption(string.Join(" · ", meta)));
                if (c.Active || c.Ordered)
                    col.Children.Add(Ux.Banner(c.Active ? t.Live : t.Ordered, c.Active ? BannerTone.Info : BannerTone.Success, Ux.Id(c.Active ? "pos-caller-live" : "pos-caller-ordered")));
                // An ordered call gets no start buttons; the first mode is the primary one.
                if (!c.Ordered)
                {
                    var scope = new CallerPickName { name = name!, owner = this };
                    var buttons = modes.Select((mode, i) => (UIElement)Ux.Button(
                        mode switch { CallerTicketMode.PickUp => t.ModePickup, CallerTicketMode.Delivery => t.ModeDelivery, _ => t.ModeAttach },
                        Ux.Id(mode switch { CallerTicketMode.PickUp => "pos-caller-pickup", CallerTicketMode.Delivery => "pos-caller-delivery", _ => "pos-caller-attach" }),
                        new CallerPick { cand = c, mode = mode, scope = scope }.Run, i == 0 ? ButtonKind.Primary : ButtonKind.Tonal, !pending));
                    col.Children.Add(Ux.Row(buttons.ToArray()));
                }
                list.Children.Add(Ux.Group("pos-caller-row", col, name ?? PosCustomer.Mask(c.Phone)));
            }
            body.Children.Add(Ux.Group("pos-caller-list", list));
            return body;
        }
    }

    /// <summary>One caller's name lookup.</summary>
    private sealed partial class CallerLookup
    {
        public RecentCallsDialog owner = null!;
        public string phone = "";
    }

    /// <summary>The network return search's lambdas that capture nothing.</summary>
    private sealed class NetworkReturnLambdas
    {
        public static readonly NetworkReturnLambdas Instance = new();

        /// <summary>Keeps the caption parts that have text; an unreadable time gives an empty one.</summary>
        internal bool HasText(string part) => !string.IsNullOrEmpty(part);
    }
}
