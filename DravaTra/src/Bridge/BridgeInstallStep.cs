namespace DravaTra.Bridge;

/// <summary>Where installing the bridge on this computer stands.</summary>
public enum BridgeInstallStep
{
    Offer, NeedOwner, CheckPublisher, Download, Downloading, Install, Installing, Start, Starting,
    StoreOpened, WaitPairing, Finish, Done, Failed,
}

/// <summary>Why installing the bridge failed (<see cref="Install"/>: the installer itself, no finer reason).</summary>
public enum BridgeInstallFailure { Install, Network, Verify, NoStart, Pairing, Discovery, DirectoryFull }

/// <summary>How an installer run ended.</summary>
public enum BridgeInstallerResult { Installed, StorePending, Unreachable, Invalid, Failed }
