namespace Garvora.Core.SupportDiag;

/// <summary>Шаги отправки самоотчёта, в порядке выполнения.</summary>
public enum DiagSendStep
{
    Request,
    Pos,
    Bridge,
    Finish,
}
