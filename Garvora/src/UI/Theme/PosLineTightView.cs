namespace Garvora.UI.Theme;

/// <summary>How a ticket line is drawn in the tight ticket: full keys, keys only, locked (sent) or a weighed line.</summary>
public enum PosLineTightView
{
    Full,
    Keys,
    Locked,
    Weight,
}
