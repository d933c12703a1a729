<#
  GarvoraKioskLock.lib.ps1 - shared functions of the POS lock scripts (pos-lock.ps1, kiosk-lock.ps1).
  Dot-sourced by them; does nothing on its own.

  - Finds the cashier account (name and SID) and the POS app (DravaTra.App.exe).
  - Records the OS lock for the app in HKLM\SOFTWARE\Garvora\Pos: OsLock = shell | kiosk, Account = MACHINE\user.
    The app reads these two values to show the lock state and to use its own on-screen keyboard.
  - Turns automatic sign-in of the cashier account on and off (Winlogon), keeping the password as an
    LSA secret, never as plain text in the registry.
  - Runs a command as SYSTEM once, through a scheduled task (the Windows kiosk settings need SYSTEM).
  - Opens another account's registry hive, loading it from its profile when that account is signed out.
#>

$script:PosKey = 'HKLM:\SOFTWARE\Garvora\Pos'
$script:WinlogonKey = 'HKLM:\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon'
$script:AppExe = 'DravaTra.App.exe'

function Assert-PosAdmin {
    $id = [Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()
    if (-not $id.IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) {
        throw 'Run this script in PowerShell started as administrator.'
    }
}

# The account to lock: the given name, or the user running the script. Returns Name (MACHINE\user), User, Domain, Sid.
function Resolve-PosAccount([string]$Account) {
    if (-not $Account) { $Account = [Security.Principal.WindowsIdentity]::GetCurrent().Name }
    if ($Account -notmatch '\\') { $Account = "$env:COMPUTERNAME\$Account" }
    $nt = New-Object Security.Principal.NTAccount($Account)
    $sid = $nt.Translate([Security.Principal.SecurityIdentifier]).Value
    $parts = $Account.Split('\', 2)
    [pscustomobject]@{ Name = $Account; Domain = $parts[0]; User = $parts[1]; Sid = $sid }
}

# The POS app: the given path, else the running app, else the path of its sign-in autostart entry.
function Resolve-PosApp([string]$AppPath, [string]$Sid) {
    if ($AppPath) {
        if (-not (Test-Path -LiteralPath $AppPath -PathType Leaf)) { throw "No file at $AppPath" }
        return (Resolve-Path -LiteralPath $AppPath).Path
    }
    $running = Get-Process -Name ([IO.Path]::GetFileNameWithoutExtension($script:AppExe)) -ErrorAction SilentlyContinue |
        Where-Object { $_.Path } | Select-Object -First 1
    if ($running) { return $running.Path }
    $run = Get-ItemProperty -Path "Registry::HKEY_USERS\$Sid\Software\Microsoft\Windows\CurrentVersion\Run" -Name 'DravaTra' -ErrorAction SilentlyContinue
    if ($run -and $run.DravaTra) {
        $path = $run.DravaTra.Trim('"')
        if (Test-Path -LiteralPath $path -PathType Leaf) { return $path }
    }
    throw "Start the POS app first, or pass -AppPath with the full path of $($script:AppExe)."
}

function Get-PosLockRecord {
    $k = Get-ItemProperty -Path $script:PosKey -ErrorAction SilentlyContinue
    [pscustomobject]@{
        OsLock    = if ($k -and $k.OsLock) { $k.OsLock } else { 'off' }
        Account   = if ($k) { $k.Account } else { $null }
        AutoLogon = (Get-ItemProperty -Path $script:WinlogonKey -ErrorAction SilentlyContinue).AutoAdminLogon -eq '1'
    }
}

function Set-PosLockRecord([ValidateSet('shell', 'kiosk')][string]$Mode, [string]$Account) {
    New-Item -Path $script:PosKey -Force | Out-Null
    Set-ItemProperty -Path $script:PosKey -Name OsLock -Value $Mode
    Set-ItemProperty -Path $script:PosKey -Name Account -Value $Account
}

function Clear-PosLockRecord {
    if (Test-Path $script:PosKey) {
        Set-ItemProperty -Path $script:PosKey -Name OsLock -Value 'off'
        Remove-ItemProperty -Path $script:PosKey -Name Account -ErrorAction SilentlyContinue
    }
}

# Writes or deletes (Value = $null) an LSA secret; Winlogon reads the auto sign-in password from the secret "DefaultPassword".
function Set-PosLsaSecret([string]$Name, [string]$Value) {
    if (-not ('GarvoraLsa' -as [type])) {
        Add-Type -TypeDefinition @'
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
public static class GarvoraLsa {
    [StructLayout(LayoutKind.Sequential)] struct Text { public ushort Length; public ushort MaximumLength; public IntPtr Buffer; }
    [StructLayout(LayoutKind.Sequential)] struct Attributes { public int Length; public IntPtr RootDirectory; public IntPtr ObjectName; public uint Flags; public IntPtr SecurityDescriptor; public IntPtr SecurityQualityOfService; }
    [DllImport("advapi32.dll")] static extern uint LsaOpenPolicy(IntPtr system, ref Attributes attributes, uint access, out IntPtr policy);
    [DllImport("advapi32.dll")] static extern uint LsaStorePrivateData(IntPtr policy, ref Text key, IntPtr data);
    [DllImport("advapi32.dll")] static extern uint LsaClose(IntPtr policy);
    [DllImport("advapi32.dll")] static extern int LsaNtStatusToWinError(uint status);
    const uint NotFound = 0xC0000034;
    static Text Of(string s) {
        var t = new Text { Buffer = Marshal.StringToHGlobalUni(s), Length = (ushort)(s.Length * 2) };
        t.MaximumLength = (ushort)(t.Length + 2);
        return t;
    }
    public static void Store(string name, string value) {
        var attributes = new Attributes { Length = Marshal.SizeOf(typeof(Attributes)) };
        IntPtr policy;
        uint status = LsaOpenPolicy(IntPtr.Zero, ref attributes, 0x000F0FFF, out policy);
        if (status != 0) throw new Win32Exception(LsaNtStatusToWinError(status));
        var key = Of(name);
        var text = new Text();
        var data = IntPtr.Zero;
        try {
            if (value != null) {
                text = Of(value);
                data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Text)));
                Marshal.StructureToPtr(text, data, false);
            }
            status = LsaStorePrivateData(policy, ref key, data);
            if (status != 0 && !(value == null && status == NotFound)) throw new Win32Exception(LsaNtStatusToWinError(status));
        } finally {
            LsaClose(policy);
            Marshal.FreeHGlobal(key.Buffer);
            if (text.Buffer != IntPtr.Zero) Marshal.FreeHGlobal(text.Buffer);
            if (data != IntPtr.Zero) Marshal.FreeHGlobal(data);
        }
    }
}
'@
    }
    [GarvoraLsa]::Store($Name, $Value)
}

