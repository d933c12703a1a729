namespace Garvora.Core.Canon;

/// <summary>How a canonical write ended: applied by the server, refused for lack of rights, or not written.</summary>
public enum LocationCanonOutcome { Applied, Denied, WriteFailed }
