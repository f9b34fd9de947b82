/*
 * Holds the visibility of a tip that starts collapsed; SureCommand collapses it again, and
 * anything that shows it must set Visibility itself.
 */
using SuperDesktop.Mvvm;
using System.Windows;
using System.Windows.Input;
using ViewModelBase = SuperDesktop.Mvvm.ViewModelBase;

namespace SuperDesktop.ViewModels
{
    public class OsTipViewModel : ViewModelBase
    {
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                Set(() => Visibility, ref _visibility, value);
            }
        }



        public ICommand SureCommand { get; set; }

        /// <summary>
        /// Collapsed rather than Hidden, so the tip takes no layout space until shown.
        /// </summary>
        private Visibility _visibility = Visibility.Collapsed;


        public OsTipViewModel()
        {

            SureCommand = new RelayCommand(() =>
            {
                Visibility = Visibility.Collapsed;
            });
        }
    }
}
