using DravaTra.Design.Model;

namespace DravaTra.Design.Look;

/// <summary>The sizes a command button takes: icon only, small, medium (today's), large.</summary>
public enum PosCommandSize
{
    Icon,
    Sm,
    Md,
    Lg,
}

/// <summary>
/// How a command button is drawn at a size: height, minimum width, a fixed width (square icon buttons), horizontal
/// padding, font scale, whether the label shows, and whether this is today's drawing (no size chosen).
/// </summary>
public sealed record PosCommandMetrics(PosCommandSize Size, double Height, double MinWidth, double? Width, double PaddingX,
    double FontScale, bool ShowLabel, bool Today);

/// <summary>The looks of command buttons: size codes, the metrics of a size on this screen, and a command's face under a design.</summary>
public static class PosCommandLook
{
    /// <summary>The size a code names; an absent or unknown code is today's medium.</summary>
    public static PosCommandSize SizeOf(string? code) => code switch
    {
        "icon" => PosCommandSize.Icon,
        "sm" => PosCommandSize.Sm,
        "lg" => PosCommandSize.Lg,
        _ => PosCommandSize.Md,
    };

    public static string Code(PosCommandSize size) => size switch
    {
        PosCommandSize.Icon => "icon",
        PosCommandSize.Sm => "sm",
        PosCommandSize.Lg => "lg",
        _ => "md",
    };

    /// <summary>
    /// The metrics of <paramref name="size"/> on this screen: medium is 48 DIPs with touch and 36 with a mouse (larger
    /// with the large theme), small is four fifths and large five quarters of it, never below the finger floor
    /// (<see cref="PosLookInput.Floor"/>); an icon button is a square of the medium height.
    /// </summary>
    public static PosCommandMetrics Metrics(PosCommandSize size, bool money, PosLookInput input)
    {
        var md = (input.Touch ? 48d : 36d) * (input.Large ? 1.15 : 1);
        var floor = input.Floor(money);
        var height = Math.Round(Math.Max(floor, size switch
        {
            PosCommandSize.Sm => md * 0.8,
            PosCommandSize.Lg => md * 1.25,
            _ => md,
        }));
        return size switch
        {
            PosCommandSize.Icon => new(size, height, height, height, 0, 1, false, false),
            PosCommandSize.Sm => new(size, height, height * 1.5, null, 8, 0.9, true, false),
            PosCommandSize.Lg => new(size, height, height * 2.5, null, 16, 1.15, true, false),
            _ => new(size, height, height * 2, null, 12, 1, true, false),
        };
    }

    /// <summary>
    /// The face of command <paramref name="id"/> in <paramref name="zone"/> under <paramref name="design"/>: its own
    /// label and icon or the command's, the metrics of its size (today's when it sets none). The accessible name
    /// keeps the command's name beside an own label; a tooltip is offered when the label is hidden or differs.
    /// </summary>
    public static PosCommandFace Face(PosScreenDesign? design, string id, string zone, string commandName, PosLookInput input)
    {
        var look = design?.Look(id);
        var money = PosDesignCatalog.Element(id)?.Money == true;
        return FaceOf(look?.Label, look?.Icon, look?.Size, money, commandName, input);
    }

    internal static PosCommandFace FaceOf(string? ownLabel, string? icon, string? size, bool money, string commandName, PosLookInput input)
    {
        var metrics = Metrics(SizeOf(size), money, input) with { Today = size is null };
        var label = ownLabel ?? commandName;
        var accessible = label == commandName ? label : $"{label} ({commandName})";
        var tooltip = !metrics.ShowLabel || label != commandName ? commandName : null;
        return new PosCommandFace(label, icon, metrics, accessible, tooltip);
    }
}
