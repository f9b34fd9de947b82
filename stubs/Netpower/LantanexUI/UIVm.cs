// Stands in for the maker's UI library LantanexUI: its view-model base is the one of Netpower.UI.Mvvm.
namespace LantanexUI
{
    public class UIVm : Netpower.UI.Mvvm.UIVm { }
}
