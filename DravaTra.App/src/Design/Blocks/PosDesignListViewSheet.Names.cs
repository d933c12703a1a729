/*
 * Supplies the labels the list sheet shows. Field and sort names are tried in a chain:
 * money-window names first, then service-window names in the session locale, then the generic
 * block string, and the first non-null result wins. View and density names fall back to the raw
 * value when the names texts have no entry.
 */
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Design.Windows.Money;
using DravaTra.App.Strings;
using DravaTra.Design.Texts;

namespace DravaTra.App.Design.Blocks;

/// <summary>Подписи полей, сортировок, видов и плотностей списка.</summary>
public sealed partial class PosDesignListViewSheet
{
    /// <summary>Имя поля: денежные окна, затем служебные окна, затем общая подпись.</summary>
    private string FieldName(string id, PosDesignBlockStrings st) => PosMoneyListNames.Field(_list, id)
        ?? PosServiceWindowLists.FieldName(_list, id, _ed.Shell.Session.Locale)
        ?? st.FieldNameOf(id);

    private string SortName(string s, PosDesignBlockStrings st) => PosMoneyListNames.Sort(_list, s)
        ?? PosServiceWindowLists.SortName(_list, s, _ed.Shell.Session.Locale)
        ?? st.SortName(s);

    /// <summary>
    /// "list" always gets the fixed app label; any other kind is looked up in the names texts, and
    /// a kind with no entry is shown by its raw id.
    /// </summary>
    private static string ViewName(string v, PosDesignModeNamesTexts names) => v == "list"
        ? PosAppStrings.DesignModeNamesViewKindList
        : names.ViewKind(v) ?? v;

    private static string DensityName(string v, PosDesignModeNamesTexts names) => names.Density(v) ?? v;
}
