using Garvora.Core.Models;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>
    /// Turns the lines of the combo offer named <paramref name="signature"/> into the combo: the combo line is added with
    /// the offer's picks, and each line it takes gives up one unit. False when the ticket no longer makes that offer.
    /// </summary>
    public bool ApplyComboSuggestion(string signature)
    {
        if (PosComboSuggest.ForTicket(Taking.Value) is not { } s || s.Signature != signature || Taking.Value.Submitting) return false;
        if (AddComboLine(s.Combo, s.Selections) is null) return false;
        foreach (var lineId in s.LineIds) ChangeLineQty(lineId, -1);
        return true;
    }

    /// <summary>Hides the combo offer named <paramref name="signature"/> for the rest of this ticket.</summary>
    public void DismissComboSuggestion(string signature) => Update(t => t.DismissedComboSuggestions.Contains(signature)
        ? t
        : t with { DismissedComboSuggestions = new HashSet<string>(t.DismissedComboSuggestions, StringComparer.Ordinal) { signature } });
}