# Signs the account in automatically at start-up. Asks for its password.
function Set-PosAutoLogon($Who) {
    $secure = Read-Host -AsSecureString "Password of $($Who.Name) (for automatic sign-in)"
    $ptr = [Runtime.InteropServices.Marshal]::SecureStringToGlobalAllocUnicode($secure)
    try { Set-PosLsaSecret -Name 'DefaultPassword' -Value ([Runtime.InteropServices.Marshal]::PtrToStringUni($ptr)) }
    finally { [Runtime.InteropServices.Marshal]::ZeroFreeGlobalAllocUnicode($ptr) }
    Remove-ItemProperty -Path $script:WinlogonKey -Name DefaultPassword -ErrorAction SilentlyContinue
    Set-ItemProperty -Path $script:WinlogonKey -Name DefaultUserName -Value $Who.User
    Set-ItemProperty -Path $script:WinlogonKey -Name DefaultDomainName -Value $Who.Domain
    Set-ItemProperty -Path $script:WinlogonKey -Name AutoAdminLogon -Value '1'
}

function Clear-PosAutoLogon {
    Set-ItemProperty -Path $script:WinlogonKey -Name AutoAdminLogon -Value '0'
    Remove-ItemProperty -Path $script:WinlogonKey -Name DefaultPassword -ErrorAction SilentlyContinue
    Set-PosLsaSecret -Name 'DefaultPassword' -Value $null
}

# Runs $Body with the registry root of the account (Registry::HKEY_USERS\<sid>), loading its hive when it is signed out.
function Invoke-PosUserHive([string]$Sid, [scriptblock]$Body) {
    $root = "Registry::HKEY_USERS\$Sid"
    $loaded = $false
    if (-not (Test-Path $root)) {
        $profilePath = (Get-ItemProperty "HKLM:\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\$Sid" -ErrorAction SilentlyContinue).ProfileImagePath
        if (-not $profilePath) { throw 'Sign in to this account once before locking it.' }
        & reg.exe load "HKU\$Sid" (Join-Path $profilePath 'NTUSER.DAT') | Out-Null
        if ($LASTEXITCODE -ne 0) { throw "Could not open the registry of this account ($profilePath\NTUSER.DAT)." }
        $loaded = $true
    }
    try { & $Body $root }
    finally {
        if ($loaded) {
            [GC]::Collect()
            & reg.exe unload "HKU\$Sid" | Out-Null
        }
    }
}

# Runs a short PowerShell command once as SYSTEM (scheduled task) and waits for it. The command reports
# through the registry value KioskResult under HKLM\SOFTWARE\Garvora\Pos: "ok" or "error: ...".
function Invoke-PosAsSystem([string]$Command) {
    $task = 'GarvoraPosLockOnce'
    New-Item -Path $script:PosKey -Force | Out-Null
    Remove-ItemProperty -Path $script:PosKey -Name KioskResult -ErrorAction SilentlyContinue
    $encoded = [Convert]::ToBase64String([Text.Encoding]::Unicode.GetBytes($Command))
    $action = New-ScheduledTaskAction -Execute 'powershell.exe' -Argument "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand $encoded"
    $principal = New-ScheduledTaskPrincipal -UserId 'SYSTEM' -LogonType ServiceAccount -RunLevel Highest
    Register-ScheduledTask -TaskName $task -Action $action -Principal $principal -Force | Out-Null
    try {
        Start-ScheduledTask -TaskName $task
        $deadline = (Get-Date).AddMinutes(2)
        do {
            Start-Sleep -Seconds 1
            $result = (Get-ItemProperty -Path $script:PosKey -ErrorAction SilentlyContinue).KioskResult
        } until ($result -or (Get-Date) -gt $deadline)
    }
    finally { Unregister-ScheduledTask -TaskName $task -Confirm:$false }
    if (-not $result) { throw 'The SYSTEM step did not finish in 2 minutes.' }
    if ($result -ne 'ok') { throw "The SYSTEM step failed: $result" }
}
