/*
 * User control whose whole content and layout come from its XAML markup.
 */
using System.Windows.Controls;

namespace SuperDesktop.Views.UserControls;

/// <summary>
/// PositiveReviewUserControl.xaml 的交互逻辑
/// </summary>
public partial class PositiveReviewUserControl : UserControl
{
    public PositiveReviewUserControl()
    {
        InitializeComponent();
    }
}
