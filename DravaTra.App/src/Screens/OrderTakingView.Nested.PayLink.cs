using System.Windows.Controls;
using DravaTra.Money.PayLink;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// The PayLink dialog's state and its error, channel and shown-link rules; <see cref="PayLinkForm"/>
    /// draws it.
    /// </summary>
    private abstract partial class PayLinkDialog
    {
        /// <summary>Redraws the form, or the issued link with its actions.</summary>
        internal abstract void Paint();
    }

    /// <summary>The PayLink dialog as drawn: the form, the issued link, and send, check and cancel.</summary>
    private sealed partial class PayLinkForm : PayLinkDialog
    {
        internal override void Paint() => Render();

        private OrderTakingView view => owner;

        private GarvoraDialog dlg => dialog;

        private void ShowError(string? text) => SetError(text);

        private void PickChannel(string c) => Channel(c);

        private PayLinkView? LinkToShow() => ShownLink();

        // Gives the built rows their bottom gap.
        private static void SpaceRows(Panel p) => SpaceChildren(p);
    }
}
