/*
 * Shows when and by whom a birthday gift was already used. When the viewer counts as owner and the
 * gift period, customer phone and location are known, it offers to release the gift again behind
 * an irreversible-action confirmation.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Controls;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    private enum AdAction
    {
        None, PauseScreen, PauseAll, Exclude,
    }

    /// <summary>Tells the cashier when and by whom the birthday gift was already used. An owner,
    /// with a customer phone and a location known, may release the gift again.</summary>
    async Task ShowBirthdayUsedAsync(BirthdayChipView view)
    {
        PosBirthdayTexts tx = BdayTexts;
        // A round-trip timestamp is shown as a local short date in the session's locale; an
        // unparseable value gives an empty date.
        string date = DateTimeOffset.TryParse(view.At, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset at)
            ? at.ToLocalTime().ToString("d", CultureInfo.GetCultureInfo(Session.Locale))
            : "";
        string? who = view.ByName;
        string body = string.IsNullOrEmpty(who)
            ? PosBirthdayTexts.Fill(tx.UsedBodyNoWho, ("date", date))
            : PosBirthdayTexts.Fill(tx.UsedBody, ("date", date), ("who", who));
        // Owner only when the signed-in user is owner and any active operator is an owner too.
        bool owner = Session.Me.Value?.Role == "owner"
            && !(Session.Operator.Value.Operator is { } op && op.Role != "owner");

        if (owner && view.Period is int period
            && _ui.Customer?.Phone is string phone
            && BdayLocationId is string location)
        {
            // Declining the confirmation returns without releasing.
            if (!await GarvoraDialogs.ConfirmIrreversibleAsync(this, "🎂 " + tx.UsedTitle,
                    body + "\n\n" + tx.UsedReleaseBody, tx.UsedRelease, "pos-birthday-used"))
                return;
            // Any outcome other than Ok shows the failure flash; success shows nothing further
            // here.
            if (await Bday.ReleaseAsync(location, phone, period, PosBirthdayGift.NewRedeemRef(null), true, null) != BirthdayGiftOutcome.Ok)
                Session.ShowFlash(tx.Failed);
            return;
        }

        await GarvoraDialogs.AlertAsync(this, "🎂 " + tx.UsedTitle, body, "pos-birthday-used");
    }
}
