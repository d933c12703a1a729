/*
 * Builds each POS state model once over one session and hands the shared ones to the rest.
 * Operator, Shift and Card are created before the models that take them. Constructing MenuPeriod
 * also registers its PIN handler on Operator. Start then loads shift, card and register state.
 */
using DravaTra.App.Strings;

namespace DravaTra.App.Session;

/// <summary>Набор моделей состояния POS и команды над ними.</summary>
public sealed class PosModels
{
    public PosModels(PosSession session)
    {
        Session = session;
        // Created first because most later models receive it.
        Operator = new PosOperatorModel(session);
        Shift = new PosShiftModel(session);
        Receipts = new PosReceiptsModel(session, Operator, Shift);
        Card = new PosCardModel(session);
        Standalone = new PosStandaloneSale(session, Shift, Card, Operator);
        TipAfter = new PosTipAfter(session, Card);
        GuestPay = new PosGuestPay(session, Card, Operator);
        TipDeclare = new PosTipDeclareModel(session);
        ItemEdit = new PosItemEditModel(session, Operator);
        BarcodeBind = new PosBarcodeBindModel(session, Operator);
        Writeoff = new PosWriteoffModel(session, Operator);
        // Its constructor sets Operator.MenuPeriodPin, so this instance answers menu-period PIN
        // requests.
        MenuPeriod = new PosMenuPeriodModel(session, Operator);
        ShiftChange = new PosShiftChangeModel(session);
        Register = new PosRegisterModel(session, Operator, Shift);
        StationSet = new PosStationSetModel(session);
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

    /// <summary>Подтянуть состояние смены, карты и кассы при входе в POS.</summary>
    public void Start()
    {
        // Both tasks are discarded, so Start returns without waiting and their failures are not
        // observed here; Register.Start runs synchronously after they are launched.
        _ = Shift.RefreshAsync();
        _ = Card.StartAsync();
        Register.Start();
    }
}
