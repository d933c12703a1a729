/*
 * Checks the remote-session wire rules. Command and relay-frame validation should name the first
 * offending field path, or return null when the input is valid. Binary payloads are split into
 * envelope chunks and put back together. The frame encoder sends full-width bands for a key frame
 * and, after that, only the changed cells that lie outside the mask.
 */
using Garvora.RemoteSession.Contract;
using Garvora.RemoteSession.Frames;
using Garvora.RemoteSession.Platform;
using SkiaSharp;

namespace DravaTra.Tests.RemoteSession;

public sealed class RemoteSessionRulesTests
{
    /// <summary>
    /// Each row pairs a command with the field the validator should reject, or null for a valid
    /// one. The "body." prefix is put in front of every reported path, so a tap without a tag fails
    /// at body.tag and an unknown key fails at body.extra.
    /// </summary>
    [Theory]
    [InlineData("""{"op":"tap","tag":"pay-button"}""", null)]
    [InlineData("""{"op":"tap"}""", "body.tag")]
    [InlineData("""{"op":"swipe","pt":{"x":1,"y":2},"ms":40,"to":{"x":5,"y":2}}""", "body.ms")]
    [InlineData("""{"op":"key","key":"Enter","extra":1}""", "body.extra")]
    [InlineData("""{"op":"click","at":{"id":0,"dx":1,"dy":1}}""", "body.at")]
    [InlineData("""{"op":"nav","dir":"up"}""", "body.dir")]
    public void CommandGrammar(string cmd, string? badField) =>
        Assert.Equal(badField, RsValidate.Command(RsJson.Parse(cmd), "body.")?.Field);

    /// <summary>
    /// Frames are checked as the operator side sees them, with version 2 as the only accepted one.
    /// An envelope of kind "state" is refused at env.kind for this role, and a zero lease ttl is
    /// refused at ttlMs.
    /// </summary>
    [Theory]
    [InlineData("""{"type":"rs.joined","role":"host","peer":true}""", null)]
    [InlineData("""{"type":"rs.joined","role":"viewer"}""", "role")]
    [InlineData("""{"type":"rs.lease","ttlMs":0}""", "ttlMs")]
    [InlineData("""{"type":"rs.env","env":{"version":2,"sessionId":"rs_aaaaaaaaaaaaaaaaaaaa","epoch":1,"kind":"state","body":{"state":"active","rev":1}}}""", "env.kind")]
    public void RelayFramesFromTheOperatorSide(string frame, string? badField) =>
        Assert.Equal(badField, RsValidate.ServerFrame(RsJson.Parse(frame), "operator", [2])?.Field);

    [Fact]
    public void BinaryMessagesSplitIntoValidChunksAndReassemble()
    {
        var bytes = new byte[40000];
        Random.Shared.NextBytes(bytes);
        var body = new System.Text.Json.Nodes.JsonObject { ["id"] = 1, ["fid"] = 1, ["w"] = 10, ["h"] = 10, ["type"] = "image/webp" };
        // 40000 random bytes are expected to become three chunks, and each one must pass
        // validation as a host envelope on its own.
        var parts = RsWire.Binary("rs_aaaaaaaaaaaaaaaaaaaa", 3, "canvas.frame", null, bytes, null, body).Select(RsJson.El).ToList();

        Assert.Equal(3, parts.Count);
        Assert.All(parts, p => Assert.Null(RsValidate.Envelope(p, "host")));
        // Reassembly does not depend on order: the chunks are fed back as 3, 1, 2.
        Assert.Equal(bytes, RsWire.Assemble([parts[2], parts[0], parts[1]]).bytes);
        // If a chunk is missing, reassembly reports chunk.n instead of returning bytes.
        Assert.Equal("chunk.n", RsWire.Assemble([parts[0], parts[1]]).invalid?.Field);
    }

    [Fact]
    public void EncoderSendsBandsForKeyAndOnlyChangedUnmaskedCellsAfter()
    {
        var encoder = new FrameEncoder();
        var g = FrameGeometry.Of(300, 600, 70)!.Value;
        var px = new byte[300 * 600 * 4];
        Box[] mask = [new(0, 0, 64, 64)];

        var key = encoder.Encode(new WindowCapture(300, 600, px, 1), g, 1, true, 70, mask, false, encoder.Generation);
        // The key frame comes in 256-row bands over the 600-row window: 256 + 256 + 88.
        Assert.Equal([(0, 256), (256, 256), (512, 88)], key.Tiles.Select(t => (t.Y, t.H)));
        using (var first = SKBitmap.Decode(key.Tiles[0].Bytes)) Assert.Equal((300, 256), (first.Width, first.Height));

        Paint(px, 70, 70);   // inside cell (64,64)
        Paint(px, 5, 5);     // under the mask: never sent
        var delta = encoder.Encode(new WindowCapture(300, 600, px, 1), g, 1, false, 70, mask, false, encoder.Generation);
        // The square at (70,70) lies in the 64-pixel cell that starts at (64,64), so only that
        // cell is sent; the square at (5,5) lies under the mask box.
        Assert.Equal([(64, 64, 64, 64)], delta.Tiles.Select(t => (t.X, t.Y, t.W, t.H)));
        // Encoding the same pixels again finds no changed cell, so no tiles are sent.
        Assert.Empty(encoder.Encode(new WindowCapture(300, 600, px, 1), g, 1, false, 70, mask, false, encoder.Generation).Tiles);
    }

    /// <summary>
    /// Writes an 8×8 square of 0xFF into a BGRA buffer 300 pixels wide. Each row starts at byte
    /// ((y+dy)*300+x)*4 and spans 8*4 bytes.
    /// </summary>
    private static void Paint(byte[] bgra, int x, int y)
    {
        for (var dy = 0; dy < 8; dy++) Array.Fill(bgra, (byte)0xFF, ((y + dy) * 300 + x) * 4, 8 * 4);
    }
}
