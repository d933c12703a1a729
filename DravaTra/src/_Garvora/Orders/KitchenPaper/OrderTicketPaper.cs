/*
 * Builds the guest's order ticket as a PaperInput and renders it with the document's applied
 * settings. The title puts "#number" on its own line under the heading. The footer puts the
 * guest's name, when given, above the line about calling the number. All words are picked for the
 * ticket's language.
 */
using DravaTra.Money.Paper;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;

namespace Garvora.Orders.KitchenPaper;

/// <summary>The guest's order ticket: the number to listen for, large, with the channel, table, place and time.</summary>
public static class OrderTicketPaper
{
    public static PrintDocument Build(OrderTicketData d, PrintDocApplied? ap)
    {
        var lang = d.Lang;
        // Lines go in table, channel, time order; blank ones are skipped when joined, so a ticket
        // with no table starts with the channel.
        var lines = new List<string?>
        {
            d.Qr is { } table ? PaperWords.Pick(lang, "Table", "Стол", "მაგიდა") + ": " + table : null,
            d.Channel is { } ch ? Channel(ch, lang) : null,
            d.Time,
        };
        return new PaperInput
        {
            Title = PaperWords.Pick(lang, "Your order", "Ваш заказ", "თქვენი შეკვეთა") + "\n#" + d.Number,
            Subtitle = string.Join("\n", lines.Where(s => !string.IsNullOrWhiteSpace(s))),
            Footer = (d.Name is { Length: > 0 } name ? name + "\n" : "")
                + PaperWords.Pick(lang, "We will call your number", "Мы назовём ваш номер", "თქვენს ნომერს გამოვაცხადებთ"),
        }.Build(ap);
    }

    /// <summary>
    /// Only the three known channel codes are translated; any other code prints as it stands.
    /// </summary>
    private static string Channel(string channel, string lang) => channel switch
    {
        "dine-in" => PaperWords.Pick(lang, "Dine in", "В зале", "დარბაზში"),
        "pickup" => PaperWords.Pick(lang, "Takeaway", "С собой", "წასაღები"),
        "delivery" => PaperWords.Pick(lang, "Delivery", "Доставка", "მიტანა"),
        _ => channel,
    };
}
