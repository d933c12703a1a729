namespace Garvora.Core.Support;

/// <summary>Стадия восстановления оплаты картой после сбоя связи с терминалом.</summary>
public enum RecoveryStage
{
    /// <summary>Касса выясняет у терминала, прошла ли оплата.</summary>
    Checking,
    /// <summary>Терминал не ответил — решает кассир.</summary>
    OperatorResolution,
}
