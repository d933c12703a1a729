namespace Garvora.Core.Support;

/// <summary>
/// Требование пересчёта при закрытии смены: допуск точки, расхождение первого подсчёта (null — слепое
/// закрытие, сумма не называется) и сумма, которую кассир насчитал в первый раз. Каждое новое
/// требование — новый объект: экран сравнивает их по ссылке.
/// </summary>
public sealed record CloseRecount(double? Tolerance, double? Discrepancy, double FirstCounted);
