namespace Garvora.Core.Support;

/// <summary>Итог выпуска кода привязки моста.</summary>
public enum PairCodeResult
{
    Minted,
    Unexpected,
    /// <summary>Облако отказало в правах: код выпускает владелец.</summary>
    Forbidden,
}
