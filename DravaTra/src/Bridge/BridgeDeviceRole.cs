namespace DravaTra.Bridge;

/// <summary>What a device on the bridge's roster is for.</summary>
public enum BridgeDeviceRole { Printer, ReceiptPrinter, KitchenPrinter, LabelPrinter, Fiscal, Terminal, Drawer, Scale, Scanner, Display, Egais, Pour }
