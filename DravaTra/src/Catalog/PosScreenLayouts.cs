namespace DravaTra.Catalog;

/// <summary>Which part of a layout a device uses.</summary>
public static class PosScreenLayouts
{
    /// <summary>The form factor's own part when the layout has one, else the base part.</summary>
    public static PosScreenLayoutPart PartFor(PosScreenLayout layout, PosFormFactor? formFactor) =>
        formFactor is { } f && layout.Forms.TryGetValue(f, out var part) ? part : layout.Base;
}
