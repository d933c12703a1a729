using System.Globalization;

namespace DravaTra.Offline;

/// <summary>Issues references for what is made offline (orders, receipts): the device prefix and the next number, e.g. <c>K7QX-0042</c>.</summary>
public sealed class OfflineRefIssuer(string prefix, IOfflineSeqCounter counter)
{
    public async Task<string> NextAsync() =>
        prefix + "-" + (await counter.NextAsync().ConfigureAwait(false)).ToString("0000", CultureInfo.InvariantCulture);
}
