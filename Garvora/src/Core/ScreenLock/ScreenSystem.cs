using System.Diagnostics;
using Garvora.Core.Support;
using Microsoft.Win32;

namespace Garvora.Core.ScreenLock;

/// <summary>
/// The OS side of the workstation lock: the OS lock mode the lock scripts recorded, and starting
/// the app at sign-in. An unpackaged app starts through its <c>Run</c> entry of the current user
/// (a scheduled task of the same product counts too); a packaged app's startup task is switched
/// by Windows itself, so its state is unknown here (null) and it is not changed. Off Windows
/// there is no OS lock and no autostart.
/// </summary>
public static class ScreenSystem
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>The OS lock mode for the signed-in user, and whether the app starts at sign-in (null: unknown).</summary>
    public static Task<(ScreenOsLockMode OsLock, bool? Autostart)> ReadAsync(ScreenSystemIds ids, bool packaged, string exePath, ICoreLog log) =>
        Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows()) return (ScreenOsLockMode.Off, (bool?)null);
            var mode = ScreenOsLockMode.Off;
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(ids.RegistryRoot);
                mode = ScreenOsLock.Parse(key?.GetValue("OsLock") as string, key?.GetValue("Account") as string, Environment.UserName);
            }
            catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                log.Warn(ids.LogSource, "режим ОС не прочитан: " + e.Message);
            }
            if (packaged) return (mode, (bool?)null);
            try
            {
                using var run = Registry.CurrentUser.OpenSubKey(RunKey);
                var value = run?.GetValue(ids.RunName) as string;
                var byRun = value is not null && exePath.Length > 0
                    && value.Contains(exePath, StringComparison.OrdinalIgnoreCase);
                return (mode, (bool?)(byRun || Schtasks(ids, "/Query", "/TN", ids.TaskName) == 0));
            }
            catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                log.Warn(ids.LogSource, "автозапуск не прочитан: " + e.Message);
                return (mode, (bool?)null);
            }
        });

    /// <summary>Makes the app start at sign-in (the <c>Run</c> entry to <paramref name="exePath"/>); false when that is not possible.</summary>
    public static Task<bool> EnableAutostartAsync(ScreenSystemIds ids, bool packaged, string exePath, ICoreLog log) =>
        Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows() || packaged || exePath.Length == 0)
            {
                log.Info(ids.LogSource, packaged ? "автозапуск пакета включается в параметрах Windows" : "автозапуск недоступен");
                return false;
            }
            try
            {
                using var run = Registry.CurrentUser.CreateSubKey(RunKey);
                run.SetValue(ids.RunName, "\"" + exePath + "\"");
                log.Info(ids.LogSource, "автозапуск включён");
                return true;
            }
            catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                log.Warn(ids.LogSource, "автозапуск не включён: " + e.Message);
                return false;
            }
        });

    /// <summary>Stops the app starting at sign-in: removes the <c>Run</c> entry and the scheduled task; false when either stays.</summary>
    public static Task<bool> DisableAutostartAsync(ScreenSystemIds ids, bool packaged, ICoreLog log) =>
        Task.Run(() =>
        {
            if (!OperatingSystem.IsWindows() || packaged)
            {
                log.Info(ids.LogSource, packaged ? "автозапуск пакета выключается в параметрах Windows" : "автозапуск недоступен");
                return false;
            }
            try
            {
                using (var run = Registry.CurrentUser.OpenSubKey(RunKey, writable: true))
                    run?.DeleteValue(ids.RunName, throwOnMissingValue: false);
                var ok = Schtasks(ids, "/Query", "/TN", ids.TaskName) != 0
                    || Schtasks(ids, "/Delete", "/TN", ids.TaskName, "/F") == 0;
                log.Info(ids.LogSource, ok ? "автозапуск выключен" : "задача автозапуска не удалена (нужны права администратора)");
                return ok;
            }
            catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                log.Warn(ids.LogSource, "автозапуск не выключен: " + e.Message);
                return false;
            }
        });

    /// <summary>Runs <c>schtasks.exe</c> and gives its exit code (-1 when it could not run).</summary>
    private static int Schtasks(ScreenSystemIds ids, params string[] args)
    {
        var info = new ProcessStartInfo("schtasks.exe") { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args) info.ArgumentList.Add(a);
        try
        {
            using var p = Process.Start(info);
            if (p is null) return -1;
            p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            return p.WaitForExit(15_000) ? p.ExitCode : -1;
        }
        catch (System.ComponentModel.Win32Exception) { return -1; }
    }
}
