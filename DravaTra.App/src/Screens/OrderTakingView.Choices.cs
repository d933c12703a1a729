using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    // ---- order type as a choice group ----

    /// <summary>The item the More button names: the one whose value is the current pick behind More.</summary>
    private static bool OrderTypeIsMoreCurrent(PosChoiceItem item, string moreCurrent) => item.Value == moreCurrent;

    /// <summary>The label of a pinned order-type value, as the fit check measures it.</summary>
    private static string OrderTypePinnedLabel(IReadOnlyList<PosChoiceItem> items, string value) =>
        items.FirstOrDefault(i => i.Value == value)?.Label ?? value;

    /// <summary>
    /// A pick from the order-type list: delivery starts a delivery ticket and opens its editor (unless the ticket
    /// is one already), any other type is chosen on the ticket; the current type is left as it is.
    /// </summary>
    private void PickOrderType(PosChoiceItem item, string current)
    {
        if (item.Value == "delivery")
        {
            if (Ctl.Taking.Value.IsDeliveryTicket || !Ctl.StartDeliveryTicket(null, null)) return;
            QueueRender();
            _ = EditDeliveryAsync();
            return;
        }
        if (item.Value == current) return;
        Ctl.ChooseOrderType(item.Value);
    }

    /// <summary>
    /// A tap on the split's face flips dine-in and to-go in one touch; where the current type has no such
    /// partner the tap opens the list instead (true asks the split to open it).
    /// </summary>
    private bool OrderTypeSplitToggle(string current)
    {
        if (PosPcCommands.DineInNext(current) is not { } next) return true;
        Ctl.ChooseOrderType(next);
        return false;
    }

    // ---- quantity multiplier and sticky size from the split ----

    /// <summary>A multiplier preset from the split: armed on the ticket lines as they are now and kept as the
    /// host's last quantity, which the face shows next time.</summary>
    private void QtyMultiplierTakePreset(int qty, PosChoiceHost host)
    {
        _qtyArm.Arm(qty, _ui.Lines);
        host.QtyLast = qty;
        QueueRender();
    }

    /// <summary>A sticky size picked from the split: armed for the next lines.</summary>
    private void TakeSticky(IReadOnlyList<PosStickyChoice> choices, PosChoiceHost host)
    {
        if (choices.Count == 0) return;
        Ctl.ArmSticky(choices);
        QueueRender();
    }

    /// <summary>The split's Other: the sticky-size dialog, where a typed size can be armed.</summary>
    private async Task TakeStickyCustomAsync(PosChoiceHost host)
    {
        await StickyVariantAsync();
        QueueRender();
    }
}
