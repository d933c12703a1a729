/*
 * Lists the customer screen's ticket blocks with their defaults, the sides its ticket column may
 * take and its text sizes; Block finds a block by id.
 */
namespace DravaTra.Display;

/// <summary>The customer screen's blocks, the sides its ticket column can take and its text sizes.</summary>
public static class CustomerScreenCatalog
{
    /// <summary>
    /// Six of the blocks share this array of phases.
    /// </summary>
    private static readonly string[] Ticket = ["ticket", "payment"];

    /// <summary>
    /// Only ticketLines and total are required, only tips starts off, and only thanks stays out of
    /// the order.
    /// </summary>
    public static IReadOnlyList<CustomerScreenBlockDef> Blocks { get; } =
    [
        new("header", false, true, "start", true, Ticket),
        new("ticketLines", true, true, "end", true, Ticket),
        new("savings", false, true, "beforeTotal", true, Ticket),
        new("fees", false, true, "beforeTotal", true, Ticket),
        new("tips", false, false, "beforeTotal", true, Ticket),
        new("total", true, true, "end", true, Ticket),
        new("payQr", false, true, "end", true, ["payment"]),
        new("thanks", false, true, "end", false, ["thanks"]),
    ];

    public static IReadOnlyList<string> Sides { get; } = ["full", "left", "right"];

    public static IReadOnlyList<string> TextSizes { get; } = ["sm", "md", "lg", "xl"];

    /// <summary>
    /// The id must match exactly, case included; null when no block has it.
    /// </summary>
    public static CustomerScreenBlockDef? Block(string id) => Blocks.FirstOrDefault(b => b.Id == id);
}
