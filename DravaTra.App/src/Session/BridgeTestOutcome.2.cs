/*
 * Lists five outcomes of a bridge test, from device found to certificate changed.
 */
namespace DravaTra.App.Session;

public enum BridgeTestOutcome { HasDevice, NoDevice, Unreachable, Error, CertChanged }
