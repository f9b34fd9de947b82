/*
 * Backs a confirmation dialog about auto-start, where each command receives the hosting window as
 * its parameter. Close and keep-auto-start set the window's DialogResult to false, and the disable
 * command sets it to true, so the code that showed the dialog with ShowDialog reads the choice
 * from the return value. Confirm works differently: it turns auto-start on asynchronously and then
 * closes the dialog window directly.
 */
using SuperDesktop.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Input;

namespace SuperDesktop.ViewModels
{
    public class DisableAutoStartConfirmDialogViewModel : ViewModelBase
    {
        public ICommand CloseCommand { get; set; }

        public ICommand ClearDataCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand KeepAutoStartCommand { get; set; }

        public ICommand DisableAutoStartCommand { get; set; }

        public DisableAutoStartConfirmDialogViewModel()
        {
            CloseCommand = new RelayCommand<Window>(CloseCommandExecute, false);
            ClearDataCommand = new RelayCommand(ClearDataCommandExeucte, false);
            ConfirmCommand = new RelayCommand<Window>(ConfirmCommandExecute, false);
            KeepAutoStartCommand = new RelayCommand<Window>(KeepAutoStartCommandExecute, false);
            DisableAutoStartCommand = new RelayCommand<Window>(DisableAutoStartCommandExecute, false);
        }

        public void CloseCommandExecute(Window window)
        {
            CloseDialog(window, false);
        }

        public void ClearDataCommandExeucte()
        {

        }

        public void KeepAutoStartCommandExecute(Window window)
        {
            CloseDialog(window, false);
        }

        public void DisableAutoStartCommandExecute(Window window)
        {
            CloseDialog(window, true);
        }

        /// <summary>
        /// Setting DialogResult on a modally shown window also closes it, so one flag carries both
        /// the answer and the close. A null window is ignored, so an unbound CommandParameter makes
        /// the command do nothing.
        /// </summary>
        private static void CloseDialog(Window window, bool disableAutoStart)
        {
            if (window == null)
            {
                return;
            }

            window.DialogResult = disableAutoStart;
        }

        public async void ConfirmCommandExecute(Window window)
        {
            // The window closes only after the auto-start change has been awaited, and the cast
            // below requires the parameter to be the DisableAutoStartConfirmDialog view.
            await AutoStartHelper.SetAutoStartAsync(true);
            var w = (Views.DisableAutoStartConfirmDialog)window;
            w.Close();
        }
    }
}
