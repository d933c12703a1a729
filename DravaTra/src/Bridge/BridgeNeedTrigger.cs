namespace DravaTra.Bridge;

/// <summary>What made the register ask whether this computer needs a bridge.</summary>
public enum BridgeNeedTrigger { Startup, UserAsked, PrintMissing, FiscalMissing, PairVisit }

/// <summary>Why the register offers to install a bridge (<see cref="None"/>: no offer).</summary>
public enum BridgeOfferReason { None, Print, FiscalSerial, FiscalNetwork, BridgeOnUi, Adopting }
