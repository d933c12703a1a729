/*
 * Keeps point-of-sale screen preferences in a JSON file, holding the whole document in memory as a
 * JsonObject that is loaded once in the constructor. Each setter changes that object and rewrites
 * the whole file at once under a single lock. The bridge pairing token is kept in the secret store
 * rather than in the JSON. Read and write failures are swallowed, so callers get defaults instead
 * of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Garvora.Orders.Pay;
using DravaTra.Card;
using DravaTra.Catalog;
using Garvora.Core.Platform;
using Garvora.Platform;

namespace DravaTra.App.Session;

/// <summary>Cửa hàng UI trên <see cref="AppDataLayout"/>: pos-prefs.json.</summary>
public sealed class PosPrefs
{
    public const string FileName = "pos-prefs.json";
    private const string TokenSecret = "lan-bridge-token";
    private readonly string _path;
    private readonly ISecretStore _secrets;
    /// <summary>
    /// Guards _doc. Save runs while a caller already holds this lock, so the in-memory object
    /// cannot change while it is being written.
    /// </summary>
    private readonly Lock _lock = new();
    private JsonObject _doc;

    public PosPrefs(AppDataLayout layout)
        : this(Path.Combine(layout.Root, FileName), new DpapiSecretStore(Path.Combine(layout.Root, "bridge"), "Pos.Bridge")) { }

    public PosPrefs(string path, ISecretStore secrets)
    {
        _path = path;
        _secrets = secrets;
        _doc = Load(path);
    }

    public PosLayout Layout
    {
        // Any value other than "list", including a missing key, reads as Tiles.
        get => Str("layout") == "list" ? PosLayout.List : PosLayout.Tiles;
        set => Put("layout", value == PosLayout.List ? "list" : "tiles");
    }

    public PosServiceMode ServiceMode
    {
        get => Str("serviceMode") == "table" ? PosServiceMode.TableService : PosServiceMode.CounterOrder;
        set => Put("serviceMode", value == PosServiceMode.TableService ? "table" : "counter");
    }

    public PosCategoryNavMode CategoryNav
    {
        get => Str("categoryNav") == "drilldown" ? PosCategoryNavMode.Drilldown : PosCategoryNavMode.Strip;
        set => Put("categoryNav", value == PosCategoryNavMode.Drilldown ? "drilldown" : "strip");
    }

    public string RegisterName
    {
        get => PosRegister.CleanName(Str("registerName"));
        set => Put("registerName", PosRegister.CleanName(value));
    }

    public string? ShiftLocationId
    {
        get => Str("shiftLocation");
        // Blank or whitespace input removes the key, so the getter returns null rather than an
        // empty string.
        set => Put("shiftLocation", string.IsNullOrWhiteSpace(value) ? null : value);
    }

    /// <summary>Số thứ tự offline kế tiếp (bền).</summary>
    public int NextOfflineSeq()
    {
        using var _ = _lock.EnterScope();
        // A missing key counts as 0, so the first call returns 1. If 4 is stored, 5 is written and
        // returned. Reading, incrementing and saving under one lock keeps two callers from getting
        // the same number.
        var n = (int?)_doc["offlineSeq"] ?? 0;
        _doc["offlineSeq"] = n + 1;
        Save();
        return n + 1;
    }

    public LanTerminalPair? Bridge
    {
        get
        {
            JsonObject? b;
            using (_lock.EnterScope())
            {
                b = _doc["bridge"] as JsonObject;
            }
            if (b is null)
                return null;
            var host = (string?)b["host"];
            var token = ReadToken();
            // A stored host with an unreadable or absent token yields no pairing at all.
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(token))
                return null;
            var scopes = b["scopes"] is JsonArray a
                ? a.Select(n => (string?)n).OfType<string>().ToHashSet()
                : null;
            scopes ??= new HashSet<string>();
            // A missing port falls back to 9101.
            return new LanTerminalPair(host, (int?)b["port"] ?? 9101, token, (string?)b["fingerprint"], scopes);
        }
        set
        {
            using var _ = _lock.EnterScope();
            if (value is null)
            {
                _doc.Remove("bridge");
                WriteToken(null);
            }
            else
            {
                var scopes = new JsonArray();
                // Null scopes are stored as an empty array.
                foreach (var s in value.Scopes ?? new HashSet<string>(StringComparer.Ordinal))
                    scopes.Add(s);
                _doc["bridge"] = new JsonObject
                {
                    ["host"] = value.Host,
                    ["port"] = value.Port,
                    ["fingerprint"] = value.Fingerprint,
                    ["scopes"] = scopes,
                };
                // The token is written to the secret store and never to the JSON file.
                WriteToken(value.Token);
            }
            Save();
        }
    }

    private string? ReadToken()
    {
        try
        {
            return _secrets.Read(TokenSecret);
        }
        catch (Exception e) when (
            e is IOException
                or UnauthorizedAccessException
                or System.Security.Cryptography.CryptographicException)
        {
            // These failures read as no token, which makes Bridge return null.
            return null;
        }
    }

    private void WriteToken(string? token)
    {
        try
        {
            // A failed token write is ignored while the JSON part is still saved, so Bridge may
            // later read as null.
            _secrets.Write(TokenSecret, token);
        }
        catch (Exception e) when (
            e is IOException
                or UnauthorizedAccessException
                or System.Security.Cryptography.CryptographicException)
        {
        }
    }

    private string? Str(string key)
    {
        using var _ = _lock.EnterScope();
        // A missing key or a non-string value gives null.
        return _doc[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
    }

    private void Put(string key, string? value)
    {
        using var _ = _lock.EnterScope();
        if (value is null) _doc.Remove(key); else _doc[key] = value;
        Save();
    }

    private void Save()
    {
        try
        {
            // Writing to a temp file and then moving it over the target means an interrupted write
            // does not leave a truncated prefs file.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, _doc.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, _path, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { /* prefs best-effort */ }
    }

    private static JsonObject Load(string path)
    {
        try
        {
            // A missing file, a root that is not an object, or unreadable or invalid JSON all give
            // an empty object, so every getter falls back to its default.
            return File.Exists(path)
                   && JsonNode.Parse(File.ReadAllText(path)) is JsonObject o
                ? o
                : new JsonObject();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return new JsonObject();
        }
    }
}
