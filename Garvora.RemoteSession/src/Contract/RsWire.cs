/*
 * Builds and parses the version-2 wire format: plain envelopes, binary payloads split into base64
 * chunks, client action commands as JSON text, and UI nodes. Binary and Assemble work as a pair.
 * Binary tags each chunk with the full length, raw, hash, chunk i/n and consecutive seq. Assemble
 * sorts received chunks by i, checks each against the first one, and rejoins the bytes. ChunkCount
 * is shared by both, so the sender's split and the receiver's expected count agree.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.RemoteSession.Contract;

public static class RsWire
{
    // 信封：seq与body可选。
    public static JsonObject Envelope(string sessionId, int epoch, string kind,
        JsonObject? body, int? seq = null)
    {
        var e = new JsonObject
        {
            ["version"] = 2,
            ["sessionId"] = sessionId,
            ["epoch"] = epoch,
            ["kind"] = kind,
        };
        // Pattern matching copies seq only when the caller gave one; a missing seq or body leaves
        // the key out entirely rather than writing null.
        if (seq is { } s) e["seq"] = s;
        if (body is not null) e["body"] = body;
        return e;
    }

    // 二进制消息：空或超128KiB即拒；按16KiB分片，各片同bytes/raw/hash。
    public static List<JsonObject> Binary(string sessionId, int epoch, string kind, int? firstSeq, byte[] bytes, int? raw, JsonObject? body)
    {
        // Allowed sizes are 1 to 131072 bytes, the same range Assemble accepts for the bytes
        // field.
        if (bytes.Length == 0 || bytes.Length > 131072)
            throw new ArgumentException("message size", nameof(bytes));
        var hash = RsBytes.Sha256Hex(bytes);
        // Example: 40000 bytes gives (40000+16383)/16384 = 3 chunks.
        int total = ChunkCount(bytes.Length);
        var list = new List<JsonObject>(total);
        for (int i = 0; i < total; i++)
        {
            int off = i * 16384;
            // In the 40000-byte example, offsets are 0, 16384 and 32768, and the last chunk takes
            // the remaining 7232 bytes.
            int take = Math.Min(16384, bytes.Length - off);
            var e = new JsonObject
            {
                ["version"] = 2,
                ["sessionId"] = sessionId,
                ["epoch"] = epoch,
                ["kind"] = kind,
            };
            // Each chunk gets firstSeq plus its index, the consecutive run that Assemble verifies.
            if (firstSeq is { } seq) e["seq"] = seq + i;
            // A single-chunk message carries no chunk object, which is the form Assemble's
            // sole-part path expects.
            if (total > 1) e["chunk"] = new JsonObject { ["i"] = i, ["n"] = total };
            e["bytes"] = bytes.Length;
            if (raw is { } r) e["raw"] = r;
            e["hash"] = hash;
            e["data"] = RsBytes.B64Encode(bytes, off, take);
            // A JsonNode can belong to only one parent, so each chunk needs its own copy of body.
            if (body is not null) e["body"] = body.DeepClone();
            list.Add(e);
        }
        return list;
    }

    /// <summary>分片数：bytes/16KiB向上取整。</summary>
    public static int ChunkCount(int size) => (size + 16384 - 1) / 16384;

    // 客户端命令。
    public static string Send(JsonObject env) => RsJson.Text(new JsonObject
    {
        ["action"] = "rs.send",
        ["env"] = env.DeepClone(),
    });
    public static string Join(string handle) => RsJson.Text(new JsonObject
    {
        ["action"] = "rs.join",
        ["handle"] = handle,
    });
    public static string Ping(long ts) => RsJson.Text(new JsonObject
    {
        ["action"] = "rs.ping",
        ["ts"] = ts,
    });
    public static string Leave() => "{\"action\":\"rs.leave\"}";

    // 节点转JSON：私密节点不带label。
    public static JsonObject NodeJson(UiNode n)
    {
        var e = new JsonObject
        {
            ["id"] = n.Id,
            ["role"] = n.Role,
            ["depth"] = n.Depth,
            ["bounds"] = new JsonObject
            {
                ["x"] = n.Bounds.X, ["y"] = n.Bounds.Y,
                ["w"] = n.Bounds.W, ["h"] = n.Bounds.H,
            },
        };
        // Private nodes never carry their label, even when one is set; only the private flag is
        // written.
        if (n.Label is not null && !n.Private) e["label"] = n.Label;
        if (n.Deny) e["deny"] = true;
        if (n.Private) e["private"] = true;
        if (n.Scroll is not null) e["scroll"] = n.Scroll;
        return e;
    }

    public static JsonArray TreeJson(IEnumerable<UiNode> nodes)
    {
        var items = new JsonArray();
        foreach (var n in nodes) items.Add(NodeJson(n));
        return items;
    }

    // 解节点。
    public static UiNode Node(JsonElement o)
    {
        // Inverse of NodeJson: a missing id or role becomes an empty string, a missing deny or
        // private becomes false, and label and scroll stay null when absent.
        var b = J.Get(o, "bounds");
        return new UiNode(
            J.Str(J.Get(o, "id")) ?? "",
            J.Str(J.Get(o, "role")) ?? "",
            J.Int(J.Get(o, "depth")),
            new Box(J.Int(J.Get(b, "x")), J.Int(J.Get(b, "y")),
                    J.Int(J.Get(b, "w")), J.Int(J.Get(b, "h"))),
            J.Str(J.Get(o, "label")),
            J.Bool(J.Get(o, "deny")) ?? false,
            J.Bool(J.Get(o, "private")) ?? false,
            J.Str(J.Get(o, "scroll")));
    }

    // 拼块：先定n，再逐块验i/n与身份字段、复制数据，最后验seq与总长。
    private static string Raw(JsonElement? e) => e is { } v ? v.GetRawText() : "";   // 按原文比较字段

    public static (byte[]? bytes, Invalid? invalid) Assemble(IReadOnlyList<JsonElement> parts)
    {
        // Empty input is rejected with no field detail.
        if (parts.Count == 0) return (null, new Invalid("chunk", null));
        // 无chunk对象：只接受单片。
        var p0 = parts[0];
        var c0 = J.Get(p0, "chunk");
        // When the first part has no chunk object, the whole message must be exactly one part
        // whose data decodes from base64.
        if (c0 is not { ValueKind: JsonValueKind.Object })
            return J.Str(J.Get(p0, "data")) is { } sole && parts.Count == 1
                    && RsBytes.Unb64(sole) is { } one
                ? (one, null)
                : (null, new Invalid("chunk", null));
        // The part count must match n as read from the first part, before any sorting.
        int n = J.Int(J.Get(c0, "n"));
        if (parts.Count != n)
            return (null, new Invalid("chunk", "chunk.n"));
        // 总长须在发送端上限内，且与n相符。
        int size = J.Int(J.Get(p0, "bytes"));
        if (size <= 0 || size > 131072)
            return (null, new Invalid("chunk", "bytes"));
        // n must also equal the count implied by bytes; for example, bytes 16385 requires n = 2.
        if (ChunkCount(size) != n)
            return (null, new Invalid("chunk", "chunk.n"));
        // Parts may arrive in any order, so they are sorted by chunk.i before the position check.
        var ordered = parts.OrderBy(p => J.Int(J.Get(J.Get(p, "chunk"), "i"))).ToList();
        var all = new byte[size];
        int pos = 0;
        for (int i = 0; i < ordered.Count; i++)
        {
            var p = ordered[i];
            var c = J.Get(p, "chunk");
            // Each sorted part must have chunk.i equal to its position and the same n, which
            // rejects duplicate or missing indexes. The field check that follows compares raw JSON
            // text, so a field absent on both parts counts as a match.
            if (c is not { ValueKind: JsonValueKind.Object } || J.Int(J.Get(c, "i")) != i
                || J.Int(J.Get(c, "n")) != n)
                return (null, new Invalid("chunk", "chunk.i"));
            // 各片的kind/epoch/bytes/raw/hash须与首片一致。
            foreach (var f in new[] { "kind", "epoch", "bytes", "raw", "hash" })
                if (Raw(J.Get(p, f)) != Raw(J.Get(p0, f)))
                    return (null, new Invalid("chunk", "mismatch"));
            // Absent or undecodable data becomes an empty piece rather than an error; any
            // resulting shortfall is caught by the final length check.
            var piece = RsBytes.Unb64(J.Str(J.Get(p, "data")) ?? "")
                        ?? Array.Empty<byte>();
            // Guards the copy, so an oversize piece returns an error instead of overrunning the
            // buffer.
            if (pos + piece.Length > all.Length) return (null, new Invalid("chunk", "bytes"));
            piece.CopyTo(all, pos);
            pos += piece.Length;
        }
        // 首片带seq时，各片seq须连续。
        {
            // Seq is checked only when the lowest-index part has one. Every part must then carry
            // baseSeq plus its index, so seqs 5,6,7 pass and 5,7,8 fail.
            var s0 = J.Get(ordered[0], "seq");
            if (s0 is { } sv) {
                int baseSeq = J.Int(sv);
                for (int i = 0; i < ordered.Count; i++) {
                    var si = J.Get(ordered[i], "seq");
                    if (si is not { } svi || J.Int(svi) != baseSeq + i)
                        return (null, new Invalid("chunk", "seq"));
                }
            }
        }
        // Pieces that together fall short of bytes are rejected.
        if (pos != all.Length) return (null, new Invalid("chunk", "bytes"));
        return (all, null);
    }
}
