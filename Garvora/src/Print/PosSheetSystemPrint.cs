using System.ComponentModel;
using System.Diagnostics;

namespace Garvora.Print;

/// <summary>
/// Prints a PDF on the operating system's default printer when no bridge takes the sheet: on
/// Windows through the "print" verb of the PDF's handler, elsewhere through <c>lp</c>. The file
/// is written to a temporary folder; <c>lp</c> spools a copy so the folder is removed at once,
/// while on Windows the handler may still read it, so the system's temp cleanup removes it.
/// </summary>
public static class PosSheetSystemPrint
{
    /// <summary>True when every copy was handed to the system.</summary>
    public static async Task<bool> PrintAsync(byte[] pdf, string name, int copies, CancellationToken ct)
    {
        if (pdf.Length == 0) return false;
        copies = Math.Clamp(copies, 1, 99);
        var dir = Path.Combine(Path.GetTempPath(), "garvora-sheet-" + Guid.NewGuid().ToString("N"));
        var safe = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        var file = Path.Combine(dir, (safe.Length == 0 ? "sheet" : safe) + ".pdf");
        try
        {
            Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(file, pdf, ct).ConfigureAwait(false);
            if (!OperatingSystem.IsWindows())
                return await RunAsync(new ProcessStartInfo("lp", ["-n", copies.ToString(System.Globalization.CultureInfo.InvariantCulture), file]), ct).ConfigureAwait(false);
            for (var i = 0; i < copies; i++)
            {
                if (!await RunAsync(new ProcessStartInfo(file) { UseShellExecute = true, Verb = "print", WindowStyle = ProcessWindowStyle.Hidden }, ct).ConfigureAwait(false))
                    return false;
            }
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or Win32Exception or InvalidOperationException)
        {
            return false;
        }
        finally
        {
            if (!OperatingSystem.IsWindows())
                try { Directory.Delete(dir, true); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
    }

    /// <summary>Runs the print command and waits up to a minute for it to hand the job over.</summary>
    private static async Task<bool> RunAsync(ProcessStartInfo psi, CancellationToken ct)
    {
        using var p = Process.Start(psi);
        if (p is null) return false;
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(TimeSpan.FromMinutes(1));
        try { await p.WaitForExitAsync(limit.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested) { return true; }
        return p.ExitCode == 0;
    }
}
