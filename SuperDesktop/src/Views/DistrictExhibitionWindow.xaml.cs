using System.Windows;

namespace SuperDesktop.Views
{
    /// <summary>
    /// The skin carousel shown on first run: the user picks one of the featured skins and applies it.
    /// </summary>
    public partial class DistrictExhibitionWindow : Window
    {
        public DistrictExhibitionWindow()
        {
            InitializeComponent();
            DataContext = new ViewModels.DistrictExhibitionWindow();
        }
    }
}
