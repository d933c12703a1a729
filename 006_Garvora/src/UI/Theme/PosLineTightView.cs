namespace Garvora.UI.Theme;

/// <summary>How a ticket line is drawn: the full card, the tight row with its quantity keys (selected), the tight rail, or locked (sent).</summary>
public enum PosLineTightView
{
    Full,
    Keys,
    Weight,
    Locked,
}
