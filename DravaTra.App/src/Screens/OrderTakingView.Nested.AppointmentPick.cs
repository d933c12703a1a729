/*
 * Feeds the visit-pick dialog with today's appointments. Load starts reading the appointments and
 * then the staff without waiting, and Render draws once both are in. Typing in the search box
 * redraws the list. Render shows an error with a retry, a loading note, an empty note or one card
 * per visit. A tapped card stores the visit in Picked and asks the dialog to close.
 */
using System.Windows;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Scan;
using DravaTra.Service.Appointments;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private sealed partial class AppointmentPick
    {
        /// <summary>The menu item a visit's service names, or null when the menu has none.</summary>
        internal VisitCatalogHit? CatalogHit(string id) =>
            ScanGatesBuilder.MenuItemOf(Categories, id) is { } it ? new VisitCatalogHit(it.Id, it.Name, it.Price) : null;

        internal void SearchChanged(object sender, TextChangedEventArgs e) => Render();

        /// <summary>Not awaited; the list is drawn once the bookings and the staff are in.</summary>
        internal void Load() => _ = LoadAsync();

        private async Task LoadAsync()
        {
            var read = await Owner.Ctl.AppointmentsAsync();
            Failed = !read.Ok;
            Visits = read.Value;
            // Staff is read after the appointments, so the list waits for both.
            Staff = await Owner.Ctl.StaffAsync();
            Render();
        }

        /// <summary>Today's visits matching the search as tappable cards; a tap picks the visit and closes the dialog.</summary>
        internal void Render()
        {
            // A failed read comes first; its retry runs Load again.
            if (Failed)
            {
                Body.Content = Ux.Group("pos-appointment-error", Ux.Column(8, Ux.Caption(Texts.VisitError),
                    Ux.Button(Texts.Retry, "pos-appointment-retry", Load, ButtonKind.Normal, true)), null);
                return;
            }
            // Null Visits means the read has not finished yet.
            if (Visits == null)
            {
                Body.Content = Ux.Caption(Texts.Loading);
                return;
            }
            // Each row's service name comes from the menu and its provider from the staff entry
            // whose Sub matches; the search text then filters the rows.
            var rows = PosAppointmentCheckout.Filter(PosAppointmentCheckout.TodaysRows(Visits, DateTimeOffset.Now, Zone,
                item => CatalogHit(item)?.Name, sub => Staff.FirstOrDefault(e => e.Sub == sub)?.Name), Search.Text);
            if (rows.Count == 0)
            {
                Body.Content = Ux.Caption(Texts.VisitEmpty);
                return;
            }
            var panel = new StackPanel();
            foreach (var row in rows)
            {
                // Service and provider are joined with " · ", and either is left out when blank.
                var more = string.Join(" · ", new[] { row.Service, row.Provider }.Where(s => !string.IsNullOrWhiteSpace(s)));
                var text = PosAppointmentCheckout.Time(row.Start, Zone) + "   " + (row.Name.Length > 0 ? row.Name : "—")
                    + (more.Length > 0 ? "\n" + more : "") + (row.Done ? "   ✓ " + Texts.VisitDone : "");
                var id = row.Id;
                var card = Ux.Wide(Ux.ListItem(text, Ux.Id("pos-appointment-" + id), () =>
                {
                    // The card keeps its own id, and the full visit record is looked up by it.
                    Picked = Visits.FirstOrDefault(r => r.Id == id)!;
                    Dialog?.RequestClose(true);
                }, false), 2);
                card.HorizontalContentAlignment = HorizontalAlignment.Left;
                panel.Children.Add(card);
            }
            Body.Content = new ScrollViewer { Content = panel, MaxHeight = 460, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
