using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using DravaTra.Bridge;

namespace DravaTra.App.Session;

/// <summary>The installer's loopback, shared (static) — one handler per app, not one per installer instance.
/// 127.0.0.1 and a 30-second ceiling.</summary>
internal static class BridgeLoopback
{
    /// <summary>
    /// One static client for all loopback calls; its 30-second Timeout surfaces as a
    /// TaskCanceledException.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>GET → the body on 2xx, else <c>null</c> (unreachable reads as "not installed yet").</summary>
    public static async Task<string?> GetAsync(int port, string path, CancellationToken ct)
    {
        try
        {
            using var resp = await Http.GetAsync($"http://127.0.0.1:{port}{path}", ct).ConfigureAwait(false);
            return resp.IsSuccessStatusCode ? await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false) : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            // Tells the caller's cancellation, which is rethrown, apart from a client timeout,
            // which reads as not installed yet.
            ct.ThrowIfCancellationRequested();
            return null;
        }
    }

    /// <summary>POST JSON → (status, body); (0, null) when unreachable.</summary>
    public static async Task<(int Status, string? Body)> PostAsync(int port, string path, JsonObject body, CancellationToken ct)
    {
        try
        {
            using var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            using var resp = await Http.PostAsync($"http://127.0.0.1:{port}{path}", content, ct).ConfigureAwait(false);
            // Unlike GetAsync, non-2xx statuses come back with their body so the caller can read
            // the error.
            return ((int)resp.StatusCode, await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return (0, null);
        }
    }
}

/// <summary>"Running as an MSIX package". A missing DLL or entry point reads as "no".</summary>
internal static class WindowsPackage
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFamilyName(ref uint length, char[]? name);

    public static bool IsPackaged()
    {
        // The package API exists only from Windows 8; older systems count as unpackaged.
        if (!OperatingSystem.IsWindowsVersionAtLeast(8)) return false;
        try
        {
            uint length = 0;
            // Zero length and a null buffer only ask; any result other than the no-package code
            // counts as packaged.
            return GetCurrentPackageFamilyName(ref length, null) != 15700; // APPMODEL_ERROR_NO_PACKAGE
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException) { return false; }
    }
}
