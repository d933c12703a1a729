/*
 * Builds every screen model once around one session, and gives the same Operator, Shift and Card
 * instances to the models that need them, so those three are created first. Start launches the
 * shift refresh, card startup, device report and register snapshot; Stop and Dispose only reach
 * Register.
 */
using System;

namespace DravaTra.App.Session;

/// <summary>All screen client-models, wired once. Start after login, Stop on logout.</summary>
public sealed class PosModels : IDisposable
{
    public PosModels(PosSession session)
    {
        Session = session;
        Operator = new(session);
        Shift = new(session);
        Receipts = new(session, Operator, Shift);
        Card = new(session);
        Standalone = new(session, Shift, Card, Operator);
        TipAfter = new(session, Card);
        GuestPay = new(session, Card, Operator);
        TipDeclare = new(session);
        ItemEdit = new(session, Operator);
        BarcodeBind = new(session, Operator);
        Writeoff = new(session, Operator);
        // Constructing this model sets the operator's menu-period PIN callback, so a second
        // instance would replace it.
        MenuPeriod = new(session, Operator);
        ShiftChange = new(session);
        Register = new(session, Operator, Shift);
        // Built with two null arguments rather than with shared models.
        StationSet = new PosStationSetModel(session, null, null);
    }

    public PosSession Session { get; }
    public PosOperatorModel Operator { get; }
    public PosShiftModel Shift { get; }
    public PosReceiptsModel Receipts { get; }
    public PosCardModel Card { get; }
    public PosStandaloneSale Standalone { get; }
    public PosTipAfter TipAfter { get; }
    public PosGuestPay GuestPay { get; }
    public PosTipDeclareModel TipDeclare { get; }
    public PosItemEditModel ItemEdit { get; }
    public PosBarcodeBindModel BarcodeBind { get; }
    public PosWriteoffModel Writeoff { get; }
    public PosMenuPeriodModel MenuPeriod { get; }
    public PosShiftChangeModel ShiftChange { get; }
    public PosRegisterModel Register { get; }
    public PosStationSetModel StationSet { get; }

    public void Start()
    {
        Shift.RefreshAsync();
        Card.StartAsync();
        Session.DeviceReport.Start();
        // ADR-026 P3.2: refresh the live till open-clock snapshot (idle + open shift).
        Register.Start();
    }

    /// <summary>
    /// Only Register is stopped; the card, shift and device report launched in Start keep running.
    /// </summary>
    public void Stop()
    {
        Register.Stop();
    }

    public void Dispose()
    {
        Register.Dispose();
    }
}
