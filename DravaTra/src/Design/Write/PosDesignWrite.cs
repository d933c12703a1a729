using System.Text;
using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.Design.Write;

/// <summary>
/// The outcome of a design write: its kind, the refusal code and the op refused, the reason of a conflict, the
/// workspace revision in the cloud (of a conflict, or the one written), the workspace written, the location's file
/// after the write and, for the log, the number of ops sent.
/// </summary>
public sealed record PosDesignWrite(PosDesignSaveKind Kind, string? Code = null, string? Reason = null, JsonObject? Op = null,
    int? CloudRev = null, string? Workspace = null, string? Text = null, int? Ops = null)
{
    /// <summary>Whether the same draft may simply be sent again later (the cloud was not reached).</summary>
    public bool Retry => Kind is PosDesignSaveKind.SavedLocal or PosDesignSaveKind.SaveFailed or PosDesignSaveKind.Failed
        or PosDesignSaveKind.Failure or PosDesignSaveKind.Deferred or PosDesignSaveKind.Guarded;

    /// <summary>One log line: <c>kind=… code=… reason=… rev=… ws=… ops=…</c>, empty parts left out.</summary>
    public string LogLine
    {
        get
        {
            var b = new StringBuilder("kind=").Append(Kind.ToString().ToLowerInvariant());
            if (Code is not null) b.Append(" code=").Append(Code);
            if (Reason is not null) b.Append(" reason=").Append(Reason);
            if (PosDesignJson.Str(Op?["op"]) is { } op) b.Append(" op=").Append(op);
            if (CloudRev is { } rev) b.Append(" rev=").Append(rev);
            if (Workspace is not null) b.Append(" ws=").Append(Workspace);
            if (Ops is { } n) b.Append(" ops=").Append(n);
            return b.ToString();
        }
    }
}
