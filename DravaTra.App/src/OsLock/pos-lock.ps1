<#
.SYNOPSIS
  OS lock of the DravaTra POS workstation: Windows starts only the POS app for the cashier account.

.DESCRIPTION
  -Action Lock
      Makes the POS app (DravaTra.App.exe) the Windows shell of the account instead of Explorer: after
      sign-in there is no desktop, taskbar or Start menu, only the app. Task Manager is turned off for that
      account. With -AutoLogon the account is also signed in automatically at start-up (asks for its
      password once; it is kept as an LSA secret). Records OsLock=shell and Account in
      HKLM\SOFTWARE\Garvora\Pos, which the app shows in its workstation-lock panel.
  -Action Unlock
      Gives the account Explorer back, turns Task Manager on, stops automatic sign-in and sets OsLock=off.
  -Action Status
      Shows what is recorded.

  Run in PowerShell started as administrator. The change takes effect at the account's next sign-in.
  -Account defaults to the user running the script; -AppPath defaults to the running POS app.
  Keep a second administrator account: from it, "pos-lock.ps1 -Action Unlock -Account <cashier>" undoes the lock.

.EXAMPLE
  powershell -NoProfile -ExecutionPolicy Bypass -File pos-lock.ps1 -Action Lock -AutoLogon
.EXAMPLE
  powershell -NoProfile -ExecutionPolicy Bypass -File pos-lock.ps1 -Action Unlock -Account cashier
#>
[CmdletBinding()]
param(
    [ValidateSet('Lock', 'Unlock', 'Status')][string]$Action = 'Status',
    [string]$Account,
    [string]$AppPath,
    [switch]$AutoLogon
)
$ErrorActionPreference = 'Stop'
. (Join-Path $PSScriptRoot 'GarvoraKioskLock.lib.ps1')

if ($Action -eq 'Status') { Get-PosLockRecord; return }

Assert-PosAdmin
$who = Resolve-PosAccount $Account
$winlogon = 'Software\Microsoft\Windows NT\CurrentVersion\Winlogon'
$policies = 'Software\Microsoft\Windows\CurrentVersion\Policies\System'

if ($Action -eq 'Lock') {
    $app = Resolve-PosApp -AppPath $AppPath -Sid $who.Sid
    Invoke-PosUserHive $who.Sid {
        param($root)
        New-Item -Path "$root\$winlogon" -Force | Out-Null
        Set-ItemProperty -Path "$root\$winlogon" -Name Shell -Value "`"$app`""
        New-Item -Path "$root\$policies" -Force | Out-Null
        Set-ItemProperty -Path "$root\$policies" -Name DisableTaskMgr -Value 1 -Type DWord
    }
    if ($AutoLogon) { Set-PosAutoLogon $who }
    Set-PosLockRecord -Mode shell -Account $who.Name
    Write-Host "Locked: $($who.Name) now starts only $app. Sign out or restart to apply."
}
else {
    Invoke-PosUserHive $who.Sid {
        param($root)
        Remove-ItemProperty -Path "$root\$winlogon" -Name Shell -ErrorAction SilentlyContinue
        Remove-ItemProperty -Path "$root\$policies" -Name DisableTaskMgr -ErrorAction SilentlyContinue
    }
    Clear-PosAutoLogon
    Clear-PosLockRecord
    Write-Host "Unlocked: $($who.Name) gets the Windows desktop again at the next sign-in."
}
