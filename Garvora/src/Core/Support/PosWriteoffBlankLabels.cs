namespace Garvora.Core.Support;

/// <summary>
/// Подписи бумажного бланка списания: заголовок, причина, сотрудник, кто подтвердил, примечание и
/// пометка «не фискальный документ».
/// </summary>
public sealed record PosWriteoffBlankLabels(
    string Title, string Reason, string Employee, string ApprovedBy, string Note, string NotFiscal);
