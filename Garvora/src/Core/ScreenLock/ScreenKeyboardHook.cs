using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Garvora.Core.ScreenLock;

/// <summary>
/// The global keyboard hook of a locked workstation (Windows, low-level hook): swallows the keys
/// that leave the app — the Windows keys, Alt+Tab, Alt+Esc, Ctrl+Esc, Alt+F4 — and raises
/// <see cref="ServiceChord"/> on Ctrl+Shift+F12. Installed from a thread that pumps messages (the
/// UI thread); the chord is raised on that thread's synchronization context.
/// </summary>
public sealed class ScreenKeyboardHook : IDisposable
{
    private const int WhKeyboardLl = 13, WmKeyDown = 0x100, WmSysKeyDown = 0x104, LlkhfAltDown = 0x20;
    private const int VkTab = 0x09, VkEscape = 0x1B, VkLWin = 0x5B, VkRWin = 0x5C, VkF4 = 0x73, VkF12 = 0x7B,
        VkShift = 0x10, VkControl = 0x11;

    private delegate nint HookProc(int code, nint wParam, nint lParam);

    private readonly HookProc _proc;
    private nint _hook;
    private SynchronizationContext? _context;

    public ScreenKeyboardHook() => _proc = OnKey;

    /// <summary>Ctrl+Shift+F12 was pressed: the maintenance entry.</summary>
    public event Action? ServiceChord;

    /// <summary>Installs the hook (once); throws when the OS refuses it or is not Windows.</summary>
    public void Install()
    {
        if (_hook != 0) return;
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("keyboard hook needs Windows");
        _context = SynchronizationContext.Current;
        _hook = SetWindowsHookEx(WhKeyboardLl, _proc, GetModuleHandle(null), 0);
        if (_hook == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    public void Uninstall()
    {
        if (_hook == 0) return;
        UnhookWindowsHookEx(_hook);
        _hook = 0;
    }

    public void Dispose() => Uninstall();

    private nint OnKey(int code, nint wParam, nint lParam)
    {
        if (code >= 0 && (wParam == WmKeyDown || wParam == WmSysKeyDown))
        {
            var vk = Marshal.ReadInt32(lParam);
            var alt = (Marshal.ReadInt32(lParam, 8) & LlkhfAltDown) != 0;
            var ctrl = Down(VkControl);
            if (vk == VkF12 && ctrl && Down(VkShift))
            {
                if (_context is { } c) c.Post(_ => ServiceChord?.Invoke(), null);
                else ServiceChord?.Invoke();
                return 1;
            }
            if (vk is VkLWin or VkRWin || (alt && vk is VkTab or VkEscape or VkF4) || (ctrl && vk == VkEscape))
                return 1;
        }
        return CallNextHookEx(_hook, code, wParam, lParam);
    }

    private static bool Down(int vk) => (GetAsyncKeyState(vk) & 0x8000) != 0;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint threadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(nint hhk);

    [DllImport("user32.dll")]
    private static extern nint CallNextHookEx(nint hhk, int code, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? moduleName);
}
