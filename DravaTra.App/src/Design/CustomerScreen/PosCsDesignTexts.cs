/*
 * Supplies the display texts for the customer-screen design step. Each property passes a lookup
 * key and an English default text to the PosText indexer on every read. The mapping methods turn
 * the short codes used for sides, text sizes, phases and sources into those labels, and any
 * unrecognised code gets a fixed fallback label.
 */
using System;
using Garvora.Core.Support;

namespace DravaTra.App.Design.CustomerScreen;

/// <summary>
/// Texte für den Schritt „Kundenanzeige".
/// </summary>
public sealed class PosCsDesignTexts
{
    /// <summary>
    /// Without a text source, the English PosText.En is used.
    /// </summary>
    public PosCsDesignTexts(PosText? text = null) => _t = text ?? PosText.En;

    private readonly PosText _t;

    public string Blocks => _t["DesignModeCsBlocks", "Blocks on the screen"];
    public string Side => _t["DesignModeCsSide", "Ticket side"];
    public string SideFull => _t["DesignModeCsSideFull", "Full screen"];
    public string SideLeft => _t["DesignModeCsSideLeft", "Left"];
    public string SideRight => _t["DesignModeCsSideRight", "Right"];
    public string TextSize => _t["DesignModeCsTextSize", "Text size"];
    public string TextSm => _t["DesignModeCsTextSm", "Small"];
    public string TextMd => _t["DesignModeCsTextMd", "Normal"];
    public string TextLg => _t["DesignModeCsTextLg", "Large"];
    public string TextXl => _t["DesignModeCsTextXl", "Extra large"];
    public string Preview => _t["DesignModeCsPreview", "Preview"];
    /// <summary>
    /// The {n} placeholder is filled only by PreviewOnMonitor; if the looked-up text lacks it, the
    /// text is returned unchanged.
    /// </summary>
    public string PreviewOn => _t["DesignModeCsPreviewOn", "Preview on monitor {n}"];
    public string PreviewHere => _t["DesignModeCsPreviewHere", "No second monitor — preview here"];
    public string PhaseIdle => _t["DesignModeCsPhaseIdle", "Idle"];
    public string PhaseTicket => _t["DesignModeCsPhaseTicket", "Ticket"];
    public string PhasePayment => _t["DesignModeCsPhasePayment", "Payment"];
    public string PhaseThanks => _t["DesignModeCsPhaseThanks", "Thank you"];
    public string SourceOwn => _t["DesignModeCsSourceOwn", "Own setting of this workplace"];
    public string SourcePoint => _t["DesignModeCsSourcePoint", "Same as the location"];
    public string SourceNone => _t["DesignModeCsSourceNone", "Not set up yet — the screen looks as before"];
    /// <summary>
    /// Uses the same default as SourcePoint but its own key, so the two labels can be worded
    /// differently.
    /// </summary>
    public string AsPoint => _t["DesignModeCsAsPoint", "Same as the location"];

    public string BlockHeader => _t["DesignModeCsBlockHeader", "Logo and name"];
    public string BlockTicketLines => _t["DesignModeCsBlockTicketLines", "Ticket lines"];
    public string BlockSavings => _t["DesignModeCsBlockSavings", "Discounts and savings"];
    public string BlockFees => _t["DesignModeCsBlockFees", "Fees and delivery"];
    public string BlockTips => _t["DesignModeCsBlockTips", "Tips"];
    public string BlockTotal => _t["DesignModeCsBlockTotal", "Total"];
    public string BlockPayQr => _t["DesignModeCsBlockPayQr", "QR for payment"];
    public string BlockThanks => _t["DesignModeCsBlockThanks", "Thank you after payment"];

    /// <summary>Anzeigetext für eine Baustein-Kennung; unbekannte Kennungen bleiben roh stehen.</summary>
    public string Block(string id) => id switch
    {
        "header" => BlockHeader,
        "ticketLines" => BlockTicketLines,
        "savings" => BlockSavings,
        "fees" => BlockFees,
        "tips" => BlockTips,
        "total" => BlockTotal,
        "payQr" => BlockPayQr,
        "thanks" => BlockThanks,
        _ => id
    };

    /// <summary>
    /// Only "left" and "right" are matched; any other value, null included, yields the full-screen
    /// label.
    /// </summary>
    public string SideName(string side) => side switch
    {
        "left" => SideLeft,
        "right" => SideRight,
        _ => SideFull
    };

    /// <summary>
    /// "md" has no case of its own: it and any unknown code, for example "xs", fall through to the
    /// Normal label.
    /// </summary>
    public string TextSizeName(string size) => size switch
    {
        "sm" => TextSm,
        "lg" => TextLg,
        "xl" => TextXl,
        _ => TextMd
    };

    /// <summary>
    /// Every phase other than idle, payment and thanks, unknown ones included, is shown as Ticket.
    /// </summary>
    public string PhaseName(string phase) => phase switch
    {
        "idle" => PhaseIdle,
        "payment" => PhasePayment,
        "thanks" => PhaseThanks,
        _ => PhaseTicket
    };

    /// <summary>
    /// Only "workspace" and "point" count as set up; any other source reads as not set up yet.
    /// </summary>
    public string SourceName(string source) => source switch
    {
        "workspace" => SourceOwn,
        "point" => SourcePoint,
        _ => SourceNone
    };

    /// <summary>
    /// Replaces every {n} with the string form of n, so 2 gives "Preview on monitor 2"; n must not
    /// be null.
    /// </summary>
    public string PreviewOnMonitor(object n) => PreviewOn.Replace("{n}", n.ToString());
}
