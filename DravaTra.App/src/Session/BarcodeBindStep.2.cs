/*
 * Declares four named barcode binding steps; the enum carries no behaviour.
 */
namespace DravaTra.App.Session;

public enum BarcodeBindStep { Pick, Confirm, Done, Undone }
