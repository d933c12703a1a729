using Garvora.Core.Staff;

namespace DravaTra.Money;

/// <summary>The money API writes (orders, payments, shifts, receipts) go through the staff API's POST.</summary>
public static class MoneyApi
{
    public static MoneyPost Of(StaffApi api) => new(api.PostAsync);
}
