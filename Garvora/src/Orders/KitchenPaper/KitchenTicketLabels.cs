namespace Garvora.Orders.KitchenPaper;

/// <summary>Captions printed on kitchen tickets; English unless the register's language table sets them. <see cref="ItemsTotal"/> carries an <c>{n}</c> placeholder.</summary>
public sealed record KitchenTicketLabels
{
    public string Ticket { get; init; } = "KITCHEN";
    public string Addition { get; init; } = "ADDITION";
    public string Void { get; init; } = "VOID";
    public string Table { get; init; } = "Table";
    public string Waiter { get; init; } = "Waiter";
    public string Guest { get; init; } = "Guest";
    public string Course { get; init; } = "Course";
    public string Allergens { get; init; } = "Allergens";
    public string Diet { get; init; } = "Diet";
    public string OrderNote { get; init; } = "Order note";
    public string ItemsTotal { get; init; } = "Items: {n}";
    public string Kitchen { get; init; } = "Kitchen";
    public string AlsoInOrder { get; init; } = "Also in order";
    public string Reprint { get; init; } = "REPRINT";
    /// <summary>Headline of the order copy a change prints (the order as it stands).</summary>
    public string ChangesOrder { get; init; } = "ORDER";
    /// <summary>Headline of a course-fire ticket; <c>{n}</c> is the course.</summary>
    public string FireCourse { get; init; } = "FIRE COURSE {n}";
    public string Prep { get; init; } = "Prep ahead";
    public string GuestAllergy { get; init; } = "GUEST ALLERGY";
    public string AllergyContains { get; init; } = "contains";
}
