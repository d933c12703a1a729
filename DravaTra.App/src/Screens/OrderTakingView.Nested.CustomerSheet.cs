/*
 * Forwards the customer sheet's render and its search, phone, customer and taking change events to
 * a panel state that is created on first use. The panel state keeps no copies of its own: each
 * accessor reads the sheet when called, and busy writes back to it.
 */
using System.Windows.Controls;
using DravaTra.Controller;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    private sealed partial class CustomerSheet
    {
        private CustomerPanelState? state;

        // The find and card tabs are drawn by the panel state over this sheet's controls.
        private CustomerPanelState State => state ??= new() { sheet = this };

        /// <summary>
        /// The first call of any forwarder creates the panel state, since each one goes through
        /// State.
        /// </summary>
        internal void Render() => State.Render();

        internal void OnSearchChanged(object sender, TextChangedEventArgs e) => State.OnSearchTextChanged(sender, e);

        internal void OnPhoneChanged(object sender, TextChangedEventArgs e) => State.OnNewPhoneTextChanged(sender, e);

        internal void OnCustomerChanged(PosCustomerUi ui) => State.OnCustomerUiChanged(ui);

        internal void OnTakingChanged(TakingUi ui) => State.OnTakingUiChanged(ui);
    }

    /// <summary>The customer sheet's find and card tabs, drawn over the sheet's controls and state.</summary>
    private sealed partial class CustomerPanelState
    {
        /// <summary>
        /// State sets this when it creates the panel. A panel state made any other way must set it
        /// before any accessor runs.
        /// </summary>
        public CustomerSheet sheet = null!;

        private OrderTakingView view => sheet.View;
        private PosCustomerTexts st => sheet.St;
        private string? term => sheet.Term;
        private TextBox search => sheet.Search;
        private TextBox newPhone => sheet.NewPhone;
        private TextBox newName => sheet.NewName;
        /// <summary>
        /// This is the only accessor that writes. It sets the sheet's own flag, so the sheet and
        /// the panel share one busy value.
        /// </summary>
        private bool busy { get => sheet.Busy; set => sheet.Busy = value; }
        private GarvoraDialog? dlg => sheet.Dialog;
        private ContentControl dirHost => sheet.DirHost;
        private ContentControl hitsHost => sheet.HitsHost;
        private ContentControl attachHost => sheet.AttachHost;
        private ContentControl lockedHost => sheet.LockedHost;
        private Panel findPanel => sheet.FindPanel;
        private ContentControl tabsHost => sheet.TabsHost;
        private ContentControl bodyHost => sheet.BodyHost;
    }
}
