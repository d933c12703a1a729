using Garvora.Core.Models;

namespace Garvora.Orders.Bill;

/// <summary>A tax added on top of the prices (sales tax), as stamped on the order when it was placed.</summary>
public static class AddOnTax
{
    /// <summary>
    /// The add-on tax line: the stamp's rate on the taxable base (subtotal less discount plus service charge),
    /// rounded to the currency's minor units. Null without a stamp, with a zero rate, or when prices already
    /// include the tax (nothing is added then).
    /// </summary>
    public static AddOnTaxLine? OfStamp(OrderTaxStamp? stamp, double subtotal, double discount, double serviceFee, string? currency)
    {
        if (stamp is null || stamp.Included || stamp.Rate <= 0) return null;
        var taxable = Math.Max(0, subtotal - discount + serviceFee);
        var amount = BillMoney.FromMinor(BillMoney.ToMinor(taxable * stamp.Rate / 100, currency), currency);
        return new AddOnTaxLine(stamp.Name, stamp.Rate, amount);
    }
}

/// <summary>The add-on tax of a bill: its name, rate (%) and amount.</summary>
public sealed record AddOnTaxLine(string? Name, double Rate, double Amount);
