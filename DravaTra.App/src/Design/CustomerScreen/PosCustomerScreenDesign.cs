/*
 * Opens the customer screen design sheet on the right side of the shell, sized from the shell's
 * current width, only while design mode is active and has an editor.
 */
namespace DravaTra.App.Design.CustomerScreen;

public static class PosCustomerScreenDesign
{
    public const string Window = "customerScreen";
    public const string MenuTail = "customer-screen";

    public static bool Open(Shell.PosDesignMode mode)
    {
        if (!mode.Active) return false;
        var ed = ListMode.PosDesignViewState.For(mode)?.Editor;
        if (ed is null) return false;
        mode.Shell.Open(new PosCustomerScreenSheet(mode, ed),
            "design-window-customer-screen", Ui.SheetPlacement.Right,
            PosCsSheetRules.SheetWidth(mode.Shell.ActualWidth));
        return true;
    }
}
