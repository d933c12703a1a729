namespace DravaTra.Catalog;

/// <summary>Why the "change variant" command is off, from the facts the variant module gives (<c>sku.*</c>).</summary>
public static class PosSkuPickCommands
{
    public enum Why { None, NoLine, ItemGone, LineLocked }

    /// <summary>No line selected; the line's item has no variants (any more); the line can no longer change; or nothing stops it.</summary>
    public static Why WhyOff(PosCommandContext ctx) =>
        !ctx.Flag("sku.target") ? Why.NoLine
        : !ctx.Flag("sku.matrix") ? Why.ItemGone
        : !ctx.Flag("sku.editable") ? Why.LineLocked
        : Why.None;
}
