/*
 * Checks for, downloads and runs a newer CDN installer through three calls that must share one
 * offer. CheckAsync resolves the CDN from the ladder, fetches and parses the manifest, and keeps
 * the release in _release when it is newer. DownloadAsync streams that release to a .part file in
 * the temp folder, verifies its SHA-256 and renames it. ApplyAsync starts the downloaded file
 * silently over the install folder. Download and Apply throw unless CheckAsync stored a release
 * with the offer's version.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Update;
using Garvora.Core.Support;

namespace Garvora.Platform.Update;

/// <summary>
/// Updates an install made by the CDN installer (the one that leaves <c>Uninstall.exe</c>).
/// The release manifest is <c>{cdn}/releases/{product}/{arch}/latest.json</c> with
/// <c>version</c>, <c>url</c> (absolute or next to the manifest), <c>sha256</c> and <c>size</c>;
/// the CDN comes from the <see cref="UpdateSourceLadder"/>. The installer is downloaded into the
/// temp folder, its SHA-256 checked, and started silently over the install folder
/// (<c>/S /D=dir</c>); the app then closes so it can replace the files.
/// </summary>
public sealed class CdnInstallerChannel(
    HttpClient http,
    UpdateSourceLadder ladder,
    string product,
    string arch,
    string tempDirectory,
    string installDirectory,
    Func<string, IReadOnlyList<string>, bool> runInstaller,
    ICoreLog log) : IUpdateChannel
{
    /// <summary>
    /// Installer is already resolved against the manifest URI.
    /// </summary>
    private sealed record Release(string Version, Uri Installer, string Sha256, long Size);

    /// <summary>
    /// Set only by a CheckAsync that finds a newer version; a later check that finds nothing newer
    /// leaves the earlier release here.
    /// </summary>
    private Release? _release;

    public bool CanUpdate => true;

    public async Task<UpdateOffer?> CheckAsync(string currentVersion, CancellationToken ct)
    {
        var source = await ladder.ResolveAsync(ct).ConfigureAwait(false)
                     ?? throw new HttpRequestException("no update source: no brand is known on this computer");
        // The Unix-seconds query makes checks in different seconds request different URLs; a
        // country is added only when the ladder supplied one, and it is escaped.
        var manifest = new Uri($"{source.CdnBase}/releases/{product}/{arch}/latest.json?t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}"
                               + (source.Country is { } cc ? "&country=" + Uri.EscapeDataString(cc) : ""));
        var text = await http.GetStringAsync(manifest, ct).ConfigureAwait(false);
        var release = Parse(text, manifest);
        if (!IsNewer(release.Version, currentVersion)) return null;
        _release = release;
        log.Info("update", $"CDN ({source.Rung}): версия {release.Version}");
        return new UpdateOffer(release.Version, release.Size);
    }

    public async Task DownloadAsync(UpdateOffer offer, IProgress<double> progress, CancellationToken ct)
    {
        var release = ReleaseFor(offer);
        var path = InstallerPath(release);
        Directory.CreateDirectory(tempDirectory);
        var part = path + ".part";
        using (var response = await http.GetAsync(release.Installer, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
            // Falls back to the manifest size when no Content-Length is sent; if both are 0, no
            // progress is reported until the final 1.
            var total = response.Content.Headers.ContentLength ?? release.Size;
            await using var input = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // Writing under .part means the final name exists only after the hash matches.
            await using var output = File.Create(part);
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                done += read;
                // Capped at 1: 150 bytes read against a declared 100 reports 1, not 1.5.
                if (total > 0) progress.Report(Math.Min(1, (double)done / total));
            }
        }
        await using (var check = File.OpenRead(part))
        {
            var hash = Convert.ToHexStringLower(await SHA256.HashDataAsync(check, ct).ConfigureAwait(false));
            // Case is ignored, so an uppercase manifest hash matches the lowercase hex computed
            // here.
            if (!string.Equals(hash, release.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                // The read handle is closed first because the file cannot be deleted while this
                // stream holds it open.
                check.Close();
                File.Delete(part);
                throw new InvalidDataException($"installer {release.Version}: sha256 {hash} != {release.Sha256}");
            }
        }
        // Overwrite replaces an earlier download of the same version.
        File.Move(part, path, overwrite: true);
        progress.Report(1);
    }

    public Task<UpdateApplied> ApplyAsync(UpdateOffer offer, CancellationToken ct)
    {
        var path = InstallerPath(ReleaseFor(offer));
        // The path is built from the version, so DownloadAsync must have completed for this same
        // offer.
        if (!File.Exists(path)) throw new FileNotFoundException("the installer was not downloaded", path);
        // NSIS: /S is silent, /D= must come last and stay unquoted.
        if (!runInstaller(path, ["/S", "/D=" + installDirectory.TrimEnd('\\', '/')]))
            throw new InvalidOperationException("the installer did not start");
        return Task.FromResult(new UpdateApplied(UpdateStage.Offer));
    }

    /// <summary>
    /// Versions must match exactly (ordinal string equality).
    /// </summary>
    private Release ReleaseFor(UpdateOffer offer) =>
        _release is { } r && r.Version == offer.Version ? r : throw new InvalidOperationException($"no checked release {offer.Version}");

    /// <summary>
    /// For example, product "app", arch "win-x64" and version "1.2.3" give
    /// "app-setup-win-x64-1.2.3.exe" in the temp folder.
    /// </summary>
    private string InstallerPath(Release r) => Path.Combine(tempDirectory, $"{product}-setup-{arch}-{r.Version}.exe");

    private static Release Parse(string json, Uri manifest)
    {
        try
        {
            var o = JsonNode.Parse(json) as JsonObject ?? throw new InvalidDataException("manifest is not an object");
            var version = o["version"]!.GetValue<string>();
            // A relative url such as "setup.exe" resolves next to latest.json, in the same arch
            // folder.
            var url = new Uri(manifest, o["url"]!.GetValue<string>());
            var sha = o["sha256"]!.GetValue<string>();
            // An absent or non-integer size becomes 0.
            var size = o["size"] is JsonValue s && s.TryGetValue<long>(out var n) ? n : 0;
            // Only the length of sha256 is checked (64 characters), not that it is hex.
            if (version.Length == 0 || sha.Length != 64) throw new InvalidDataException("manifest lacks version or sha256");
            return new Release(version, url, sha, size);
        }
        catch (Exception e) when (e is JsonException or NullReferenceException or InvalidOperationException or FormatException or UriFormatException)
        {
            throw new InvalidDataException("release manifest is malformed", e);
        }
    }

    /// <summary>
    /// When both versions parse, "1.10" is newer than "1.9"; if either fails, such as "1.2.0-rc",
    /// the strings are compared ordinally, character by character.
    /// </summary>
    private static bool IsNewer(string offered, string current) =>
        Version.TryParse(offered, out var a) && Version.TryParse(current, out var b)
            ? a > b
            : string.Compare(offered, current, StringComparison.Ordinal) > 0;
}
