using DravaTra.Catalog;

namespace Garvora.Core.Time;

/// <summary>
/// Команда ввода серийного номера позиции (<c>serialCapture</c>) по фактам экрана заказа:
/// <c>serial.screen</c> — экран её предлагает, <c>serial.target</c> — есть строка, которой нужен номер,
/// <c>serial.locked</c> — заказ уже рассчитан и правке не подлежит.
/// </summary>
public static class PosSerialCommands
{
    /// <summary>Почему команда недоступна.</summary>
    public enum Why
    {
        /// <summary>В чеке нет строки, которой нужен серийный номер.</summary>
        NoLine,
        /// <summary>Заказ рассчитан: строки больше не меняются.</summary>
        Settled,
    }

    /// <summary>Причина, по которой команда выключена; null — доступна или экран её не предлагает.</summary>
    public static Why? WhyOff(PosCommandContext c) =>
        !c.Flag("serial.screen") ? null
        : c.Flag("serial.locked") ? Why.Settled
        : !c.Flag("serial.target") ? Why.NoLine
        : null;
}
