/*
 * Runs Command with CommandParameter on any mouse-button press, without a CanExecute check, and
 * marks the preview event handled.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperDesktop.CustomControl
{
    public class SallowMouseDownButton : Button
    {
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            Command?.Execute(CommandParameter);
            e.Handled = true;
        }
    }
}
