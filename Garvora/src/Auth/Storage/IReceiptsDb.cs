namespace Garvora.Auth.Storage;

/// <summary>
/// A location's receipts registry as a local database (the copy the cloud publishes per location):
/// each receipt is one JSON document.
/// </summary>
public interface IReceiptsDb : IDisposable
{
    /// <summary>The JSON documents of the location's receipts, newest first.</summary>
    IEnumerable<string> ReceiptDocs(string locationId);
}
