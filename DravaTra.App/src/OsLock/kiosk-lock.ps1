<#
.SYNOPSIS
  OS lock of the DravaTra POS workstation as a Windows kiosk (Assigned Access).

.DESCRIPTION
  -Action Lock
      Sets up a Windows kiosk for the account: after sign-in Windows starts the POS app
      (DravaTra.App.exe) by itself and allows no other program, with no taskbar. With -AutoLogon the
      account is also signed in automatically at start-up (asks for its password once; it is kept as an
      LSA secret). Records OsLock=kiosk and Account in HKLM\SOFTWARE\Garvora\Pos, which the app shows in
      its workstation-lock panel.
  -Action Unlock
      Removes the kiosk, stops automatic sign-in and sets OsLock=off.
  -Action Status
      Shows what is recorded.

  Needs Windows 10/11 Pro, Enterprise or Education, and PowerShell started as administrator. The kiosk
  settings are applied as SYSTEM through a one-time scheduled task. Takes effect at the next sign-in.
  -Account defaults to the user running the script (use a standard, non-administrator account);
  -AppPath defaults to the running POS app.

.EXAMPLE
  powershell -NoProfile -ExecutionPolicy Bypass -File kiosk-lock.ps1 -Action Lock -Account cashier -AutoLogon
.EXAMPLE
  powershell -NoProfile -ExecutionPolicy Bypass -File kiosk-lock.ps1 -Action Unlock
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

# Run as SYSTEM: applies the configuration kept in KioskConfig, or removes the kiosk when there is none.
$apply = @'
$k = 'HKLM:\SOFTWARE\Garvora\Pos'
try {
    $xml = (Get-ItemProperty -Path $k -ErrorAction SilentlyContinue).KioskConfig
    $o = Get-CimInstance -Namespace 'root\cimv2\mdm\dmmap' -ClassName 'MDM_AssignedAccess'
    $o.Configuration = if ($xml) { [Net.WebUtility]::HtmlEncode($xml) } else { $null }
    Set-CimInstance -CimInstance $o
    Set-ItemProperty -Path $k -Name KioskResult -Value 'ok'
} catch { Set-ItemProperty -Path $k -Name KioskResult -Value ('error: ' + $_) }
'@

if ($Action -eq 'Lock') {
    $who = Resolve-PosAccount $Account
    $app = [Security.SecurityElement]::Escape((Resolve-PosApp -AppPath $AppPath -Sid $who.Sid))
    $user = [Security.SecurityElement]::Escape($(if ($who.Domain -eq $env:COMPUTERNAME) { $who.User } else { $who.Name }))
    $start = if ([Environment]::OSVersion.Version.Build -ge 22000) {
        '<win11:StartPins><![CDATA[{"pinnedList":[]}]]></win11:StartPins>'
    } else {
        '<StartLayout><![CDATA[<LayoutModificationTemplate xmlns:defaultlayout="http://schemas.microsoft.com/Start/2014/FullDefaultLayout" xmlns:start="http://schemas.microsoft.com/Start/2014/StartLayout" Version="1" xmlns="http://schemas.microsoft.com/Start/2014/LayoutModification"><LayoutOptions StartTileGroupCellWidth="6" /><DefaultLayoutOverride><StartLayoutCollection><defaultlayout:StartLayout GroupCellWidth="6" /></StartLayoutCollection></DefaultLayoutOverride></LayoutModificationTemplate>]]></StartLayout>'
    }
    $profileId = '{5B328104-BD89-4863-AB27-4ED6EE355485}'
    $config = @"
<?xml version="1.0" encoding="utf-8"?>
<AssignedAccessConfiguration xmlns="http://schemas.microsoft.com/AssignedAccess/2017/config" xmlns:rs5="http://schemas.microsoft.com/AssignedAccess/201810/config" xmlns:win11="http://schemas.microsoft.com/AssignedAccess/2022/config">
  <Profiles>
    <Profile Id="$profileId">
      <AllAppsList>
        <AllowedApps>
          <App DesktopAppPath="$app" rs5:AutoLaunch="true" />
        </AllowedApps>
      </AllAppsList>
      $start
      <Taskbar ShowTaskbar="false" />
    </Profile>
  </Profiles>
  <Configs>
    <Config>
      <Account>$user</Account>
      <DefaultProfile Id="$profileId" />
    </Config>
  </Configs>
</AssignedAccessConfiguration>
"@
    New-Item -Path 'HKLM:\SOFTWARE\Garvora\Pos' -Force | Out-Null
    Set-ItemProperty -Path 'HKLM:\SOFTWARE\Garvora\Pos' -Name KioskConfig -Value $config
    Invoke-PosAsSystem $apply
    if ($AutoLogon) { Set-PosAutoLogon $who }
    Set-PosLockRecord -Mode kiosk -Account $who.Name
    Write-Host "Kiosk set: $($who.Name) now gets only the POS app. Sign out or restart to apply."
}
else {
    Remove-ItemProperty -Path 'HKLM:\SOFTWARE\Garvora\Pos' -Name KioskConfig -ErrorAction SilentlyContinue
    Invoke-PosAsSystem $apply
    Clear-PosAutoLogon
    Clear-PosLockRecord
    Write-Host 'Kiosk removed. The Windows desktop comes back at the next sign-in.'
}
