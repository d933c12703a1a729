using System.Globalization;
using Garvora.Core.Update;
using DravaTra.App.Strings;
using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>Тексты и состояния обновления кассы: плашка стадии, строка в списке настроек, занятость кассы.</summary>
public static class PosUpdateTexts
{
    /// <summary>Имя приложения в тексте о готовом обновлении.</summary>
    public const string AppName = "DravaTra";

    /// <summary>Размер в мегабайтах, не меньше 1.</summary>
    public static string Megabytes(long bytes) => Math.Max(1L, (long)Math.Round(bytes / 1048576.0)).ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// A zero or negative size shows only the version. Megabytes rounds to nearest with ties to
    /// even, so 2.5 MiB shows 2 and anything under half a MiB shows 1.
    /// </summary>
    public static string Available(string version, long size) =>
        size > 0 ? PosAppStrings.UpdateAvailable(version, Megabytes(size)) : PosAppStrings.UpdateVersion(version);

    /// <summary>
    /// Any failure not listed here gets the installer error text.
    /// </summary>
    public static string Failure(UpdateFailure f) => f switch
    {
        UpdateFailure.Server => PosAppStrings.UpdateErrNetwork,
        UpdateFailure.Checksum => PosAppStrings.UpdateErrChecksum,
        UpdateFailure.Storage => PosAppStrings.UpdateErrStorage,
        _ => PosAppStrings.WinUpdateErrInstaller,
    };

    /// <summary>Текст плашки по стадии обновления; null — плашку не показывать.</summary>
    public static string? Banner(UpdateState s) => s.Stage switch
    {
        UpdateStage.Available => Available(s.Version ?? "", s.SizeBytes),
        UpdateStage.Downloading => PosAppStrings.UpdateDownloading((int)Math.Round(s.Progress * 100)),
        UpdateStage.Applying => PosAppStrings.UpdateInstalling,
        UpdateStage.Success => PosAppStrings.UpdateDoneTitle(AppName, s.Version ?? ""),
        UpdateStage.NeedsPin => PosAppStrings.WinUpdateRunCommand + "\n" + s.Command,
        UpdateStage.Failed => PosAppStrings.UpdateFailed(Failure(s.Failure)),
        _ => null,
    };

    /// <summary>Строка обновления в списке настроек; при занятой кассе к доступной версии добавляется пометка.</summary>
    public static string Row(UpdateRow r, bool waitingForFree) => r.Stage switch
    {
        UpdateRowStage.Checking => PosAppStrings.UpdateChecking,
        UpdateRowStage.UpToDate => PosAppStrings.UpdateUpToDate(r.Current),
        UpdateRowStage.Available => Available(r.Available ?? "", r.SizeBytes) + (waitingForFree ? " · " + PosAppStrings.UpdateBusy : ""),
        _ => PosAppStrings.UpdateVersion(r.Current),
    };

    /// <summary>Занятость кассы для решения, можно ли ставить обновление: открытый лист, оплата, строки и отправка заказа.</summary>
    public static UpdateActivity Activity(bool sheetOpen, IPosCheckout? checkout, TakingUi? ticket) => new(
        SheetOpen: sheetOpen,
        Paying: checkout?.IsPaying == true,
        Lines: ticket?.Lines.Count ?? 0,
        Submitting: ticket?.Submitting == true,
        HasOrder: ticket != null && (ticket.TargetOrder != null || ticket.SentLines.Count > 0),
        Ordering: false);
}
