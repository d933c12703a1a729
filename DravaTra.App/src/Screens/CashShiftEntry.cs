/*
 * Declares six named cash shift entry values; the enum carries no behaviour.
 */
namespace DravaTra.App.Screens;

public enum CashShiftEntry { Main, Open, PayIn, PayOut, Drop, Close }
