// Stands in for the maker's UI library CamoryUI: its view-model base is the one of Netpower.UI.Mvvm.
namespace CamoryUI
{
    public class UIVm : Netpower.UI.Mvvm.UIVm { }
}

// Imported by the program without a type used from it; the marker makes the using line resolve.
namespace CamoryUI.Helpers { internal static class Marker { } }
