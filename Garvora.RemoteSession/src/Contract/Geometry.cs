/*
 * Defines a 2-D point and a native command record built from a JSON element. The "op" member falls
 * back to an empty string. "ms" stays null only when that member is absent. Points are read from
 * nested objects with "x" and "y" members.
 */
using System;
using System.Text.Json;

namespace Garvora.RemoteSession.Contract;

public readonly record struct FramePoint(double X, double Y);

public sealed record NativeCmd(
    string Op,
    string? Tag = null,
    FramePoint? Pt = null,
    FramePoint? To = null,
    int? Ms = null,
    double Dx = 0,
    double Dy = 0,
    string? Insert = null,
    string? Key = null,
    string? Code = null,
    int Mods = 0,
    string? Dir = null)
{
    /// <summary>Builds a command from its JSON form.</summary>
    public static NativeCmd From(JsonElement c) => new(
        J.Str(J.Get(c, "op")) ?? "",
        J.Str(J.Get(c, "tag")),
        P(J.Get(c, "pt")), P(J.Get(c, "to")),
        J.Get(c, "ms") is { } h ? J.Int(h) : null,
        J.Dbl(J.Get(c, "dx")), J.Dbl(J.Get(c, "dy")),
        J.Str(J.Get(c, "insert")), J.Str(J.Get(c, "key")), J.Str(J.Get(c, "code")),
        J.Int(J.Get(c, "mods")), J.Str(J.Get(c, "dir")));

    /// <summary>
    /// Yields a point only for a JSON object; an absent value or any other kind, such as an array,
    /// gives null.
    /// </summary>
    private static FramePoint? P(JsonElement? v)
        => v is { ValueKind: JsonValueKind.Object } e
            ? new FramePoint(J.Dbl(J.Get(e, "x")), J.Dbl(J.Get(e, "y")))
            : null;
}
